/*
 * Abstract base for repository services that holds injected settings, form helpers and
 * localization. Subclasses supply the column options and the data service type for each repository
 * name.
 */
using Abp.Configuration;
using Abp.Dependency;
using Abp.Localization;
using Abp.Localization.Sources;
using Peltafen.Compliance.Data.DynamicForms;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Peltafen.Compliance.Data
{
    public abstract partial class RepositoryServices : IRepositoryServices
    {
        public IDynamicFormHelpers DynamicFormHelpers { get; set; }

        public ILocalizationManager LocalizationManager { get; set; }

        public string LocalizationSourceName { get; set; }

        public ISettingManager SettingManager { get; set; }

        /// <summary>
        /// The default ignores tenantId and answers only from HoldsRepository, so every tenant gets
        /// the same result unless a subclass overrides it.
        /// </summary>
        public virtual Task<bool> DoesServiceRepositoryAsync(int? tenantId, string repositoryName) => Task.FromResult(HoldsRepository(repositoryName));

        public abstract Task<IEnumerable<RepositoryColumnOptions>> GetColumnsOptionsAsync(int? tenantId, string repositoryName);

        public abstract Type GetRepositoryDataServiceType(string repositoryName);

        /// <summary>
        /// Fails with ArgumentNullException when LocalizationSourceName is unset.
        /// </summary>
        protected string L(string name)
        {
            return LocalizationManager.GetSource(LocalizationSourceName ?? throw new ArgumentNullException("LocalizationSourceName")).GetString(name);
        }
    }
}
