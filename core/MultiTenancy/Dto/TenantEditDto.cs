/*
 * Editable tenant fields, with EntityDto adding the int Id. SubscriptionEndDateUtc is nullable, so
 * a tenant may carry no end date.
 */
using System;
using Abp.Application.Services.Dto;

namespace Peltafen.Compliance.MultiTenancy.Dto
{
    public class TenantEditDto : EntityDto
    {
        public string TenancyName { get; set; }

        public string Name { get; set; }

        public bool IsActive { get; set; }

        public string Services { get; set; }

        public DateTime? SubscriptionEndDateUtc { get; set; }

        public bool IsInTrialPeriod { get; set; }

        public string ConnectionString { get; set; }
    }
}
