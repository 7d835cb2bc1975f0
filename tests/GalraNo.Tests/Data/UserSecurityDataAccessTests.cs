/*
 * Tests UserSecurityDataAccess against a freshly built test database. Two user rows are inserted
 * through TestDatabase.Execute, and then authentication and the password change are checked
 * against them. The class joins the Database collection because each TestDatabase recreates the
 * same file that the data layer reads.
 */
using System;
using GalraNo.DataAccess.Mobile.UserSecurity;
using Xunit;

namespace GalraNo.Tests.Data
{
    /// <summary>UserSecurityDataAccess (021) on the stand-in database.</summary>
    [Collection("Database")]
    public class UserSecurityDataAccessTests
    {
        private const string InsertUser = "INSERT INTO user_mstr (user_id, login_id, password, delete_ind) VALUES (@id, @login, @password, @deleted)";

        [Fact]
        public void AuthenticatesAndChangesPassword()
        {
            using (var db = new TestDatabase())
            {
                // A null delete_ind leaves ivy active, while jo's 'Y' marks that row deleted; the
                // asserts below rely on this difference.
                db.Execute(InsertUser, "@id", 11, "@login", "ivy", "@password", "enc1", "@deleted", null);
                db.Execute(InsertUser, "@id", 12, "@login", "jo", "@password", "enc2", "@deleted", "Y");
                var access = new UserSecurityDataAccess();
                // AuthenticateUser returns the matched user id, and it returns -1 both for a
                // deleted user and for a wrong password.
                Assert.Equal(11, access.AuthenticateUser("ivy", "enc1"));
                Assert.Equal(-1, access.AuthenticateUser("jo", "enc2"));
                Assert.Equal(-1, access.AuthenticateUser("ivy", "enc2"));

                access.UpdatePassword(11, "enc1", "enc3");
                Assert.Equal(11, access.AuthenticateUser("ivy", "enc3"));
                // Once the password is changed, the old one no longer matches, so UpdatePassword
                // rejects it.
                Assert.Equal("Invalid password", Assert.Throws<ArgumentException>(() => access.UpdatePassword(11, "enc1", "x")).Message);
                Assert.Equal("Invalid user id", Assert.Throws<ArgumentException>(() => access.UpdatePassword(99, "enc3", "x")).Message);
            }
        }
    }
}
