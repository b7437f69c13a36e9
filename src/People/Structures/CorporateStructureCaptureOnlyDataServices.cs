using Abp.Application.Services.Dto;
using Abp.Dependency;
using Abp.Domain.Repositories;
using Abp.Localization;
using Peltafen.Compliance.Commons;
using Peltafen.Compliance.Data;
using Peltafen.Compliance.Data.DynamicForms;

namespace Peltafen.Compliance.People.Structures
{
    /// <summary>
    /// Capture-only target for corporate structure rows.
    /// </summary>
    public class CorporateStructureCaptureOnlyDataServices : DataServices, ITransientDependency
    {
        public CorporateStructureCaptureOnlyDataServices()
        {
        }

        /// <summary>
        /// Upsert takes no action with the row it receives.
        /// </summary>
        public override void Upsert(int? tenantId, long? userId, IDataModel model, string executionId, string data)
        {
        }
    }
}
