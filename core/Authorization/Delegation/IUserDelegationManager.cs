/*
 * Contract for recording a delegation from one user to another, within an optional tenant, over a
 * start-to-end window.
 */
using System;
using System.Threading.Tasks;
using Abp;

namespace Peltafen.Compliance.Authorization.Delegation
{
    public interface IUserDelegationManager
    {
        Task<UserDelegation> CreateAsync(UserIdentifier sourceUser, UserIdentifier targetUser, int? tenantId, DateTime startTime, DateTime endTime);
    }
}
