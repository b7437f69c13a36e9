// Stand-in for Abp.ZeroCore's notification store: notifications, tenant and user notifications and
// subscriptions kept in their tables through repositories.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Dependency;
using Abp.Domain.Repositories;
using Abp.Domain.Uow;
using Abp.Linq;
using Abp.Threading;

namespace Abp.Notifications
{
    /// <summary>
    /// ABP's store marks these methods with the UnitOfWork attribute, so they begin a unit of work
    /// when none is open; here _unitOfWorkManager.Current must already be set, or each call fails
    /// on a null reference.
    /// </summary>
    public class NotificationStore : INotificationStore, ITransientDependency
    {
        private readonly IRepository<NotificationInfo, Guid> _notificationRepository;
        private readonly IRepository<TenantNotificationInfo, Guid> _tenantNotificationRepository;
        private readonly IRepository<UserNotificationInfo, Guid> _userNotificationRepository;
        private readonly IRepository<NotificationSubscriptionInfo, Guid> _subscriptionRepository;
        private readonly IUnitOfWorkManager _unitOfWorkManager;

        public NotificationStore(
            IRepository<NotificationInfo, Guid> notificationRepository,
            IRepository<TenantNotificationInfo, Guid> tenantNotificationRepository,
            IRepository<UserNotificationInfo, Guid> userNotificationRepository,
            IRepository<NotificationSubscriptionInfo, Guid> subscriptionRepository,
            IUnitOfWorkManager unitOfWorkManager)
        {
            _notificationRepository = notificationRepository;
            _tenantNotificationRepository = tenantNotificationRepository;
            _userNotificationRepository = userNotificationRepository;
            _subscriptionRepository = subscriptionRepository;
            _unitOfWorkManager = unitOfWorkManager;
        }

        public IAsyncQueryableExecuter AsyncQueryableExecuter { get; set; } = NullAsyncQueryableExecuter.Instance;

        public virtual Task InsertSubscriptionAsync(NotificationSubscriptionInfo subscription)
        {
            return InTenantAsync(subscription.TenantId, () => _subscriptionRepository.InsertAsync(subscription));
        }

        public virtual Task DeleteSubscriptionAsync(UserIdentifier user, string notificationName, string entityTypeName, string entityId)
        {
            return InTenantAsync(user.TenantId, () => _subscriptionRepository.DeleteAsync(s =>
                s.UserId == user.UserId && s.NotificationName == notificationName && s.EntityTypeName == entityTypeName && s.EntityId == entityId));
        }

        public virtual Task InsertNotificationAsync(NotificationInfo notification)
        {
            return InTenantAsync(null, () => _notificationRepository.InsertAsync(notification));
        }

        public virtual Task<NotificationInfo> GetNotificationOrNullAsync(Guid notificationId)
        {
            return InTenantAsync(null, () => _notificationRepository.FirstOrDefaultAsync(notificationId));
        }

        public virtual Task InsertUserNotificationAsync(UserNotificationInfo userNotification)
        {
            return InTenantAsync(userNotification.TenantId, () => _userNotificationRepository.InsertAsync(userNotification));
        }

        public virtual Task<List<NotificationSubscriptionInfo>> GetSubscriptionsAsync(string notificationName, string entityTypeName, string entityId, string targetNotifiers)
        {
            using (_unitOfWorkManager.Current.DisableFilter(AbpDataFilters.MayHaveTenant))
            {
                return _subscriptionRepository.GetAllListAsync(Matches(notificationName, entityTypeName, entityId, targetNotifiers));
            }
        }

        public virtual async Task<List<NotificationSubscriptionInfo>> GetSubscriptionsAsync(int?[] tenantIds, string notificationName, string entityTypeName, string entityId, string targetNotifiers)
        {
            var subscriptions = new List<NotificationSubscriptionInfo>();
            foreach (var tenantId in tenantIds)
            {
                subscriptions.AddRange(await InTenantAsync(tenantId, () =>
                    _subscriptionRepository.GetAllListAsync(Matches(notificationName, entityTypeName, entityId, targetNotifiers))));
            }

            return subscriptions;
        }

