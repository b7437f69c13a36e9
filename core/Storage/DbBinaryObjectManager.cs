using System;
using System.Threading.Tasks;
using Abp.Dependency;
using Abp.Domain.Repositories;
using Abp.Domain.Uow;

namespace Peltafen.Compliance.Storage
{
    public class DbBinaryObjectManager : IBinaryObjectManager, ITransientDependency
    {
        private readonly IRepository<BinaryObject, Guid> _binaryObjectRepository;

        public DbBinaryObjectManager(IRepository<BinaryObject, Guid> binaryObjectRepository)
        {
            _binaryObjectRepository = binaryObjectRepository;
        }

        public IUnitOfWorkManager UnitOfWorkManager { get; set; }

        public Task<BinaryObject> GetOrNullAsync(Guid id)
        {
            return _binaryObjectRepository.FirstOrDefaultAsync(id);
        }

        public Task SaveAsync(BinaryObject file)
        {
            return _binaryObjectRepository.InsertAsync(file);
        }

        /// <summary>
        /// The object is known by its name (Description): an object of that name gets the new bytes.
        /// It is saved at once, so that it can be looked up by its id.
        /// </summary>
        public async Task<Guid> SaveOrOverrideAsync(string name, byte[] bytes)
        {
            var file = await _binaryObjectRepository.FirstOrDefaultAsync(b => b.Description == name);
            if (file == null)
            {
                file = new BinaryObject { Description = name };
                await _binaryObjectRepository.InsertAsync(file);
            }

            file.Bytes = bytes;
            await UnitOfWorkManager.Current.SaveChangesAsync();
            return file.Id;
        }

        public void Delete(BinaryObject file)
        {
            _binaryObjectRepository.Delete(file);
        }
    }
}
