/*
 * Builds access tokens the way a client does and hands them to NGAES.Decrypt. One test checks the
 * round trip with the same key, and the other checks that a different key throws.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using GalraNo.Core.Cryptography;
using Xunit;

namespace GalraNo.Tests.Core
{
    /// <summary>Access tokens as a client makes them, by the scheme NGAES documents.</summary>
    public class NGAESTests
    {
        /// <summary>Base64(IV + AES-256-CBC ciphertext + HMAC-SHA256), keys from SHA-512 of the key.</summary>
        internal static string MakeToken(string plainText, string key)
        {
            // One SHA-512 hash gives 64 bytes. The first 32 are the AES key and the last 32 are
            // the HMAC key.
            byte[] keys = SHA512.Create().ComputeHash(Encoding.UTF8.GetBytes(key));
            using (var aes = Aes.Create())
            {
                aes.Key = new ArraySegment<byte>(keys, 0, 32).ToArray();
                // A random IV per token means the same text and key give a different token each
                // time.
                aes.GenerateIV();
                byte[] plain = Encoding.UTF8.GetBytes(plainText);
                byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
                // The layout is a 16-byte IV followed by the ciphertext, and the MAC is computed
                // over both.
                byte[] body = new byte[16 + cipher.Length];
                aes.IV.CopyTo(body, 0);
                cipher.CopyTo(body, 16);
                byte[] mac = new HMACSHA256(new ArraySegment<byte>(keys, 32, 32).ToArray()).ComputeHash(body);
                byte[] token = new byte[body.Length + mac.Length];
                body.CopyTo(token, 0);
                mac.CopyTo(token, body.Length);
                // A 19-character text pads to 32 cipher bytes, so the token is 16 + 32 + 32 = 80
                // bytes, which is 108 Base64 characters.
                return Convert.ToBase64String(token);
            }
        }

        [Fact]
        public void DecryptReturnsThePlainText()
        {
            Assert.Equal("2024-05-01T10:15:00", NGAES.Decrypt(MakeToken("2024-05-01T10:15:00", "the key"), "the key"));
        }

        [Fact]
        public void WrongKeyFails()
        {
            // Decrypting with a different key is expected to raise CryptographicException.
            Assert.Throws<CryptographicException>(() => NGAES.Decrypt(MakeToken("2024-05-01T10:15:00", "the key"), "another key"));
        }
    }
}
