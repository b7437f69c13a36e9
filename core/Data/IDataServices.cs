/*
 * Declares disposable data services that upsert a model for a tenant and user, activate for a
 * repository and bulk-merge data.
 */
using System;

namespace Peltafen.Compliance.Data
{
    public interface IDataServices : IDisposable
    {
        void Upsert(int? tenantId, long? userId, IDataModel model, string executionId, string data);

        DataServicesActivation Activate(Repository repository);

        void BulkMerge(object data);
    }
}
