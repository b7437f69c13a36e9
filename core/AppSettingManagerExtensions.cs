using System;
using System.Globalization;
using System.Threading.Tasks;
using Abp.Configuration;

namespace Peltafen.Compliance
{
    public static class AppSettingManagerExtensions
    {
        /// <summary>
        /// A setting's value for the current scope, converted to T; unlike ABP's form, T may also be string.
        /// </summary>
        public static async Task<T> GetSettingValueAsync<T>(this ISettingManager settingManager, string name)
        {
            return (T)Convert.ChangeType(await settingManager.GetSettingValueAsync(name), typeof(T), CultureInfo.InvariantCulture);
        }
    }
}
