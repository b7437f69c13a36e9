using System;
using Abp.AutoMapper;
using Abp.EntityFrameworkCore;
using Abp.Modules;
using Abp.Reflection.Extensions;
using Abp.Zero;
using Castle.MicroKernel.Registration;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Peltafen.Compliance.Authorization;
using Peltafen.Compliance.Authorization.Roles;
using Peltafen.Compliance.Authorization.Users;
using Peltafen.Compliance.Configuration;
using Peltafen.Compliance.EntityFrameworkCore;
using Peltafen.Compliance.Features;
using Peltafen.Compliance.Localization;

namespace Peltafen.Compliance
{
    [DependsOn(typeof(AbpZeroCoreModule), typeof(AbpEntityFrameworkCoreModule), typeof(AbpAutoMapperModule))]
    public class ComplianceCoreModule : AbpModule
    {
        public override void PreInitialize()
        {
            // The code works with local DateTimes, which Npgsql only writes to timestamp columns in legacy mode.
            AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);

            Configuration.MultiTenancy.IsEnabled = true;
            ComplianceLocalizationConfigurer.Configure(Configuration.Localization);
            Configuration.Authorization.Providers.Add<AppAuthorizationProvider>();
            Configuration.Settings.Providers.Add<AppSettingProvider>();
            Configuration.Settings.Providers.Add<TenancySettingProvider>();
            Configuration.Features.Providers.Add<AppFeatureProvider>();

            Configuration.Modules.AbpEfCore().AddDbContext<ComplianceDbContext>(options =>
            {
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
            IocManager.RegisterAssemblyByConvention(typeof(ComplianceCoreModule).GetAssembly());
            IocManager.IocContainer.Register(
                Component.For<IUserStore<User>>().ImplementedBy<UserStore>().Named("IdentityUserStore").LifestyleTransient(),
                Component.For<IRoleStore<Role>>().ImplementedBy<RoleStore>().Named("IdentityRoleStore").LifestyleTransient());
        }
    }
}
