/*
 * A buyer's company name, address and tax number.
 */
namespace Peltafen.Compliance.MultiTenancy.Accounting.Dto
{
    public class BuyerInfo
    {
        public string CompanyName { get; set; }

        public string Address { get; set; }

        public string TaxNo { get; set; }
    }
}
