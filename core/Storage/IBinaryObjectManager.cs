/*
 * A contract for stored binary objects: fetch by id, save, save or replace by name while returning
 * the id, and delete.
 */
using System;
using System.Threading.Tasks;

namespace Peltafen.Compliance.Storage
{
    public interface IBinaryObjectManager
    {
        Task<BinaryObject> GetOrNullAsync(Guid id);

        Task SaveAsync(BinaryObject file);

        Task<Guid> SaveOrOverrideAsync(string name, byte[] bytes);

        void Delete(BinaryObject file);
    }
}
