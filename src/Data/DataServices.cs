/*
 * Abstract base for data services that keeps its collaborators as settable properties and leaves
 * Upsert to subclasses. It gives subclasses two shared helpers: a SQL Server API bound to the
 * tenant's connection string, and localized strings from the source named in
 * LocalizationSourceName. Dispose only drops the references.
 */
using Abp.Configuration;
using Abp.Dependency;
using Abp.Domain.Uow;
using Abp.Localization;
using Abp.Localization.Sources;
using Abp.MultiTenancy;
using Castle.Core.Logging;
using Peltafen.Compliance.Data.DynamicForms;
using Peltafen.Compliance.Data.Query;
using System;

namespace Peltafen.Compliance.Data
{
    public abstract partial class DataServices : IDataServices
    {
        public IDbPerTenantConnectionStringResolver ConnectionStringResolver { get; set; }
        public IDynamicFormHelpers DynamicFormHelpers { get; set; }
        public ILocalizationManager LocalizationManager { get; set; }
        public string LocalizationSourceName { get; set; }
        public ILogger Logger { get; set; }
        public ISettingManager SettingManager { get; set; }
        public IUnitOfWorkManager UnitOfWorkManager { get; set; }

        public abstract void Upsert(int? tenantId, long? userId, IDataModel model, string executionId, string data);

        /// <summary>
        /// Sets each injected reference to null without disposing any of them;
        /// LocalizationSourceName is left as it is.
        /// </summary>
        public void Dispose()
        {
            ConnectionStringResolver = null;
            DynamicFormHelpers = null;
            LocalizationManager = null;
            Logger = null;
            SettingManager = null;
            UnitOfWorkManager = null;
        }

        /// <summary>
        /// The tenant id, which may be null, goes into the resolve args, so the connection string
        /// chosen depends on the resolver's per-tenant rules.
        /// </summary>
        protected SqlServerApi GetSqlServerApi(int? tenantId)
        {
            return SqlServerApi.GetSqlServerApi(ConnectionStringResolver.GetNameOrConnectionString(new DbPerTenantConnectionStringResolveArgs(tenantId)));
        }

        /// <summary>
        /// Throws ArgumentNullException before GetSource is reached when LocalizationSourceName has
        /// not been set.
        /// </summary>
        public string L(string name, params object[] args)
        {
            return LocalizationManager.GetSource(LocalizationSourceName ?? throw new ArgumentNullException("LocalizationSourceName")).GetString(name, args);
        }

        public string L(string name)
        {
            return LocalizationManager.GetSource(LocalizationSourceName ?? throw new ArgumentNullException("LocalizationSourceName")).GetString(name);
        }
    }
}
