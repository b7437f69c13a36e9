/*
 * Configures the core ABP module: multi-tenancy, localization, the authorization, setting,
 * feature, notification and dynamic-property providers, entity history selection, and the
 * DbContext on PostgreSQL. PreInitialize only records configuration and providers, before any
 * service is resolved. Initialize then registers this assembly by convention and adds explicit
 * registrations for the Identity stores, the chat client manager and the context options. The
 * modules named in DependsOn are set up before this one.
 */
using System;
using Abp;
using Abp.Application.Services;
using Abp.AutoMapper;
using Abp.EntityFrameworkCore;
using Abp.Modules;
using Abp.RealTime;
using Abp.Reflection.Extensions;
using Abp.Zero;
using Castle.MicroKernel.Registration;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Peltafen.Compliance.Authorization;
using Peltafen.Compliance.Authorization.Roles;
using Peltafen.Compliance.Authorization.Users;
using Peltafen.Compliance.Chat;
using Peltafen.Compliance.Configuration;
using Peltafen.Compliance.DynamicEntityProperties;
using Peltafen.Compliance.EntityFrameworkCore;
using Peltafen.Compliance.Features;
using Peltafen.Compliance.Localization;
using Peltafen.Compliance.MultiTenancy;
using Peltafen.Compliance.MultiTenancy.Payments;
using Peltafen.Compliance.Notifications;

namespace Peltafen.Compliance
{
    [DependsOn(typeof(AbpZeroCoreModule), typeof(AbpEntityFrameworkCoreModule), typeof(AbpAutoMapperModule))]
    public class ComplianceCoreModule : AbpModule
    {
        public override void PreInitialize()
        {
            // The code works with local DateTimes, which Npgsql only writes to timestamp columns in legacy mode.
            AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);

            // With multi-tenancy on, ABP filters tenant-scoped entities by the current tenant in
            // queries.
            Configuration.MultiTenancy.IsEnabled = true;
            ComplianceLocalizationConfigurer.Configure(Configuration.Localization);
            Configuration.Authorization.Providers.Add<AppAuthorizationProvider>();
            Configuration.Settings.Providers.Add<AppSettingProvider>();
            // Entity history is kept for the types that the audit log browser lists as history types.
            Configuration.EntityHistory.Selectors.Add(new NamedTypeSelector("Compliance.EntityHistoryTypes", type => type.IsDefined(typeof(RemoteServiceAttribute), true)));
            Configuration.DynamicEntityProperties.Providers.Add<AppDynamicEntityPropertyDefinitionProvider>();
            Configuration.Notifications.Providers.Add<AppNotificationProvider>();
            Configuration.Features.Providers.Add<ChatFeatureProvider>();
            Configuration.Settings.Providers.Add<TenancySettingProvider>();
            Configuration.Features.Providers.Add<AppFeatureProvider>();
            Configuration.Settings.Providers.Add<PaymentSettingProvider>();
            Configuration.Settings.Providers.Add<People.Settings.PeopleSettingProvider>();
            // Added in PreInitialize so the registrar already applies when Initialize registers
            // the assembly by convention.
            IocManager.AddConventionalRegistrar(new HostDataSyncronizationRegistrar());

            Configuration.Modules.AbpEfCore().AddDbContext<ComplianceDbContext>(options =>
            {
                // A unit of work that already holds an open connection passes it in, so this
                // context shares that connection and its transaction. Otherwise a new connection
                // is opened from the connection string.
                if (options.ExistingConnection != null)
                {
                    options.DbContextOptions.UseNpgsql(options.ExistingConnection);
                }
                else
                {
                    options.DbContextOptions.UseNpgsql(options.ConnectionString);
                }
            });
        }

        public override void Initialize()
        {
            // Registers every conventional type of this assembly; the explicit registrations below
            // then add to that set.
            IocManager.RegisterAssemblyByConvention(typeof(ComplianceCoreModule).GetAssembly());
            // Binds the Identity store interfaces to this module's stores, transient so each
            // resolve gets a fresh store.
            IocManager.IocContainer.Register(
                Component.For<IUserStore<User>>().ImplementedBy<UserStore>().Named("IdentityUserStore").LifestyleTransient(),
                Component.For<IRoleStore<Role>>().ImplementedBy<RoleStore>().Named("IdentityRoleStore").LifestyleTransient());
            // Convention registers the chat client manager as its base class is, but not for the generic interface.
            IocManager.IocContainer.Register(
                Component.For<IOnlineClientManager<ChatChannel>>().ImplementedBy<ChatOnlineClientManager>().Named("ChatOnlineClientManager").LifestyleSingleton());
            // A context resolved directly (not through a unit of work) works on the default database.
            IocManager.IocContainer.Register(
                Component.For<DbContextOptions<ComplianceDbContext>>().UsingFactoryMethod(kernel => (DbContextOptions<ComplianceDbContext>)kernel.Resolve<AbpEfCoreConfiguration>()
                    .BuildOptions(typeof(ComplianceDbContext), Configuration.DefaultNameOrConnectionString, null)).LifestyleTransient());
        }
    }
}
