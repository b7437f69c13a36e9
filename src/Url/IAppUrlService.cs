/*
 * Builds email activation and password reset URL format strings, keyed by an optional tenant id or
 * by a tenancy name.
 */
namespace Peltafen.Compliance.Url
{
    public interface IAppUrlService
    {
        string CreateEmailActivationUrlFormat(int? tenantId);

        string CreatePasswordResetUrlFormat(int? tenantId);

        string CreateEmailActivationUrlFormat(string tenancyName);

        string CreatePasswordResetUrlFormat(string tenancyName);
    }
}
