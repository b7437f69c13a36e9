/*
 * Wires the application layer into the ABP module system once it runs after the shared and core
 * modules. PreInitialize hooks in the agent job interceptor, and Initialize then registers this
 * assembly's services by convention, a transient recaptcha validator, and AutoMapper maps. Each
 * DataServices subclass gets a second registration under its full name plus "#DataServices", which
 * keeps it from clashing with the convention registration of the same class. The resolvers below
 * feed mapping configuration by picking one element from a collection or building a display name.
 */
using System.Linq;
using Abp.AutoMapper;
using Abp.Dependency;
using Abp.Modules;
using Abp.Reflection.Extensions;
using AutoMapper;
using Castle.MicroKernel.Registration;
using Peltafen.Compliance.Authorization.Roles;
using Peltafen.Compliance.Authorization.Users;
using Peltafen.Compliance.Authorization.Users.Dto;
using Peltafen.Compliance.Data.Capture;
using Peltafen.Compliance.Editions;
using Peltafen.Compliance.Security.Recaptcha;
using Peltafen.Compliance.Sessions.Dto;

namespace Peltafen.Compliance
{
    /// <summary>
    /// ABP initializes these dependencies before this module.
    /// </summary>
    [DependsOn(typeof(ComplianceApplicationSharedModule), typeof(ComplianceCoreModule))]
    public class ComplianceApplicationModule : AbpModule
    {
        public override void PreInitialize()
        {
            // ABP runs every module's PreInitialize before any Initialize, so the interceptor is
            // in place before the components below are registered.
            Agent.AgentJobInterceptor.Register(IocManager);
        }

        public override void Initialize()
        {
            var thisAssembly = typeof(ComplianceApplicationModule).GetAssembly();

            IocManager.RegisterAssemblyByConvention(thisAssembly);
            IocManager.Register<IRecaptchaValidator, NullRecaptchaValidator>(DependencyLifeStyle.Transient);
            // Every data services class also serves as DataServices, the base that SegmentService resolves.
            IocManager.IocContainer.Register(Classes.FromAssembly(thisAssembly).BasedOn<Data.DataServices>().WithServiceBase()
                .Configure(c => c.Named(c.Implementation.FullName + "#DataServices")).LifestyleTransient());

            // AddMaps scans this assembly for AutoMapper profiles, which is where resolvers such
            // as the ones below are used.
            Configuration.Modules.AbpAutoMapper().Configurators.Add(
                // Scan the assembly for classes which want to make custom AutoMapper configuration
                configuration => configuration.AddMaps(thisAssembly)
            );
        }

        public override void PostInitialize()
        {
        }
    }

    /// <summary>
    /// A null source maps to null, as does an empty collection. A first element that is not a
    /// PlainTextImportConfiguration makes the cast throw.
    /// </summary>
    internal class ImportConfigurationImportConfigurationValueResolver : IValueResolver<ImportConfiguration, PlainTextImportConfigurationEditInput, PlainTextImportConfiguration>
    {
        public PlainTextImportConfiguration Resolve(ImportConfiguration source, PlainTextImportConfigurationEditInput destination, PlainTextImportConfiguration destMember,
            ResolutionContext context)
        {
            return (PlainTextImportConfiguration)source?.ImportConfigurations.FirstOrDefault();
        }
    }

    /// <summary>
    /// Same rule as above, applied to the first schedule.
    /// </summary>
    internal class ImportConfigurationScheduleValueResolver : IValueResolver<ImportConfiguration, PlainTextImportConfigurationEditInput, Agent.ScheduleBase>
    {
        public Agent.ScheduleBase Resolve(ImportConfiguration source, PlainTextImportConfigurationEditInput destination, Agent.ScheduleBase destMember, ResolutionContext context)
        {
            return (Agent.ScheduleBase)source?.Schedules.FirstOrDefault();
        }
    }

    internal class UserNameDtoValueResolver : IValueResolver<User, UserNameDto, string>
    {
        public string Resolve(User source, UserNameDto destination, string destMember, ResolutionContext context)
        {
            // Here + binds tighter than ??, so the fallback is the whole concatenation. For
            // example, Name null with FirstName "Ada" and LastName null gives "Ada ", and a null
            // source gives " ".
            return source?.Name ??
                   source?.FirstName + " " + source?.LastName;
        }
    }
}
