// Registers the stand-ins for the servers these machines lack, in place of the real senders.
using Abp.Configuration.Startup;
using Abp.Dependency;
using Abp.Modules;
using Abp.Net.Mail;
using Abp.Reflection.Extensions;
using Peltafen.Compliance.Net;

namespace Peltafen.Compliance
{
    [DependsOn(typeof(ComplianceCoreModule))]
    public class ComplianceStandInsModule : AbpModule
    {
        public override void PreInitialize()
        {
            Configuration.Settings.Providers.Add<StandInSettingProvider>();
            Configuration.ReplaceService<IEmailSender, PickupFolderEmailSender>(DependencyLifeStyle.Transient);
        }

        public override void Initialize()
        {
            IocManager.RegisterAssemblyByConvention(typeof(ComplianceStandInsModule).GetAssembly());
        }
    }
}
