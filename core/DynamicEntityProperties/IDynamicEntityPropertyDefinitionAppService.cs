/*
 * Declares a service that lists the allowed input type names and the entity names, both as plain
 * strings and synchronously.
 */
using System.Collections.Generic;
using Abp.Application.Services;

namespace Peltafen.Compliance.DynamicEntityProperties
{
    public interface IDynamicEntityPropertyDefinitionAppService : IApplicationService
    {
        List<string> GetAllAllowedInputTypeNames();

        List<string> GetAllEntities();
    }
}