        public virtual Task<List<NotificationSubscriptionInfo>> GetSubscriptionsAsync(UserIdentifier user)
        {
            return InTenantAsync(user.TenantId, () => _subscriptionRepository.GetAllListAsync(s => s.UserId == user.UserId));
        }

        public virtual Task<bool> IsSubscribedAsync(UserIdentifier user, string notificationName, string entityTypeName, string entityId, string targetNotifiers)
        {
            return InTenantAsync(user.TenantId, () => AsyncQueryableExecuter.AnyAsync(
                _subscriptionRepository.GetAll().Where(s => s.UserId == user.UserId).Where(Matches(notificationName, entityTypeName, entityId, targetNotifiers))));
        }

        public virtual Task UpdateUserNotificationStateAsync(int? tenantId, Guid userNotificationId, UserNotificationState state)
        {
            return InTenantAsync(tenantId, async () =>
            {
                var userNotification = await _userNotificationRepository.FirstOrDefaultAsync(userNotificationId);
                if (userNotification != null)
                {
                    userNotification.State = state;
                }
            });
        }

        public virtual Task UpdateAllUserNotificationStatesAsync(UserIdentifier user, UserNotificationState state)
        {
            return InTenantAsync(user.TenantId, async () =>
            {
                foreach (var userNotification in await _userNotificationRepository.GetAllListAsync(n => n.UserId == user.UserId))
                {
                    userNotification.State = state;
                }
            });
        }

        public virtual Task DeleteUserNotificationAsync(int? tenantId, Guid userNotificationId)
        {
            return InTenantAsync(tenantId, () => _userNotificationRepository.DeleteAsync(userNotificationId));
        }

        public virtual Task DeleteAllUserNotificationsAsync(UserIdentifier user, UserNotificationState? state, DateTime? startDate, DateTime? endDate)
        {
            return InTenantAsync(user.TenantId, () => _userNotificationRepository.DeleteAsync(n =>
                n.UserId == user.UserId && (state == null || n.State == state) &&
                (startDate == null || n.CreationTime >= startDate) && (endDate == null || n.CreationTime <= endDate)));
        }

        public virtual Task<List<UserNotificationInfoWithNotificationInfo>> GetUserNotificationsWithNotificationsAsync(UserIdentifier user, UserNotificationState? state, int skipCount, int maxResultCount, DateTime? startDate, DateTime? endDate)
        {
            return InTenantAsync(user.TenantId, async () =>
            {
                var query = QueryUserNotifications(user, state, startDate, endDate)
                    .OrderByDescending(n => n.UserNotification.CreationTime)
                    .Skip(skipCount)
                    .Take(maxResultCount);
                return (await AsyncQueryableExecuter.ToListAsync(query))
                    .Select(n => new UserNotificationInfoWithNotificationInfo(n.UserNotification, n.TenantNotification))
                    .ToList();
            });
        }

        public virtual Task<int> GetUserNotificationCountAsync(UserIdentifier user, UserNotificationState? state, DateTime? startDate, DateTime? endDate)
        {
            return InTenantAsync(user.TenantId, () => AsyncQueryableExecuter.CountAsync(QueryUserNotifications(user, state, startDate, endDate)));
        }

        public virtual Task<UserNotificationInfoWithNotificationInfo> GetUserNotificationWithNotificationOrNullAsync(int? tenantId, Guid userNotificationId)
        {
            return InTenantAsync(tenantId, async () =>
            {
                var query = from userNotification in _userNotificationRepository.GetAll()
                            join tenantNotification in _tenantNotificationRepository.GetAll() on userNotification.TenantNotificationId equals tenantNotification.Id
                            where userNotification.Id == userNotificationId
                            select new { userNotification, tenantNotification };
                var item = await AsyncQueryableExecuter.FirstOrDefaultAsync(query);
                return item == null ? null : new UserNotificationInfoWithNotificationInfo(item.userNotification, item.tenantNotification);
            });
        }

