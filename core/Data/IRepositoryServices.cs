/*
 * Declares per-repository services: whether one serves a named repository for a tenant, the option
 * lists of that repository's columns, and the data service type behind it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Peltafen.Compliance.Data
{
    public interface IRepositoryServices
    {
        Task<bool> DoesServiceRepositoryAsync(int? tenantId, string repositoryName);

        Task<IEnumerable<RepositoryColumnOptions>> GetColumnsOptionsAsync(int? tenantId, string repositoryName);

        Type GetRepositoryDataServiceType(string repositoryName);
    }
}
