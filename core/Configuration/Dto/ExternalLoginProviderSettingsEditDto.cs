/*
 * Groups the editable settings of six external login providers into one object, with one nested
 * DTO per provider. Each nested DTO's property names match the keys under
 * AppSettings.ExternalLoginProvider for the same provider. IsEnabled is a bool here, although the
 * stored default is the text "false". The OpenIdConnect property holds the generic OpenID Connect
 * type. No property is initialised, so any provider object may be null when it arrives.
 */
namespace Peltafen.Compliance.Configuration.Dto
{
    public class ExternalLoginProviderSettingsEditDto
    {
        public FacebookExternalLoginProviderSettingsEditDto Facebook { get; set; }

        public GoogleExternalLoginProviderSettingsEditDto Google { get; set; }

        public MicrosoftExternalLoginProviderSettingsEditDto Microsoft { get; set; }

        public TwitterExternalLoginProviderSettingsEditDto Twitter { get; set; }

        public GenericOpenIdConnectExternalLoginProviderSettingsEditDto OpenIdConnect { get; set; }

        public WsFederationExternalLoginProviderSettingsEditDto WsFederation { get; set; }
    }

    /// <summary>
    /// Credential names differ by provider: Facebook uses AppId and AppSecret, Microsoft uses
    /// ApplicationId and ApplicationSecret, Twitter uses ConsumerKey and ConsumerSecret, and the
    /// others use ClientId and ClientSecret. Code that handles several providers therefore has to
    /// map each one separately.
    /// </summary>
    public class FacebookExternalLoginProviderSettingsEditDto
    {
        public bool IsEnabled { get; set; }

        public string AppId { get; set; }

        public string AppSecret { get; set; }
    }

    public class GoogleExternalLoginProviderSettingsEditDto
    {
        public bool IsEnabled { get; set; }

        public string ClientId { get; set; }

        public string ClientSecret { get; set; }

        public string UserInfoEndpoint { get; set; }
    }

    public class MicrosoftExternalLoginProviderSettingsEditDto
    {
        public bool IsEnabled { get; set; }

        public string ApplicationId { get; set; }

        public string ApplicationSecret { get; set; }

        public string Tenant { get; set; }
    }

    public class TwitterExternalLoginProviderSettingsEditDto
    {
        public bool IsEnabled { get; set; }

        public string ConsumerKey { get; set; }

        public string ConsumerSecret { get; set; }
    }

    public class GenericOpenIdConnectExternalLoginProviderSettingsEditDto
    {
        public bool IsEnabled { get; set; }

        public string ClientId { get; set; }

        public string ClientSecret { get; set; }

        public string Authority { get; set; }

        public string LoginUrl { get; set; }

        public string LogoutUrl { get; set; }

        public string LogoutRedirectUrl { get; set; }
    }

    public class WsFederationExternalLoginProviderSettingsEditDto
    {
        public bool IsEnabled { get; set; }

        public string ClientId { get; set; }

        public string ClientSecret { get; set; }

        public string Authority { get; set; }

        public string MetaDataAddress { get; set; }

        public string Wtrealm { get; set; }
    }
}
