using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace GalraNo.iFX.Contract.Security
{
    /// <summary>
    /// Makes the access token a client puts in SessionHeader.AccessToken: the client's current GMT time,
    /// encrypted as a GalraNo.Core.Cryptography.NGAES token with the access token key. The host decrypts it and
    /// refuses a request whose time is more than five minutes off.
    /// </summary>
    public static class AccessToken
    {
        /// <summary>The key access tokens are made and checked with.</summary>
        public const string Key = "ACCESS_TOKEN_KEY_PLACEHOLDER";

        /// <summary>A token for the current time.</summary>
        public static string Create()
        {
            return Create(DateTime.UtcNow);
        }

        /// <summary>A token for the given time (converted to GMT).</summary>
        public static string Create(DateTime time)
        {
            var text = time.ToUniversalTime().ToString("s", CultureInfo.InvariantCulture);
            byte[] keys;
            using (var sha = SHA512.Create())
            {
                keys = sha.ComputeHash(Encoding.UTF8.GetBytes(Key));
            }
            var aesKey = new byte[32];
            var macKey = new byte[32];
            Buffer.BlockCopy(keys, 0, aesKey, 0, 32);
            Buffer.BlockCopy(keys, 32, macKey, 0, 32);
            using (var aes = Aes.Create())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.GenerateIV();
                byte[] cipher;
                using (var encryptor = aes.CreateEncryptor(aesKey, aes.IV))
                {
                    var plain = Encoding.UTF8.GetBytes(text);
                    cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                }
                var token = new byte[aes.IV.Length + cipher.Length + 32];
                Buffer.BlockCopy(aes.IV, 0, token, 0, aes.IV.Length);
                Buffer.BlockCopy(cipher, 0, token, aes.IV.Length, cipher.Length);
                using (var hmac = new HMACSHA256(macKey))
                {
                    var mac = hmac.ComputeHash(token, 0, aes.IV.Length + cipher.Length);
                    Buffer.BlockCopy(mac, 0, token, aes.IV.Length + cipher.Length, mac.Length);
                }
                return Convert.ToBase64String(token);
            }
        }
    }
}
