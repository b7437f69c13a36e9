/*
 * Creates delegation records by copying the arguments into a new UserDelegation and inserting it
 * through the repository.
 */
using System;
using System.Threading.Tasks;
using Abp;
using Abp.Dependency;
using Abp.Domain.Repositories;

namespace Peltafen.Compliance.Authorization.Delegation
{
    public class UserDelegationManager : IUserDelegationManager, ITransientDependency
    {
        private readonly IRepository<UserDelegation, long> _userDelegationRepository;

        public UserDelegationManager(IRepository<UserDelegation, long> userDelegationRepository)
        {
            _userDelegationRepository = userDelegationRepository;
        }

        /// <summary>
        /// Only the UserId of each identifier is stored; the tenant comes from the tenantId
        /// argument, not from either identifier, and the times are kept as given. The task
        /// completes with the entity the repository inserted.
        /// </summary>
        public Task<UserDelegation> CreateAsync(UserIdentifier sourceUser, UserIdentifier targetUser, int? tenantId, DateTime startTime, DateTime endTime)
        {
            return _userDelegationRepository.InsertAsync(new UserDelegation
            {
                SourceUserId = sourceUser.UserId,
                TargetUserId = targetUser.UserId,
                TenantId = tenantId,
                StartTime = startTime,
                EndTime = endTime
            });
        }
    }
}
