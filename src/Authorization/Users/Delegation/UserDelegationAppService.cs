/*
 * Serves the signed-in user's delegations: it lists them in pages, lists the active ones, creates
 * new ones and removes them. Both list methods build their query through
 * CreateUserDelegationQuery, so they always apply the same filtering. New delegations go through
 * the delegation manager, and removal goes straight to the repository. The class-level
 * AbpAuthorize means every method needs a logged-in session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Abp.Authorization;
using Abp.Authorization.Users;
using Abp.Domain.Repositories;
using Abp.Extensions;
using Abp.Linq.Extensions;
using Abp.Localization;
using Abp.Runtime.Session;
using Microsoft.EntityFrameworkCore;
using Peltafen.Compliance.Authorization.Delegation;
using Peltafen.Compliance.Authorization.Users.Delegation.Dto;

namespace Peltafen.Compliance.Authorization.Users.Delegation
{
    [AbpAuthorize]
    public partial class UserDelegationAppService : ComplianceAppServiceBase, IUserDelegationAppService
    {
        private readonly IRepository<UserDelegation, long> _userDelegationRepository;
        private readonly IRepository<User, long> _userRepository;
        private readonly IUserDelegationManager _userDelegationManager;
        private readonly IUserDelegationConfiguration _userDelegationConfiguration;

        public UserDelegationAppService(
            IRepository<UserDelegation, long> userDelegationRepository,
            IRepository<User, long> userRepository,
            IUserDelegationManager userDelegationManager,
            IUserDelegationConfiguration userDelegationConfiguration)
        {
            _userDelegationRepository = userDelegationRepository;
            _userRepository = userRepository;
            _userDelegationManager = userDelegationManager;
            _userDelegationConfiguration = userDelegationConfiguration;
        }

        public async Task<PagedResultDto<UserDelegationDto>> GetDelegatedUsers(GetUserDelegationsInput input)
        {
            var query = CreateUserDelegationQuery(input);
            // The count runs on the unpaged query, so TotalCount covers every matching row and not
            // just the current page.
            var totalCount = await AsyncQueryableExecuter.CountAsync(query);

            // PageBy applies the skip and take from the input to the same query. For example, skip
            // 10 and take 10 returns rows 11 to 20.
            var userDelegations = await AsyncQueryableExecuter.ToListAsync(query.PageBy(input));

            return new PagedResultDto<UserDelegationDto>(
                totalCount,
                userDelegations
            );
        }

        public async Task DelegateNewUser(CreateUserDelegationDto input)
        {
            // The source is always the caller's own session identity. Only the target user, the
            // tenant and the time window come from the input.
            await _userDelegationManager.CreateAsync(
                AbpSession.ToUserIdentifier(),
                input.ToUserIdentifier(),
                input.TenantId,
                input.StartTime,
                input.EndTime);

            // Saving here writes the new delegation before the method returns, instead of waiting
            // for the unit of work to end.
            CurrentUnitOfWork.SaveChanges();
        }

        public async Task RemoveDelegation(EntityDto<long> input)
        {
            // The predicate also requires SourceUserId to match the caller. An id that belongs to
            // another user's delegation matches no row and is ignored without an error.
            await _userDelegationRepository.DeleteAsync(d => d.Id == input.Id && d.SourceUserId == AbpSession.GetUserId());
        }

        public async Task<List<UserDelegationDto>> GetActiveUserDelegations()
        {
            // This reuses the shared query with only the State filter set, and it is not paged, so
            // every active delegation is returned.
            var query = CreateUserDelegationQuery(new GetUserDelegationsInput
            {
                State = UserDelegationState.Active
            });

            return await AsyncQueryableExecuter.ToListAsync(query);
        }
    }
}
