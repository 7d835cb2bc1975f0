using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using GalraNo.iFX.Contract;
using RenvoVo.Server;
using Xunit;

namespace GalraNo.Tests.Server
{
    /// <summary>
    /// The access-token check of the intranet security inspector: the token is the client's UTC
    /// time encrypted under the access-token key, and must lie within five minutes of the server's
    /// clock once the session's clock offset is known.
    /// </summary>
    public class AccessTokenTests
    {
        /// <summary>The key the inspector decrypts tokens with.</summary>
        private const string Key = "ACCESS_TOKEN_KEY_PLACEHOLDER";

        /// <summary>
        /// A client's token by the NGAES scheme: SHA-512 of the key gives the AES-256 key (bytes
        /// 0-31) and the HMAC-SHA256 key (32-63); Base64 of IV + CBC ciphertext + MAC of both.
        /// </summary>
        private static string Token(DateTime utc, string key = Key)
        {
            byte[] keys = SHA512.Create().ComputeHash(Encoding.UTF8.GetBytes(key));
            using (var aes = Aes.Create())
            {
                aes.GenerateIV();
                byte[] plain = Encoding.UTF8.GetBytes(utc.ToString("s", CultureInfo.InvariantCulture));
                byte[] cipher = aes.CreateEncryptor(keys.Take(32).ToArray(), aes.IV).TransformFinalBlock(plain, 0, plain.Length);
                byte[] body = aes.IV.Concat(cipher).ToArray();
                byte[] mac = new HMACSHA256(keys.Skip(32).ToArray()).ComputeHash(body);
                return Convert.ToBase64String(body.Concat(mac).ToArray());
            }
        }

        /// <summary>Runs the inspector's check; returns the client/server clock offset it settles on.</summary>
        private static TimeSpan Validate(string token, TimeSpan clientServerDiff)
        {
            Type type = typeof(ServiceBase).Assembly.GetType("RenvoVo.Server.IntranetSecurityInspector", true);
            object inspector = Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { null, null }, null);
            var args = new object[] { new SessionHeader { SessionId = Guid.NewGuid().ToString(), AccessToken = token }, clientServerDiff };
            try
            {
                type.GetMethod("ValidateAccess", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(inspector, args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
            return (TimeSpan)args[1];
        }

        [Fact]
        public void CurrentTokenPasses()
        {
            TimeSpan diff = Validate(Token(DateTime.UtcNow), TimeSpan.Zero);

            Assert.True(Math.Abs(diff.TotalMinutes) < 1);
        }

        [Fact]
        public void StaleTokenIsRefused()
        {
            TimeSpan diff = Validate(Token(DateTime.UtcNow), TimeSpan.Zero);

            var e = Assert.Throws<Exception>(() => Validate(Token(DateTime.UtcNow.AddMinutes(-10)), diff));
            Assert.Equal("Failed querying user's TimeZone Profile.", e.Message);
        }

        [Fact]
        public void TokenUnderAnotherKeyIsRefused()
        {
            var e = Assert.Throws<Exception>(() => Validate(Token(DateTime.UtcNow, "SOME_OTHER_KEY"), TimeSpan.Zero));
            Assert.Equal("Unable to verify user permissions.", e.Message);
        }
    }
}
