/*
 * Exposes two read-only lists behind the Pages.Administration.DynamicProperties permission: the
 * allowed input type names and the entity names. Both come straight from the dynamic entity
 * property definition manager. Nothing is cached or changed here, and each call goes back to the
 * manager.
 */
using System.Collections.Generic;
using Abp.Authorization;
using Abp.Domain.Repositories;
using Abp.DynamicEntityProperties;
using Abp.Extensions;
using Peltafen.Compliance.DynamicEntityProperties.Dto;

namespace Peltafen.Compliance.DynamicEntityProperties
{
    [AbpAuthorize("Pages.Administration.DynamicProperties")]
    public class DynamicEntityPropertyDefinitionAppService: ComplianceAppServiceBase, IDynamicEntityPropertyDefinitionAppService
    {
        private readonly IDynamicEntityPropertyDefinitionManager _dynamicEntityPropertyDefinitionManager;

        public DynamicEntityPropertyDefinitionAppService(
            IDynamicEntityPropertyDefinitionManager dynamicEntityPropertyDefinitionManager)
        {
            _dynamicEntityPropertyDefinitionManager = dynamicEntityPropertyDefinitionManager;
        }

        /// <summary>
        /// Returns the manager's list as is, with no sorting or filtering, so its order is whatever
        /// the manager gives.
        /// </summary>
        public List<string> GetAllAllowedInputTypeNames()
        {
            return _dynamicEntityPropertyDefinitionManager.GetAllAllowedInputTypeNames();
        }

        public List<string> GetAllEntities()
        {
            return _dynamicEntityPropertyDefinitionManager.GetAllEntities();
        }
    }
}
