// Stand-in for Abp.EntityFrameworkCore's entity history helper: on save, the added, changed and
// deleted entities of the types that ABP's entity-history configuration tracks become one change set
// with their property changes, handed to the entity history store once the keys are known.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Auditing;
using Abp.Configuration.Startup;
using Abp.Domain.Entities;
using Abp.Events.Bus.Entities;
using Abp.Json;
using Abp.Runtime.Session;
using Abp.Timing;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Abp.EntityHistory
{
    public class EntityHistoryHelper
    {
        private readonly IEntityHistoryConfiguration _configuration;

        public EntityHistoryHelper(IAbpStartupConfiguration startupConfiguration)
        {
            _configuration = startupConfiguration.EntityHistory;
        }

        public IAbpSession AbpSession { get; set; } = NullAbpSession.Instance;

        public IClientInfoProvider ClientInfoProvider { get; set; } = NullClientInfoProvider.Instance;

        public IEntityHistoryStore EntityHistoryStore { get; set; } = NullEntityHistoryStore.Instance;

        public EntityChangeSet CreateEntityChangeSet(IEnumerable<EntityEntry> entries, int? tenantId)
        {
            if (!_configuration.IsEnabled || (AbpSession.UserId == null && !_configuration.IsEnabledForAnonymousUsers))
            {
                return null;
            }

            var now = Clock.Now;
            var changes = entries
                .Where(e => IsTracked(e.Metadata.ClrType))
                .Select(e => CreateEntityChange(e, tenantId, now))
                .Where(c => c != null)
                .ToList();
            if (changes.Count == 0)
            {
                return null;
            }

            // ABP's helper also fills the set's Reason from its entity change set reason provider;
            // this stub leaves Reason unset.
            return new EntityChangeSet
            {
                TenantId = tenantId,
                UserId = AbpSession.UserId,
                ImpersonatorUserId = AbpSession.ImpersonatorUserId,
                ImpersonatorTenantId = AbpSession.ImpersonatorTenantId,
                ClientIpAddress = ClientInfoProvider.ClientIpAddress,
                ClientName = ClientInfoProvider.ComputerName,
                BrowserInfo = ClientInfoProvider.BrowserInfo,
                CreationTime = now,
                EntityChanges = changes
            };
        }

        public Task SaveAsync(EntityChangeSet changeSet)
        {
            SetEntityIds(changeSet);
            return EntityHistoryStore.SaveAsync(changeSet);
        }

        public void Save(EntityChangeSet changeSet)
        {
            SetEntityIds(changeSet);
            EntityHistoryStore.Save(changeSet);
        }

        private bool IsTracked(System.Type entityType)
        {
            // Here only ignored types and selectors decide. ABP's helper also honors
            // DisableAuditing and Audited attributes on the entity class, so an attributed class
            // can be tracked or skipped differently there.
            return !_configuration.IgnoredTypes.Any(t => t.IsAssignableFrom(entityType)) &&
                   _configuration.Selectors.Any(s => s.Predicate(entityType));
        }

        private static EntityChange CreateEntityChange(EntityEntry entry, int? tenantId, System.DateTime changeTime)
        {
            EntityChangeType changeType;
            switch (entry.State)
            {
                case EntityState.Added:
                    changeType = EntityChangeType.Created;
                    break;
                case EntityState.Deleted:
                    changeType = EntityChangeType.Deleted;
                    break;
                case EntityState.Modified:
                    changeType = entry.Entity is ISoftDelete { IsDeleted: true } && entry.Property(nameof(ISoftDelete.IsDeleted)).IsModified
                        ? EntityChangeType.Deleted
                        : EntityChangeType.Updated;
                    break;
                default:
                    return null;
            }

            var propertyChanges = new List<EntityPropertyChange>();
            // Every mapped non-key property is compared here; ABP's helper also leaves out
            // properties marked with DisableAuditing.
            foreach (var property in entry.Properties.Where(p => p.Metadata.PropertyInfo != null && !p.Metadata.IsPrimaryKey()))
            {
                var originalValue = entry.State == EntityState.Added ? null : property.OriginalValue;
                var newValue = entry.State == EntityState.Deleted ? null : property.CurrentValue;
                if (Equals(originalValue, newValue) || (entry.State == EntityState.Modified && !property.IsModified))
                {
                    continue;
                }

                var propertyChange = new EntityPropertyChange
                {
                    TenantId = tenantId,
                    PropertyName = property.Metadata.Name,
                    PropertyTypeFullName = property.Metadata.ClrType.FullName
                };
                propertyChange.SetOriginalValue(originalValue?.ToJsonString());
                propertyChange.SetNewValue(newValue?.ToJsonString());
                propertyChanges.Add(propertyChange);
            }

            return new EntityChange
            {
                TenantId = tenantId,
                ChangeType = changeType,
                ChangeTime = changeTime,
                EntityTypeFullName = entry.Metadata.ClrType.FullName,
                EntityEntry = entry,
                PropertyChanges = propertyChanges
            };
        }

        private static void SetEntityIds(EntityChangeSet changeSet)
        {
            foreach (var change in changeSet.EntityChanges)
            {
                var entry = (EntityEntry)change.EntityEntry;
                change.EntityId = string.Join(",", entry.Metadata.FindPrimaryKey().Properties.Select(p => entry.Property(p.Name).CurrentValue));
            }
        }
    }
}
