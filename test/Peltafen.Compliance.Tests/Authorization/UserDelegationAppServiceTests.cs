/*
 * Tests user delegation. The session user delegates to another user of the same tenant, and
 * delegations are listed with paging and a state filter, with the current ones read separately.
 * Removal is checked both as the owner and as another user. Users are inserted directly into the
 * database, while delegations go through the service.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Abp.Runtime.Session;
using Peltafen.Compliance.Authorization.Delegation;
using Peltafen.Compliance.Authorization.Users;
using Peltafen.Compliance.Authorization.Users.Delegation;
using Peltafen.Compliance.Authorization.Users.Delegation.Dto;
using Xunit;

namespace Peltafen.Compliance.Tests.Authorization
{
    public class UserDelegationAppServiceTests : ComplianceTestBase
    {
        [Fact]
        public async Task Delegations_are_listed_the_active_ones_apart_and_removed()
        {
            var tenantId = AbpSession.GetTenantId();
            var targetId = UsingDbContext(context =>
            {
                // The target user is inserted directly, and SaveChanges sets the id that is
                // returned.
                var user = context.Users.Add(new User { TenantId = tenantId, UserName = "target", Name = "T", Surname = "T", EmailAddress = "t@t.local" }).Entity;
                context.SaveChanges();
                return user.Id;
            });
            var service = Resolve<IUserDelegationAppService>();

            // One delegation runs from a day ago to a day ahead and the other ended two days ago,
            // so only the first is active now.
            await service.DelegateNewUser(new CreateUserDelegationDto { TargetUserId = targetId, TenantId = tenantId, StartTime = DateTime.Now.AddDays(-1), EndTime = DateTime.Now.AddDays(1) });
            await service.DelegateNewUser(new CreateUserDelegationDto { TargetUserId = targetId, TenantId = tenantId, StartTime = DateTime.Now.AddDays(-3), EndTime = DateTime.Now.AddDays(-2) });

            var all = await service.GetDelegatedUsers(new GetUserDelegationsInput());
            var page = await service.GetDelegatedUsers(new GetUserDelegationsInput { SkipCount = 1, MaxResultCount = 1 });
            var active = Assert.Single(await service.GetActiveUserDelegations());
            await service.RemoveDelegation(new EntityDto<long>(active.Id));

            Assert.Equal(2, all.TotalCount);
            Assert.All(all.Items, d => Assert.Equal("target", d.Username));
            Assert.Equal(2, page.TotalCount);
            // The one item on the second page is the second item of the full list, so the order
            // stays the same from call to call.
            Assert.Equal(all.Items[1].Id, Assert.Single(page.Items).Id);
            Assert.Empty(await service.GetActiveUserDelegations());
            // After the active delegation is removed, only the expired one is counted, and the
            // Active state filter finds nothing.
            Assert.Equal(1, (await service.GetDelegatedUsers(new GetUserDelegationsInput())).TotalCount);
            Assert.Empty((await service.GetDelegatedUsers(new GetUserDelegationsInput { State = UserDelegationState.Active })).Items);
        }

        [Fact]
        public async Task A_user_cannot_remove_the_delegation_of_another()
        {
            var other = CreateUser("other");
            var service = Resolve<IUserDelegationAppService>();
            await service.DelegateNewUser(new CreateUserDelegationDto { TargetUserId = other, TenantId = AbpSession.GetTenantId(), StartTime = DateTime.Now.AddDays(-1), EndTime = DateTime.Now.AddDays(1) });
            var delegation = Assert.Single(await service.GetActiveUserDelegations());

            // The session now acts as the delegation's target, who does not own it; the removal
            // completes without throwing, but the row must not be marked deleted.
            AbpSession.UserId = other;
            await service.RemoveDelegation(new EntityDto<long>(delegation.Id));

            Assert.False(UsingDbContext(context => context.UserDelegations.Find(delegation.Id).IsDeleted));
        }
    }
}
