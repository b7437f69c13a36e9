/*
 * One edition offered for selection, mapped from SubscribableEdition, with a nullable monthly
 * price and a flag for free editions.
 */
using Abp.Application.Services.Dto;
using Abp.AutoMapper;

namespace Peltafen.Compliance.Editions.Dto
{
    [AutoMapFrom(typeof(SubscribableEdition))]
    public class EditionSelectDto : EntityDto
    {
        public string Name { get; set; }

        public string DisplayName { get; set; }

        public decimal? MonthlyPrice { get; set; }

        public bool IsFree { get; set; }
    }
}
