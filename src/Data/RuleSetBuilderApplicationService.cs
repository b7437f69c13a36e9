/*
 * Tenant-side endpoints, guarded by the data configuration permission, that feed a rule-set
 * builder with data sets, column options and value providers. Each call resolves every registered
 * ISegmentedInfoService or IValueProvider from the container and matches the caller's service or
 * provider name against the simple runtime type name of each implementation.
 */
using Abp;
using Abp.Authorization;
using Abp.Dependency;
using Abp.MultiTenancy;
using Abp.UI;
using Castle.Core.Logging;
using Microsoft.AspNetCore.Mvc;
using Peltafen.Compliance.Authorization;
using Peltafen.Compliance.Data.Dtos;
using Peltafen.Compliance.Data.InfoServices;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Peltafen.Compliance.Data
{
    [MultiTenancySide(MultiTenancySides.Tenant)]
    [AbpAuthorize(AppPermissions.Data_Configuration)]
    public class RuleSetBuilderApplicationService : ComplianceAppServiceBase, IRuleSetBuilderApplicationService
    {
        public RuleSetBuilderApplicationService()
        {
        }

        [HttpGet]
        public async Task<NameValue[]> GetDataSetColumnBuildStepOptions(string serviceName, string dataSetName, string dataSetColumnName, int step, string[] selectedValues)
        {
            var services = IocManager.Instance.ResolveAll<ISegmentedInfoService>();
            // Single throws InvalidOperationException when no registered service has this type
            // name or when two share it, for example two classes with the same name in different
            // namespaces.
            return await services.Single(x => x.GetType().Name == serviceName).GetOptionsAsync(dataSetName, dataSetColumnName, step, selectedValues);
        }

        [HttpGet]
        public async Task<NameValue[]> GetDataSetColumnValueOptions(string serviceName, string dataSetName, string dataSetColumnName)
        {
            var services = IocManager.Instance.ResolveAll<ISegmentedInfoService>();
            // Same lookup as the stepped overload, but without a step or selected values.
            return await services.Single(x => x.GetType().Name == serviceName).GetOptionsAsync(dataSetName, dataSetColumnName);
        }

        [HttpPost]
        public async Task<DataSet[]> GetDataSets(GetDataSetsInput input)
        {
            List<DataSet> dataSets = new List<DataSet>();
            var services = IocManager.Instance.ResolveAll<ISegmentedInfoService>();
            var names = input.services;
            // A null services list means all services; otherwise only services whose type name is
            // in the list contribute data sets.
            foreach (var service in services.Where(x => names == null || names.Contains(x.GetType().Name)))
                dataSets.AddRange(await service.GetDataSetsAsync());
            // Data sets from all services are merged and then sorted by Name, so the order does
            // not depend on resolution order.
            return dataSets.OrderBy(x => x.Name).ToArray();
        }

        [HttpGet]
        public async Task<NameValue[]> GetValueProviderOptions(string providerName)
        {
            var providers = IocManager.Instance.ResolveAll<IValueProvider>();
            // Throws when zero or several providers have this type name, as in the lookups above.
            return await providers.Single(x => x.GetType().Name == providerName).GetOptionsAsync();
        }

        [HttpGet]
        public Task<NameValue[]> GetValueProviders()
        {
            var valueProviders = new List<NameValue>();
            foreach (var provider in IocManager.Instance.ResolveAll<IValueProvider>())
                valueProviders.Add(new NameValue(provider.GetType().Name, provider.DisplayName));
            // Name holds the provider's type name, which callers pass back as providerName, and
            // Value holds its DisplayName; the list is sorted by type name.
            return Task.FromResult(valueProviders.OrderBy(x => x.Name).ToArray());
        }
    }
}
