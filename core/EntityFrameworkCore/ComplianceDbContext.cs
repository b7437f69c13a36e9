/*
 * Maps the compliance application's entities onto the database with Entity Framework Core, on top
 * of ABP's AbpDbContext. Each DbSet exposes one table for queries and inserts. OnModelCreating
 * pins ABP's framework entities to Abp-prefixed tables and the application's own entities to
 * App-prefixed ones. It also sets the keys, foreign keys and delete rules that conventions would
 * not choose, then lets the form, workflow and alert configuration and finally the ABP base add
 * their parts. The constructor hooks the change tracker, so every entity that is about to be
 * tracked passes through SetTenantOfAddedRow.
 */
using Abp.Application.Editions;
using Abp.Auditing;
using Abp.Application.Features;
using Abp.Authorization;
using Abp.Authorization.Users;
using Abp.Configuration;
using Abp.Organizations;
using Abp.EntityFrameworkCore;
using Abp.EntityHistory;
using Abp.Notifications;
using Abp.DynamicEntityProperties;
using Abp.Webhooks;
using Microsoft.EntityFrameworkCore;
using Peltafen.Compliance.Authorization.Delegation;
using Peltafen.Compliance.Authorization.Roles;
using Peltafen.Compliance.Authorization.Users;
using Peltafen.Compliance.Chat;
using Peltafen.Compliance.Friendships;
using Peltafen.Compliance.Grids;
using Peltafen.Compliance.MultiTenancy;
using Peltafen.Compliance.MultiTenancy.Payments;
using Peltafen.Compliance.Storage;
using Peltafen.Compliance.Commons;
using Peltafen.Compliance.MultiTenancy;
using Peltafen.Compliance.MultiTenancy.Payments;
using Peltafen.Compliance.OrganizationUnitEx;
using Peltafen.Compliance.Documents;
using Peltafen.Compliance.Editions;
using Peltafen.Compliance.MultiTenancy.Accounting;
using Peltafen.Compliance.Pyc.Core;
using Peltafen.Compliance.Data.Query;
using Peltafen.Compliance.Parameterization;
using Peltafen.Compliance.Parameterization.Geo;

namespace Peltafen.Compliance.EntityFrameworkCore
{
    public partial class ComplianceDbContext : AbpDbContext
    {
        /// <summary>
        /// Options come from the container or from the context resolver. The constructor only adds
        /// the tracking hook on top of the base setup.
        /// </summary>
        public ComplianceDbContext(DbContextOptions<ComplianceDbContext> options) : base(options)
        {
            // The handler is subscribed once per context instance. The Tracking event fires for
            // each entity about to be tracked, whether it came from a tracking query or from Add
            // or Attach, so the handler runs for loaded rows as well as new ones.
            ChangeTracker.Tracking += SetTenantOfAddedRow;
        }

        /// <summary>
        /// Users, Roles and the permission sets below are ABP identity entities. Their table names
        /// are set in OnModelCreating, where Users is given a plain name without the Abp prefix.
        /// </summary>
        public virtual DbSet<User> Users { get; set; }

        public virtual DbSet<Role> Roles { get; set; }

        public virtual DbSet<UserRole> UserRoles { get; set; }

        /// <summary>
        /// RolePermissionSetting and UserPermissionSetting are both PermissionSetting subclasses,
        /// so this set and UserPermissions share the AbpPermissions table mapped in
        /// OnModelCreating.
        /// </summary>
        public virtual DbSet<RolePermissionSetting> RolePermissions { get; set; }

        public virtual DbSet<UserPermissionSetting> UserPermissions { get; set; }

        public virtual DbSet<Tenant> Tenants { get; set; }

        public virtual DbSet<Edition> Editions { get; set; }

        public virtual DbSet<Setting> Settings { get; set; }

        public virtual DbSet<SubscriptionPayment> SubscriptionPayments { get; set; }

        public virtual DbSet<SubscriptionPaymentExtensionData> SubscriptionPaymentExtensionDatas { get; set; }

        public virtual DbSet<BinaryObject> BinaryObjects { get; set; }

        public virtual DbSet<UserDelegation> UserDelegations { get; set; }

        public virtual DbSet<Friendship> Friendships { get; set; }

        public virtual DbSet<ChatMessage> ChatMessages { get; set; }

        public virtual DbSet<NotificationInfo> Notifications { get; set; }

        public virtual DbSet<TenantNotificationInfo> TenantNotifications { get; set; }

        public virtual DbSet<UserNotificationInfo> UserNotifications { get; set; }

        public virtual DbSet<NotificationSubscriptionInfo> NotificationSubscriptions { get; set; }

        public virtual DbSet<WebhookEvent> WebhookEvents { get; set; }

        public virtual DbSet<WebhookSendAttempt> WebhookSendAttempts { get; set; }

        public virtual DbSet<WebhookSubscriptionInfo> WebhookSubscriptions { get; set; }

        public virtual DbSet<OrganizationUnit> OrganizationUnits { get; set; }

        public virtual DbSet<UserOrganizationUnit> UserOrganizationUnits { get; set; }

