/*
 * Builds the query behind the delegation list: the session user's delegations, joined to the
 * target user for its name, newest start time first, and narrowed to the ones in force when asked.
 */
using System.Linq;
using Abp.Linq;
using Abp.Timing;
using Peltafen.Compliance.Authorization.Delegation;
using Peltafen.Compliance.Authorization.Users.Delegation.Dto;

namespace Peltafen.Compliance.Authorization.Users.Delegation
{
    public partial class UserDelegationAppService
    {
        public IAsyncQueryableExecuter AsyncQueryableExecuter { get; set; }

        /// <summary>
        /// The current user's delegations to other users; the active ones only when the input asks for them.
        /// </summary>
        private IQueryable<UserDelegationDto> CreateUserDelegationQuery(GetUserDelegationsInput input)
        {
            // The clock is read once, so every row is tested against the same instant.
            var now = Clock.Now;
            var activeOnly = input.State == UserDelegationState.Active;
            // The inner join drops any delegation whose target user is not found. Both bounds are
            // inclusive, so a delegation whose EndTime equals now still counts as active.
            return from delegation in _userDelegationRepository.GetAll()
                   join user in _userRepository.GetAll() on delegation.TargetUserId equals user.Id
                   where delegation.SourceUserId == AbpSession.UserId &&
                         (!activeOnly || (delegation.StartTime <= now && delegation.EndTime >= now))
                   orderby delegation.StartTime descending
                   select new UserDelegationDto
                   {
                       Id = delegation.Id,
                       Username = user.UserName,
                       StartTime = delegation.StartTime,
                       EndTime = delegation.EndTime
                   };
        }
    }
}