        public virtual Task InsertTenantNotificationAsync(TenantNotificationInfo tenantNotificationInfo)
        {
            return InTenantAsync(tenantNotificationInfo.TenantId, () => _tenantNotificationRepository.InsertAsync(tenantNotificationInfo));
        }

        public virtual Task DeleteNotificationAsync(NotificationInfo notification)
        {
            return InTenantAsync(null, () => _notificationRepository.DeleteAsync(notification));
        }

        public virtual Task<List<GetNotificationsCreatedByUserOutput>> GetNotificationsPublishedByUserAsync(UserIdentifier user, string notificationName, DateTime? startDate, DateTime? endDate)
        {
            return InTenantAsync(user.TenantId, async () =>
            {
                var query = _tenantNotificationRepository.GetAll()
                    .Where(n => n.CreatorUserId == user.UserId && n.NotificationName == notificationName &&
                                (startDate == null || n.CreationTime >= startDate) && (endDate == null || n.CreationTime <= endDate))
                    .OrderByDescending(n => n.CreationTime);
                return (await AsyncQueryableExecuter.ToListAsync(query)).Select(n => new GetNotificationsCreatedByUserOutput
                {
                    NotificationName = n.NotificationName,
                    Data = n.Data,
                    DataTypeName = n.DataTypeName,
                    Severity = n.Severity,
                    CreationTime = n.CreationTime
                }).ToList();
            });
        }

        public void InsertSubscription(NotificationSubscriptionInfo subscription) => AsyncHelper.RunSync(() => InsertSubscriptionAsync(subscription));

        public void DeleteSubscription(UserIdentifier user, string notificationName, string entityTypeName, string entityId) => AsyncHelper.RunSync(() => DeleteSubscriptionAsync(user, notificationName, entityTypeName, entityId));

        public void InsertNotification(NotificationInfo notification) => AsyncHelper.RunSync(() => InsertNotificationAsync(notification));

        public NotificationInfo GetNotificationOrNull(Guid notificationId) => AsyncHelper.RunSync(() => GetNotificationOrNullAsync(notificationId));

        public void InsertUserNotification(UserNotificationInfo userNotification) => AsyncHelper.RunSync(() => InsertUserNotificationAsync(userNotification));

        public List<NotificationSubscriptionInfo> GetSubscriptions(string notificationName, string entityTypeName, string entityId, string targetNotifiers) => AsyncHelper.RunSync(() => GetSubscriptionsAsync(notificationName, entityTypeName, entityId, targetNotifiers));

        public List<NotificationSubscriptionInfo> GetSubscriptions(int?[] tenantIds, string notificationName, string entityTypeName, string entityId, string targetNotifiers) => AsyncHelper.RunSync(() => GetSubscriptionsAsync(tenantIds, notificationName, entityTypeName, entityId, targetNotifiers));

        public List<NotificationSubscriptionInfo> GetSubscriptions(UserIdentifier user) => AsyncHelper.RunSync(() => GetSubscriptionsAsync(user));

        public bool IsSubscribed(UserIdentifier user, string notificationName, string entityTypeName, string entityId, string targetNotifiers) => AsyncHelper.RunSync(() => IsSubscribedAsync(user, notificationName, entityTypeName, entityId, targetNotifiers));

        public void UpdateUserNotificationState(int? tenantId, Guid userNotificationId, UserNotificationState state) => AsyncHelper.RunSync(() => UpdateUserNotificationStateAsync(tenantId, userNotificationId, state));

        public void UpdateAllUserNotificationStates(UserIdentifier user, UserNotificationState state) => AsyncHelper.RunSync(() => UpdateAllUserNotificationStatesAsync(user, state));

