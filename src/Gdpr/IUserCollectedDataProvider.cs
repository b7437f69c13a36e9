/*
 * Asynchronously gathers a list of files for one user, identified by tenant and user id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Abp;
using Peltafen.Compliance.Dto;

namespace Peltafen.Compliance.Gdpr
{
    public interface IUserCollectedDataProvider
    {
        Task<List<FileDto>> GetFiles(UserIdentifier user);
    }
}
