using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Configuration;
using Abp.Domain.Repositories;
using Abp.Localization;
using Abp.ObjectMapping;
using Abp.Runtime.Session;
using Peltafen.Compliance.Commons;
using Peltafen.Compliance.Core;
using Peltafen.Compliance.Data.Query;

namespace Peltafen.Compliance.Data.DynamicForms
{
    public partial class DynamicFormHelpers
    {
        private readonly IRepository<DynamicFormConfig, long> _dynamicFormConfigRepository;
        private readonly IRepository<Descriptive, long> _descriptiveRepository;

        public DynamicFormHelpers(IRepository<DynamicFormConfig, long> dynamicFormConfigRepository, IRepository<Descriptive, long> descriptiveRepository)
        {
            _dynamicFormConfigRepository = dynamicFormConfigRepository;
            _descriptiveRepository = descriptiveRepository;
        }

        public IAbpSession AbpSession { get; set; }

        private IObjectMapper Mapper => ObjectMapper;

        /// <summary>
        /// The culture of the language the current user chose, else of the tenant's.
        /// </summary>
        private Culture CurrentUserCulture(int tenantId)
        {
            return new Culture(AbpSession.UserId.HasValue
                ? SettingManager.GetSettingValueForUser(LocalizationSettingNames.DefaultLanguage, tenantId, AbpSession.UserId.Value)
                : SettingManager.GetSettingValueForTenant(LocalizationSettingNames.DefaultLanguage, tenantId));
        }

        /// <summary>
        /// The options of a control: its own, or those of the descriptive table named by its OptionsName.
        /// </summary>
        private IEnumerable<DynFormControlOption> GetOptions(DynamicFormConfigDto configuration, string controlName)
        {
            var control = FindControl(configuration, controlName);
            if (control == null || !control.UseExternalOptions)
            {
                return control?.Options;
            }

            return _descriptiveRepository.GetAll()
                .Where(d => d.PartitionKey == control.OptionsName && d.IsActive)
                .OrderBy(d => d.Name)
                .Select(d => new DynFormControlOption { ID = d.Code, Name = d.Name })
                .ToList();
        }

        /// <summary>
        /// Reads, from the form data column of a segment's table, the names of the options selected
        /// out of the descriptive table named optionsName.
        /// </summary>
        private Task<ColumnMapping> GetControlOptionAsync(string optionsName, string tableName, string dynamicFormDataColumnName)
        {
            return Task.FromResult(new ColumnMapping
            {
                Expression = "(SELECT string_agg(o.\"Name\", ',') FROM jsonb_array_elements(CAST(\"" + tableName + "\".\"" + dynamicFormDataColumnName + "\" AS jsonb) -> 'Data') d " +
                             "CROSS JOIN LATERAL jsonb_array_elements_text(d -> 'Selected') s " +
                             "JOIN \"Descriptives\" o ON o.\"Code\" = s AND o.\"PartitionKey\" = '" + optionsName.Replace("'", "''") + "')"
            });
        }
    }
}
