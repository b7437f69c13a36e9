/*
 * Holds a pending SMS verification code; the constant names the cache that stores these items.
 */
using System;

namespace Peltafen.Compliance.Authorization.Users.Profile.Cache
{
    /// <summary>
    /// Cache item to store sms verification code.
    /// </summary>
    [Serializable]
    public class SmsVerificationCodeCacheItem
    {
        public const string CacheName = "AppSmsVerificationCodeCache";
        public string Code { get; set; }
    }
}
