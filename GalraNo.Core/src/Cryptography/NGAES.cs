using System;
using System.Security.Cryptography;
using System.Text;

namespace GalraNo.Core.Cryptography
{
    /// <summary>
    /// AES tokens. Scheme (encrypt-then-MAC): SHA-512 of the UTF-8 key string gives the keys,
    /// bytes 0-31 the AES-256 key and bytes 32-63 the HMAC-SHA256 key. A token is the Base64 text
    /// of IV (16 random bytes) + AES-256-CBC/PKCS7 ciphertext of the UTF-8 plain text +
    /// HMAC-SHA256 of IV and ciphertext (32 bytes).
    /// </summary>
    public static class NGAES
    {
        private const int IvLength = 16;
        private const int MacLength = 32;

        /// <summary>Returns the plain text; throws CryptographicException if the token is malformed or was not made with this key.</summary>
        public static string Decrypt(string cipherText, string key)
        {
            if (cipherText == null)
            {
                throw new ArgumentNullException("cipherText");
            }
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }
            byte[] token;
            try
            {
                token = Convert.FromBase64String(cipherText);
            }
            catch (FormatException e)
            {
                throw new CryptographicException("The token is not Base64 text.", e);
            }
            int cipherLength = token.Length - IvLength - MacLength;
            if (cipherLength <= 0 || cipherLength % 16 != 0)
            {
                throw new CryptographicException("The token has the wrong length.");
            }

            byte[] keys;
            using (var sha = SHA512.Create())
            {
                keys = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
            }
            byte[] macKey = new byte[32];
            Buffer.BlockCopy(keys, 32, macKey, 0, 32);
            byte[] mac;
            using (var hmac = new HMACSHA256(macKey))
            {
                mac = hmac.ComputeHash(token, 0, IvLength + cipherLength);
            }
            int diff = 0;
            for (int i = 0; i < MacLength; i++)
            {
                diff |= mac[i] ^ token[IvLength + cipherLength + i];
            }
            if (diff != 0)
            {
                throw new CryptographicException("The token was not made with this key.");
            }

            using (var aes = Aes.Create())
            {
                byte[] aesKey = new byte[32];
                byte[] iv = new byte[IvLength];
                Buffer.BlockCopy(keys, 0, aesKey, 0, 32);
                Buffer.BlockCopy(token, 0, iv, 0, IvLength);
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                using (var decryptor = aes.CreateDecryptor(aesKey, iv))
                {
                    byte[] plain = decryptor.TransformFinalBlock(token, IvLength, cipherLength);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }
    }
}
