/*
 * AuthenticateAsync takes the time step from the UTC clock and compares the trimmed input with
 * ComputeCode's output for the steps just before, at and after it. Any match succeeds. The method
 * finishes synchronously and wraps its answer in a completed task.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Abp.Dependency;
using Peltafen.Compliance.Authorization.Users;

namespace Peltafen.Compliance.Authentication.TwoFactor.Google
{
    /// <summary>
    /// Checks a time-based one-time code (RFC 6238: 30-second steps, six digits, HMAC-SHA1) made from the
    /// user's authenticator key, allowing one step of clock drift either way.
    /// </summary>
    public class GoogleTwoFactorAuthenticateService : ITransientDependency
    {
        public Task<bool> AuthenticateAsync(string code, User user)
        {
            if (string.IsNullOrEmpty(user.GoogleAuthenticatorKey) || string.IsNullOrEmpty(code))
            {
                return Task.FromResult(false);
            }

            var key = Encoding.UTF8.GetBytes(user.GoogleAuthenticatorKey);
            // For example, 95 seconds past the epoch gives step 3, so steps 2, 3 and 4 are tried.
            var step = DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 30;
            for (var drift = -1; drift <= 1; drift++)
            {
                if (ComputeCode(key, step + drift) == code.Trim())
                {
                    return Task.FromResult(true);
                }
            }

            return Task.FromResult(false);
        }

        public static string ComputeCode(byte[] key, long step)
        {
            var counter = BitConverter.GetBytes(step);
            // The standard needs a big-endian counter, so on little-endian machines the bytes are
            // reversed.
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(counter);
            }

            var hash = HMACSHA1.HashData(key, counter);
            // The low four bits of the last byte give an offset from 0 to 15. With the 20-byte
            // SHA-1 digest, offset plus 3 stays inside the hash.
            var offset = hash[^1] & 0x0F;
            // Masking the top byte with 0x7F clears the sign bit, so binary is never negative.
            var binary = ((hash[offset] & 0x7F) << 24) | (hash[offset + 1] << 16) | (hash[offset + 2] << 8) | hash[offset + 3];
            // D6 pads with leading zeros, so 42 becomes 000042.
            return (binary % 1000000).ToString("D6");
        }
    }
}
