using System;
using Abp.Domain.Entities.Auditing;
using Abp.Domain.Uow;

namespace Peltafen.Compliance.Data
{
    public abstract partial class DataServices
    {
        /// <summary>
        /// Ready for the rows of the repository: each row is a new data model of the repository.
        /// </summary>
        public virtual DataServicesActivation Activate(Repository repository)
        {
            return new DataServicesActivation(() => CreateDataModel(repository));
        }

        /// <summary>
        /// Stores a row made by Activate for the current tenant and the user who created it.
        /// </summary>
        public virtual void BulkMerge(object data)
        {
            Upsert(UnitOfWorkManager.Current?.GetTenantId(), (data as ICreationAudited)?.CreatorUserId, (IDataModel)data, null, null);
        }

        protected virtual IDataModel CreateDataModel(Repository repository)
        {
            throw new NotSupportedException($"{GetType().Name} does not store rows of {repository.Name}.");
        }
    }
}