        public virtual DbSet<OrganizationUnitRole> OrganizationUnitRoles { get; set; }

        public virtual DbSet<OrganizationUnitDetails> OrganizationUnitDetails { get; set; }

        public virtual DbSet<OrganizationUnitUserPosition> OrganizationUnitUserPositions { get; set; }

        public virtual DbSet<UserPosition> UserPositions { get; set; }

        public virtual DbSet<Level> Levels { get; set; }

        public virtual DbSet<Empresa> Empresas { get; set; }

        public virtual DbSet<Sucursal> Sucursales { get; set; }

        /// <summary>
        /// The audit log and the three entity-history sets hold recorded requests and entity
        /// changes. EntityChange's EntityEntry is left out of the model, so only its plain fields
        /// reach the table.
        /// </summary>
        public virtual DbSet<AuditLog> AuditLogs { get; set; }

        public virtual DbSet<EntityChangeSet> EntityChangeSets { get; set; }

        public virtual DbSet<EntityChange> EntityChanges { get; set; }

        public virtual DbSet<EntityPropertyChange> EntityPropertyChanges { get; set; }
        public virtual DbSet<DynamicProperty> DynamicProperties { get; set; }

        public virtual DbSet<DynamicPropertyValue> DynamicPropertyValues { get; set; }

        public virtual DbSet<DynamicEntityProperty> DynamicEntityProperties { get; set; }

        public virtual DbSet<DynamicEntityPropertyValue> DynamicEntityPropertyValues { get; set; }

        public virtual DbSet<GridConfig> GridConfigs { get; set; }
        /// <summary>
        /// SeedHelper adds a SubscribableEdition through Editions, so it is an Edition subtype.
        /// Both sets therefore read rows mapped under AbpEditions.
        /// </summary>
        public virtual DbSet<SubscribableEdition> SubscribableEditions { get; set; }

        public virtual DbSet<TenantFeatureSetting> TenantFeatureSettings { get; set; }

        public virtual DbSet<EditionFeatureSetting> EditionFeatureSettings { get; set; }

        public virtual DbSet<Invoice> Invoices { get; set; }

        /// <summary>
        /// This set is named in the singular, unlike the others, so queries go through
        /// context.IdentificationType.
        /// </summary>
        public virtual DbSet<IdentificationType> IdentificationType { get; set; }

        public virtual DbSet<PycGroup> PycGroups { get; set; }

        public virtual DbSet<PycChapter> PycChapters { get; set; }

        public virtual DbSet<DocumentType> DocumentTypes { get; set; }

        public virtual DbSet<DocumentDefinition> DocumentDefinitions { get; set; }

        public virtual DbSet<DocumentTestQuestionDefinition> DocumentTestQuestionDefinitions { get; set; }

        public virtual DbSet<DocumentDistributionLevel> DocumentDistributionLevels { get; set; }

        public virtual DbSet<DocumentDistributionOu> DocumentDistributionOus { get; set; }

        public virtual DbSet<UserDocumentType> UserDocumentTypes { get; set; }

        public virtual DbSet<Descriptive> Descriptives { get; set; }

        public virtual DbSet<Pais> Paises { get; set; }

        public virtual DbSet<Provincia> Provincias { get; set; }

        public virtual DbSet<Country> Countries { get; set; }

        public virtual DbSet<State> States { get; set; }

        public virtual DbSet<City> Cities { get; set; }

        public virtual DbSet<Currency> Currencies { get; set; }

        public virtual DbSet<IvaCondition> IvaConditions { get; set; }

        public virtual DbSet<RegulationParameter> RegulationParameters { get; set; }

        public virtual DbSet<RegulationType> RegulationTypes { get; set; }
        public virtual DbSet<Document> Documents { get; set; }

        public virtual DbSet<DocumentTestAnswerDefinition> DocumentTestAnswerDefinitions { get; set; }

        public virtual DbSet<UserTest> UserTests { get; set; }

        public virtual DbSet<UserTestAnswerSelected> UserTestAnswersSelected { get; set; }

