using System;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;
using Abp.MultiTenancy;
using Peltafen.Compliance.Authorization.Users;
using Peltafen.Compliance.Data.DynamicForms;
using Peltafen.Compliance.MultiTenancy.Payments;

namespace Peltafen.Compliance.MultiTenancy
{
    public class Tenant : AbpTenant<User>
    {
        public const string DefaultTenantName = "Default";

        public const string TemplateServices = "Template";

        public const string MasterServices = "Master";

        public Tenant()
        {
        }

        public Tenant(string tenancyName, string name) : base(tenancyName, name)
        {
        }

        public virtual DateTime? LastDataModified { get; set; }
        public virtual DateTime? SubscriptionEndDateUtc { get; set; }

        public virtual bool IsInTrialPeriod { get; set; }

        /// <summary>
        /// "Template" for the tenants new ones are copied from, "Master" for the others.
        /// </summary>
        public virtual string Services { get; set; }

        public virtual SubscriptionPaymentPeriodType? SubscriptionPeriodType { get; set; }

        public virtual bool IsUpgradePaymentWaiting { get; set; }
        /// <summary>
        /// The folder the agent takes this tenant's import files from.
        /// </summary>
        public virtual string ImportFilesDirectory { get; set; }

        /// <summary>
        /// The answers to the tenant's form, as JSON.
        /// </summary>
        public virtual string SerializedDynFormData { get; set; }

        [NotMapped]
        public DynFormData DynFormData
        {
            get => string.IsNullOrWhiteSpace(SerializedDynFormData) ? null : JsonConvert.DeserializeObject<DynFormData>(SerializedDynFormData);
            set => SerializedDynFormData = value == null ? null : JsonConvert.SerializeObject(value);
        }
    }
}
