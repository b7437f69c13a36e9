using Peltafen.Compliance.Pdf;

namespace Peltafen.Compliance.People.Customers
{
    internal partial class CustomerKycDocBuilder : DocBuilder
    {
    }
}
