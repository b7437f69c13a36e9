/*
 * Read view of a Currency.
 */
using Abp.Application.Services.Dto;

namespace Peltafen.Compliance.Parameterization.Dto
{
    public class CurrencyDto : EntityDto<long>
    {
        public string Code { get; set; }

        public string Name { get; set; }

        public string Symbol { get; set; }

        public bool IsBase { get; set; }

        /// <summary>
        /// Copies every field by hand, so a new Currency property must be added here too; a null
        /// currency throws NullReferenceException.
        /// </summary>
        public static CurrencyDto MapCurrency(Currency currency)
        {
            return new CurrencyDto { Id = currency.Id, Code = currency.Code, Name = currency.Name, Symbol = currency.Symbol, IsBase = currency.IsBase };
        }
    }
}
