/*
 * Looks up one catalogue repository by id inside its own unit of work. It resolves the unit of
 * work manager and the repository from the global container and releases them afterwards.
 */
using Abp.Dependency;
using Abp.Domain.Repositories;
using Abp.Domain.Uow;

namespace Peltafen.Compliance.Data
{
    /// <summary>
    /// Reads repositories of the catalogue with their columns.
    /// </summary>
    public class RepositoryContext
    {
        public Repository Fetch(string id)
        {
            using (var unitOfWorkManager = IocManager.Instance.ResolveAsDisposable<IUnitOfWorkManager>())
            using (var repositories = IocManager.Instance.ResolveAsDisposable<IRepository<Repository, string>>())
            using (var uow = unitOfWorkManager.Object.Begin())
            {
                // Returns null when no repository has that id. EF Core loads the owned columns
                // together with the repository. Changes made to the result after the unit of work
                // ends are not saved by it.
                var repository = repositories.Object.FirstOrDefault(r => r.Id == id);
                uow.Complete();
                return repository;
            }
        }
    }
}
