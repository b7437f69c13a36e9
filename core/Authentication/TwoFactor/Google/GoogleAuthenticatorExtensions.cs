/*
 * Builds the otpauth setup text for an authenticator app, with the key's UTF-8 bytes
 * base32-encoded as the secret. GoogleTwoFactorAuthenticateService hashes the same UTF-8 bytes, so
 * the app and the server share one key.
 */
using System;
using System.Text;

namespace Peltafen.Compliance.Authentication.TwoFactor.Google
{
    public static class GoogleAuthenticatorExtensions
    {
        private const string Base32Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

        /// <summary>
        /// The otpauth URI that an authenticator app reads from the setup QR code; null when there is no key.
        /// </summary>
        public static string BuildGoogleAuthenticatorQrCodeSetupImageUrl(this string authenticatorKey, string issuer, string accountName)
        {
            if (string.IsNullOrEmpty(authenticatorKey))
            {
                return null;
            }

            var secret = ToBase32(Encoding.UTF8.GetBytes(authenticatorKey));
            // issuer must not be null, since Uri.EscapeDataString throws on null, while a null
            // accountName becomes empty.
            return $"otpauth://totp/{Uri.EscapeDataString(issuer)}:{Uri.EscapeDataString(accountName ?? string.Empty)}?secret={secret}&issuer={Uri.EscapeDataString(issuer)}";
        }

        /// <summary>
        /// Takes bits five at a time from the top of the buffer. For example, the single byte 0xFF
        /// yields 31, then its three leftover bits shifted up give 28, which makes "74". No padding
        /// characters are added.
        /// </summary>
        private static string ToBase32(byte[] bytes)
        {
            var result = new StringBuilder();
            int buffer = 0, bits = 0;
            foreach (var b in bytes)
            {
                // Only the low 13 bits are ever read, so bits lost to overflow as the buffer
                // shifts do not change the output.
                buffer = (buffer << 8) | b;
                bits += 8;
                while (bits >= 5)
                {
                    result.Append(Base32Alphabet[(buffer >> (bits - 5)) & 31]);
                    bits -= 5;
                }
            }

            if (bits > 0)
            {
                result.Append(Base32Alphabet[(buffer << (5 - bits)) & 31]);
            }

            return result.ToString();
        }
    }
}
