/*
 * Query for a page of tenants: paging and sorting come from PagedAndSortedResultRequestDto, and
 * the rest are filters on text, creation and subscription-end date ranges, services, payment type,
 * edition, edition time type and database creation method.
 */
using System;
using Abp.Application.Services.Dto;

namespace Peltafen.Compliance.MultiTenancy.Dto
{
    public class GetTenantsInput : PagedAndSortedResultRequestDto
    {
        public string Filter { get; set; }

        public DateTime? CreationDateStart { get; set; }

        public DateTime? CreationDateEnd { get; set; }

        public string Services { get; set; }

        public DateTime? SubscriptionEndDateStart { get; set; }

        public DateTime? SubscriptionEndDateEnd { get; set; }

        public SubscriptionPaymentType? SubscriptionPaymentType { get; set; }

        public int EditionId { get; set; }

        public SubscribableEditionTimeType? EditionTimeType { get; set; }

        public TenantDbCreationMethod? CreateTenantDb { get; set; }
    }
}
