/*
 * Implements IAppUrlService with four URL-format builders, taking either a tenant id or a tenancy
 * name, that all return null, so callers get no activation or reset link format.
 */
namespace Peltafen.Compliance.Url
{
    public class NullAppUrlService : IAppUrlService
    {
        /// <summary>
        /// Each read creates a new instance.
        /// </summary>
        public static IAppUrlService Instance
        {
            get
            {
                return new NullAppUrlService();
            }
        }

        public string CreateEmailActivationUrlFormat(int? tenantId)
        {
            return null;
        }

        public string CreatePasswordResetUrlFormat(int? tenantId)
        {
            return null;
        }

        public string CreateEmailActivationUrlFormat(string tenancyName)
        {
            return null;
        }

        public string CreatePasswordResetUrlFormat(string tenancyName)
        {
            return null;
        }
    }
}
