// Registers the stand-ins for the servers these machines lack, in place of the real senders.
using Abp.Configuration;
using Abp.Configuration.Startup;
using Abp.Dependency;
using Abp.Modules;
using Abp.Net.Mail;
using Abp.Reflection.Extensions;
using Castle.MicroKernel.Registration;
using Peltafen.Compliance.MultiTenancy.Payments;
using Peltafen.Compliance.MultiTenancy.Payments.PayPal;
using Peltafen.Compliance.MultiTenancy.Payments.Stripe;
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
            IocManager.IocContainer.Register(
                Component.For<Stripe.IHttpClient, StripeServerStandIn>().ImplementedBy<StripeServerStandIn>().LifestyleSingleton(),
                Component.For<PayPalServerStandIn>().LifestyleSingleton());
        }

        public override void PostInitialize()
        {
            PayPalClient.HttpHandler = IocManager.Resolve<PayPalServerStandIn>();
            // Stripe.net wants a secret key, which the Stripe stand-in does not check: a test key is the default here.
            IocManager.Resolve<ISettingDefinitionManager>().GetSettingDefinition(StripePaymentGatewayConfiguration.SecretKeySetting).DefaultValue = "sk_test_stand_in";
        }
    }
}
