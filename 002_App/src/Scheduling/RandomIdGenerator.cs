/*
 * Makes short random identifiers, either from a new GUID or from cryptographic random bytes mapped
 * onto digits and uppercase letters.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Scheduling {
    internal static class RandomIdGenerator {
        #region Data
        private static readonly char[] _validCharacters = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ".ToCharArray();
        private static readonly RandomNumberGenerator _random = RandomNumberGenerator.Create();
        private static readonly object _randomLocker = new();
        #endregion
        public static string NewId() => Convert.ToBase64String(Guid.NewGuid().ToByteArray())
                                                      .Replace("/", "_")
                                                      .Replace("+", "-")
                                                      .Substring(0, 22);

        public static string GenerateToken(int length) {
            var data = new byte[length];

            // The generator instance is shared by all callers, so access to it is serialized.
            lock (_randomLocker) {
                _random.GetBytes(data);
            }

            var sb = new StringBuilder(length);

            for (var i = 0; i < length; i++) {
                // Each byte is reduced modulo 36. For example, 200 % 36 = 20 selects 'K'. A length
                // of 0 returns an empty string.
                var index = data[i] % _validCharacters.Length;
                _ = sb.Append(_validCharacters[index]);
            }
            return sb.ToString();
        }
    }
}
