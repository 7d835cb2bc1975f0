/*
 * Tests mobile sign-in through the in-process WCF host, plus one data-access check made without a
 * host. AddUser seeds user 7 "ann" for practice "0001", with a PIN in the first test. Value runs a
 * one-parameter scalar query on the test database, and Audited uses it to read the user id of the
 * latest audit event for an action. This lets sign-in, sign-out and refused attempts be checked in
 * the audit_event rows as well as in the service results.
 */
using System;
using System.ServiceModel;
using GalraNo.Contract.Mobile.UserSecurity;
using GalraNo.Data;
using GalraNo.DataAccess.Mobile.UserSecurity;
using GalraNo.Manager.Mobile.UserSecurity;
using GalraNo.Tests.Data;
using GalraNo.Tests.Host;
using Xunit;

namespace GalraNo.Tests.UserSecurity
{
    /// <summary>The mobile sign-in (UserSecurityManager, 030) over WCF through the real host framework.</summary>
    [Collection("Database")]
    public class UserSecurityTests
    {
        /// <summary>
        /// Shared by every test in the class; the sign-in calls only pass these through.
        /// </summary>
        private static readonly Guid Location = Guid.NewGuid(), Provider = Guid.NewGuid();

        private static string Value(TestDatabase db, string sql, string value)
        {
            // Opens a fresh client for each query and disposes it after reading the single value.
            using (DatabaseClient client = db.Client())
            {
                return client.ExecuteSmartValue(sql, new SmartParam("@value", value)).GetString();
            }
        }

        /// <summary>The user id of the last audit event of the action ("-1" for none); null when there is no such event.</summary>
        private static string Audited(TestDatabase db, string action)
        {
            // Sorting by event_time descending makes the first row the latest event. ISNULL turns
            // an event with no user into -1.
            return Value(db, "SELECT ISNULL(user_id, -1) FROM audit_event WHERE action = @value ORDER BY event_time DESC", action);
        }

        [Fact]
        public void SignsInAndServesTheSession()
        {
            using (var db = new TestDatabase())
            using (var host = new TestHost(typeof(UserSecurityManager)))
            {
                TestHost.AddUser(db, 7, "ann", "enc-pw", "0001", "enc-pin");
                var security = host.Client<IUserSecurityManager>();

                // The full sign-in takes the login, password, enterprise, practice, location,
                // provider and time zone, and records a SuccessfulLogOn event for user 7.
                Assert.True(security.Login("ann", "enc-pw", "00001", "0001", Location, Provider, "America/New_York"));
                Assert.Equal("7", Audited(db, "SuccessfulLogOn"));
                Assert.True(security.SelectSettings("00001", "0001", Location, Provider, "America/New_York"));
                security.KeepAlive();
                Assert.True(security.Ping());
                Assert.True(security.ValidatePin("enc-pin"));
                Assert.False(security.ValidatePin("enc-other"));
                // The next line shows the new password is stored in user_mstr exactly as given.
                security.UpdatePassword("enc-pw", "enc-new");
                Assert.Equal("enc-new", Value(db, "SELECT password FROM user_mstr WHERE login_id = @value", "ann"));

                security.Logout();
                Assert.Equal("7", Audited(db, "UserLogOff"));
                // After Logout the session is gone, so Ping faults instead of returning false.
                Assert.ThrowsAny<FaultException>(() => security.Ping());
                // Signing in again with the new password shows that UpdatePassword affects later
                // sign-ins.
                Assert.True(security.Login("ann", "enc-new", "00001", "0001", Location, Provider, "America/New_York"));
            }
        }

        [Fact]
        public void WrongPasswordIsRefusedAndAudited()
        {
            using (var db = new TestDatabase())
            using (var host = new TestHost(typeof(UserSecurityManager)))
            {
                TestHost.AddUser(db, 7, "ann", "enc-pw", "0001");

                // A wrong password makes Login return false rather than fault.
                Assert.False(host.Client<IUserSecurityManager>().Login("ann", "enc-wrong", "00001", "0001", Location, Provider, "America/New_York"));
                Assert.Null(Audited(db, "SuccessfulLogOn"));
                // The refused attempt is recorded with no user id, which the query reports as
                // "-1".
                Assert.Equal("-1", Audited(db, "LogOnAttemptInvalidLoginIdOrPassword"));
            }
        }

        [Fact]
        public void SelectingAPracticeTheUserLacksIsRefused()
        {
            using (var db = new TestDatabase())
            using (var host = new TestHost(typeof(UserSecurityManager)))
            {
                TestHost.AddUser(db, 7, "ann", "enc-pw", "0001");
                var security = host.Client<IUserSecurityManager>();
                // The two-argument Login signs in without choosing settings; the practice is
                // chosen afterwards.
                Assert.True(security.Login("ann", "enc-pw"));

                // Ann was added for practice "0001" only, so selecting "0002" faults.
                var e = Assert.ThrowsAny<FaultException>(() => security.SelectSettings("00001", "0002", Location, Provider, "America/New_York"));
                Assert.Equal("The user does not have access to the selected practice.", e.Message);
            }
        }

        [Fact]
        public void ExpiredPasswordOrDeactivatedUserIsRefused()
        {
            using (var db = new TestDatabase())
            {
                TestHost.AddUser(db, 7, "ann", "enc-pw", "0001");
                // Calls the data access directly, with no host or session.
                // AuthenticateUserPractice returns the user id on success and -1 when refused.
                var access = new UserSecurityDataAccess();
                // These UPDATEs have no WHERE clause and change every user row; only ann exists
                // here.
                db.Execute("UPDATE user_mstr SET password_expires_ind = 'Y', date_pwd_expires = @date", "@date", DateTime.Now.AddDays(1));
                // With the expiry flag set and the expiry date tomorrow, sign-in still succeeds
                // and returns 7.
                Assert.Equal(7, access.AuthenticateUserPractice("ann", "enc-pw", "0001"));

                db.Execute("UPDATE user_mstr SET date_pwd_expires = @date", "@date", DateTime.Now.AddDays(-1));
                Assert.Equal(-1, access.AuthenticateUserPractice("ann", "enc-pw", "0001"));

                db.Execute("UPDATE user_mstr SET password_expires_ind = 'N', deact_invalid_login_user_ind = NULL");
                // With the expiry flag cleared and deact_invalid_login_user_ind set to NULL,
                // sign-in is still refused with -1.
                Assert.Equal(-1, access.AuthenticateUserPractice("ann", "enc-pw", "0001"));
            }
        }
    }
}
