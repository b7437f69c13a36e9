using System;
using System.IO;
using Abp.Configuration;
using Abp.Dependency;
using iText.IO.Image;
using Peltafen.Compliance.Configuration;

namespace Peltafen.Compliance.Pdf
{
    public static class TenantSettingsHelper
    {
        /// <summary>
        /// The tenant's logo (its setting, an image in base64); without one, a blank image.
        /// </summary>
        public static ImageData GetLogo(int tenantId)
        {
            var logo = GetLogoSetting(tenantId);
            return string.IsNullOrWhiteSpace(logo)
                ? ImageDataFactory.Create(1, 1, 3, 8, new byte[] { 255, 255, 255 }, null)
                : ImageDataFactory.Create(Convert.FromBase64String(logo));
        }

        /// <summary>
        /// The tenant's logo written to a new temporary file, for builders that take a path; without one, a blank PNG.
        /// </summary>
        public static string GetLogoPath(int tenantId)
        {
            var logo = GetLogoSetting(tenantId);
            var path = Path.GetTempFileName();
            File.WriteAllBytes(path, Convert.FromBase64String(string.IsNullOrWhiteSpace(logo) ? "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4//8/AAX+Av4N70a4AAAAAElFTkSuQmCC" : logo));
            return path;
        }

        private static string GetLogoSetting(int tenantId)
        {
            return IocManager.Instance.Resolve<ISettingManager>().GetSettingValueForTenant(AppSettings.UiManagement.Logo, tenantId);
        }
    }
}