        /// <summary>
        /// Every mapping here overrides an EF convention. The order only matters at the end, where
        /// the three Configure calls and then the base run after the explicit mappings.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<User>().ToTable("Users");
            // Declares User.Roles as one-to-many to UserRole rows through UserRole.UserId, with no
            // navigation back from UserRole. Loading a user's roles therefore reads AbpUserRoles
            // by that column.
            modelBuilder.Entity<User>().HasMany(u => u.Roles).WithOne().HasForeignKey(ur => ur.UserId);
            modelBuilder.Entity<Role>().ToTable("AbpRoles");
            modelBuilder.Entity<UserRole>().ToTable("AbpUserRoles");
            // Mapping the base PermissionSetting type puts both permission subclasses in one
            // table.
            modelBuilder.Entity<PermissionSetting>().ToTable("AbpPermissions");
            modelBuilder.Entity<Tenant>().ToTable("AbpTenants");
            modelBuilder.Entity<Edition>().ToTable("AbpEditions");
            modelBuilder.Entity<Setting>().ToTable("AbpSettings");
            modelBuilder.Entity<SubscriptionPayment>().ToTable("AbpSubscriptionPayments");
            modelBuilder.Entity<SubscriptionPaymentExtensionData>().ToTable("AppSubscriptionPaymentExtensionDatas");
            modelBuilder.Entity<BinaryObject>().ToTable("AppBinaryObjects");
            modelBuilder.Entity<UserDelegation>().ToTable("AppUserDelegations");
            modelBuilder.Entity<Friendship>().ToTable("AppFriendships");
            modelBuilder.Entity<ChatMessage>().ToTable("AppChatMessages");
            // TargetNotifiersList is ignored here and on UserNotificationInfo, so neither table
            // gets a column for it.
            modelBuilder.Entity<NotificationInfo>().ToTable("AbpNotifications").Ignore(n => n.TargetNotifiersList);
            modelBuilder.Entity<TenantNotificationInfo>().ToTable("AbpTenantNotifications");
            modelBuilder.Entity<UserNotificationInfo>().ToTable("AbpUserNotifications").Ignore(n => n.TargetNotifiersList);
            modelBuilder.Entity<NotificationSubscriptionInfo>().ToTable("AbpNotificationSubscriptions");
            // Stored computed column: the database writes Name, a space and Surname on insert and
            // update, so Name Ana and Surname Ruiz give FullName "Ana Ruiz". With PostgreSQL-style
            // ||, a null Name or Surname makes FullName null. Values set from code are not sent
            // for this column.
            modelBuilder.Entity<User>().Property(u => u.FullName).HasComputedColumnSql("\"Name\" || ' ' || \"Surname\"", stored: true);
            modelBuilder.Entity<OrganizationUnit>().ToTable("AbpOrganizationUnits");
            modelBuilder.Entity<UserOrganizationUnit>().ToTable("AbpUserOrganizationUnits");
            modelBuilder.Entity<OrganizationUnitRole>().ToTable("AbpOrganizationUnitRoles");
            modelBuilder.Entity<AuditLog>().ToTable("AbpAuditLogs");
            modelBuilder.Entity<EntityChangeSet>().ToTable("AbpEntityChangeSets");
            // EntityEntry is EF's live tracking entry of the changed entity and has no column.
            modelBuilder.Entity<EntityChange>().ToTable("AbpEntityChanges").Ignore(c => c.EntityEntry);
            modelBuilder.Entity<EntityPropertyChange>().ToTable("AbpEntityPropertyChanges");
            modelBuilder.Entity<DynamicProperty>().ToTable("AbpDynamicProperties");
            modelBuilder.Entity<DynamicPropertyValue>().ToTable("AbpDynamicPropertyValues");
            modelBuilder.Entity<DynamicEntityProperty>().ToTable("AbpDynamicEntityProperties");
            modelBuilder.Entity<DynamicEntityPropertyValue>().ToTable("AbpDynamicEntityPropertyValues");
            modelBuilder.Entity<GridConfig>().ToTable("AppGridConfigs");
            modelBuilder.Entity<WebhookEvent>().ToTable("AbpWebhookEvents");
            modelBuilder.Entity<WebhookSendAttempt>().ToTable("AbpWebhookSendAttempts");
            modelBuilder.Entity<WebhookSubscriptionInfo>().ToTable("AbpWebhookSubscriptions");
            modelBuilder.Entity<OrganizationUnitDetails>().HasKey(d => d.Id);
            // Children are linked through ParentId. With ClientNoAction, EF neither cascades nor
            // nulls ParentId on tracked children when a parent is deleted, and the database
            // constraint takes no action either. Deleting a unit that still has children therefore
            // fails at the database.
            modelBuilder.Entity<OrganizationUnit>().HasMany(o => o.Children).WithOne().HasForeignKey(o => o.ParentId).OnDelete(DeleteBehavior.ClientNoAction);
            modelBuilder.Entity<TenantFeatureSetting>().ToTable("AbpTenantFeatures");
            modelBuilder.Entity<EditionFeatureSetting>().ToTable("AbpEditionFeatures");
            modelBuilder.Entity<Invoice>().ToTable("AppInvoices");
            // Restrict keeps a RegulationType from being deleted while any RegulationParameter
            // still points at it.
            modelBuilder.Entity<RegulationParameter>().HasOne(p => p.RegulationType).WithMany().HasForeignKey(p => p.RegulationTypeId).OnDelete(DeleteBehavior.Restrict);
            // The composite key allows one row per NumeratorId within each tenant. The same
            // NumeratorId may repeat across tenants.
            modelBuilder.Entity<Numerator>().ToTable("Numerators").HasKey(n => new { n.TenantId, n.NumeratorId });
            // These add the mappings of the form, workflow and alert entities. They must run
            // before the base call so their entities are in the model when it runs.
            ConfigureDynamicForms(modelBuilder);
            ConfigureWorkflows(modelBuilder);
            ConfigureAlerts(modelBuilder);

            // Runs last, so the entity types and mappings set above are already in the model when
            // ABP's base configuration runs.
            base.OnModelCreating(modelBuilder);
        }
    }
}
