/*
 * Serves UserSecurityManager through TestHost and calls KeepAlive in a session that never signed
 * in. The call faults with the host's text, and the session then exists with no user.
 */
using System;
using System.ServiceModel;
using GalraNo.Contract.Mobile.UserSecurity;
using GalraNo.Manager.Mobile.UserSecurity;
using GalraNo.Tests.Data;
using RenvoVo.Server.SessionManagement;
using Xunit;

namespace GalraNo.Tests.Host
{
    /// <summary>The host framework (010) serving a manager over WCF.</summary>
    [Collection("Database")]
    public class HostTests
    {
        [Fact]
        public void FirstCallOpensTheSessionAndRefusesWhatNeedsASignIn()
        {
            using (new TestDatabase())
            using (var host = new TestHost(typeof(UserSecurityManager)))
            {
                // A fresh id that no sign-in has used.
                string session = Guid.NewGuid().ToString();

                var e = Assert.ThrowsAny<FaultException>(() => host.Client<IUserSecurityManager>(session).KeepAlive());
                // The host's fault text reaches the client unchanged as the exception message.
                Assert.Equal("User has not logged into GalraNo service.", e.Message);
                // The session exists after the call but still has no user.
                Assert.Null(SessionManager.Get(session).User);
            }
        }
    }
}
