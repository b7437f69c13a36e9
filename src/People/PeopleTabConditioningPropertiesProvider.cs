/*
 * Supplies the tab conditions for the person form. The Coordenadas tab ties the EmpresaId property
 * to the key AddEmpresaId.hide, and the Información tab ties AddCompanyBoss to
 * AddCompanyBoss.hide, both with the value true.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Dependency;
using Abp.Domain.Services;
using Peltafen.Compliance.Data;
using Peltafen.Compliance.Data.DynamicForms;

namespace Peltafen.Compliance.People
{
    public class PeopleTabConditioningPropertiesProvider : DomainService, ITabConditioningPropertiesProvider, ITransientDependency
    {
        public async Task<DynFormPropertyInfo[]> GetPropertiesAsync(string entityName)
        {
            var segmentProvider = new PeopleSegmentProvider();
            // Segments are requested with a null tenantId and filtered to Person entities.
            var segments = (await segmentProvider.GetSegmentsAsync(null)).Where(x => x.EntityName == EntityNames.Person);
            var tempPropertiesInfo = new List<DynFormPropertyInfo>();

            // Tab con condición de (AddEmpresaId.hide = true)
            {
                // First throws if no person segment has the tab name Coordenadas; that tab's form
                // config Id becomes TabId.
                var tabId = segments.Where(x => x.FormConfig.TabName == "Coordenadas").First().FormConfig.Id;
                tempPropertiesInfo.Add(new DynFormPropertyInfo
                {
                    TabId = tabId,
                    Property = "EmpresaId",
                    TabConditionKey = "AddEmpresaId.hide",
                    TabConditionValue = true
                });
            }

            // Tab con condición de (AddCompanyBoss.hide = true)
            {
                // The same lookup runs for the Información tab, which must also exist.
                var tabId = segments.Where((x) => x.FormConfig.TabName == "Información").First().FormConfig.Id;
                tempPropertiesInfo.Add(new DynFormPropertyInfo
                {
                    TabId = tabId,
                    Property = "AddCompanyBoss",
                    TabConditionKey = "AddCompanyBoss.hide",
                    TabConditionValue = true
                });
            }

            // The list is built synchronously; Task.FromResult only wraps the array.
            return await Task.FromResult(tempPropertiesInfo.ToArray());
        }
    }
}