        public void DeleteUserNotification(int? tenantId, Guid userNotificationId) => AsyncHelper.RunSync(() => DeleteUserNotificationAsync(tenantId, userNotificationId));

        public void DeleteAllUserNotifications(UserIdentifier user, UserNotificationState? state, DateTime? startDate, DateTime? endDate) => AsyncHelper.RunSync(() => DeleteAllUserNotificationsAsync(user, state, startDate, endDate));

        public List<UserNotificationInfoWithNotificationInfo> GetUserNotificationsWithNotifications(UserIdentifier user, UserNotificationState? state, int skipCount, int maxResultCount, DateTime? startDate, DateTime? endDate) => AsyncHelper.RunSync(() => GetUserNotificationsWithNotificationsAsync(user, state, skipCount, maxResultCount, startDate, endDate));

        public int GetUserNotificationCount(UserIdentifier user, UserNotificationState? state, DateTime? startDate, DateTime? endDate) => AsyncHelper.RunSync(() => GetUserNotificationCountAsync(user, state, startDate, endDate));

        public UserNotificationInfoWithNotificationInfo GetUserNotificationWithNotificationOrNull(int? tenantId, Guid userNotificationId) => AsyncHelper.RunSync(() => GetUserNotificationWithNotificationOrNullAsync(tenantId, userNotificationId));

        public void InsertTenantNotification(TenantNotificationInfo tenantNotificationInfo) => AsyncHelper.RunSync(() => InsertTenantNotificationAsync(tenantNotificationInfo));

        public void DeleteNotification(NotificationInfo notification) => AsyncHelper.RunSync(() => DeleteNotificationAsync(notification));

        public List<GetNotificationsCreatedByUserOutput> GetNotificationsPublishedByUser(UserIdentifier user, string notificationName, DateTime? startDate, DateTime? endDate) => AsyncHelper.RunSync(() => GetNotificationsPublishedByUserAsync(user, notificationName, startDate, endDate));

        private static System.Linq.Expressions.Expression<Func<NotificationSubscriptionInfo, bool>> Matches(string notificationName, string entityTypeName, string entityId, string targetNotifiers)
        {
            return s => s.NotificationName == notificationName && s.EntityTypeName == entityTypeName && s.EntityId == entityId &&
                        (targetNotifiers == null || s.TargetNotifiers == null || s.TargetNotifiers.Contains(targetNotifiers));
        }

        private IQueryable<UserAndTenantNotification> QueryUserNotifications(UserIdentifier user, UserNotificationState? state, DateTime? startDate, DateTime? endDate)
        {
            return from userNotification in _userNotificationRepository.GetAll()
                   join tenantNotification in _tenantNotificationRepository.GetAll() on userNotification.TenantNotificationId equals tenantNotification.Id
                   where userNotification.UserId == user.UserId && (state == null || userNotification.State == state) &&
                         (startDate == null || tenantNotification.CreationTime >= startDate) && (endDate == null || tenantNotification.CreationTime <= endDate)
                   select new UserAndTenantNotification { UserNotification = userNotification, TenantNotification = tenantNotification };
        }

        private async Task<T> InTenantAsync<T>(int? tenantId, Func<Task<T>> action)
        {
            // ABP's store calls SaveChangesAsync on the current unit of work before leaving this
            // tenant scope; nothing is saved explicitly here, so writes are left to the
            // surrounding unit of work.
            using (_unitOfWorkManager.Current.SetTenantId(tenantId))
            {
                return await action();
            }
        }

        private async Task InTenantAsync(int? tenantId, Func<Task> action)
        {
            using (_unitOfWorkManager.Current.SetTenantId(tenantId))
            {
                await action();
            }
        }

        private class UserAndTenantNotification
        {
            public UserNotificationInfo UserNotification { get; set; }

            public TenantNotificationInfo TenantNotification { get; set; }
        }
    }
}
