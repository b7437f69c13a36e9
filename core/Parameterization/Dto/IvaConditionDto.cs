/*
 * Read view of an IvaCondition.
 */
using Abp.Application.Services.Dto;

namespace Peltafen.Compliance.Parameterization.Dto
{
    public class IvaConditionDto : EntityDto<long>
    {
        public string Code { get; set; }

        public string Name { get; set; }

        public string Symbol { get; set; }

        /// <summary>
        /// Copies Id, Code, Name and Symbol; a null condition throws NullReferenceException.
        /// </summary>
        public static IvaConditionDto MapIVACondition(IvaCondition condition)
        {
            return new IvaConditionDto { Id = condition.Id, Code = condition.Code, Name = condition.Name, Symbol = condition.Symbol };
        }
    }
}
