/*
 * Hosts UserSecurityManager and LicenseManager in a TestHost, signs user 7 in, and calls the
 * licence contract through a WCF client bound to that session. It checks that refusals come back
 * unchanged over the wire, both for a missing key and for a key that cannot be read. eProduct.EHR
 * is stored and reported as EMR.
 */
using System.Linq;
using GalraNo.Contract.License;
using GalraNo.Manager.License;
using GalraNo.Manager.Mobile.UserSecurity;
using GalraNo.Tests.Data;
using GalraNo.Tests.Host;
using Xunit;

namespace GalraNo.Tests.Licence
{
    /// <summary>The licence answers (LicenseManager, 076) over WCF: refused with no key or a key that does not decode.</summary>
    [Collection("Database")]
    public class LicenseManagerTests
    {
        [Fact]
        public void AnswersRefuseWithoutAKeyThatDecodes()
        {
            using (var db = new TestDatabase())
            using (var host = new TestHost(typeof(UserSecurityManager), typeof(LicenseManager)))
            {
                TestHost.AddUser(db, 7, "ann", "enc-pw", "0001");
                // AddUser must run before SignIn; the licence client is bound to the session
                // SignIn returns.
                var licence = host.Client<ILicenseManager>(host.SignIn("ann", "enc-pw", "00001", "0001"));

                Assert.Equal("No license key is on file for EMR.", licence.ValidateProduct(eProduct.EHR).ErrorMessage);

                // The key is inserted after the first call, so the same running host sees it for
                // the calls that follow.
                db.Execute("INSERT INTO license_mstr (product_id, license_key) VALUES ('EMR', 'Q2FzZS0wMDE=')");
                Validation answer = licence.AuthorizeUser("7", eProduct.EHR, "00001", "0001");
                Assert.False(answer.Valid);
                Assert.Equal("Q2FzZS0wMDE=", answer.LicenseKey);
                Assert.Equal("The license key for EMR could not be read (ngFailedDecryption).", answer.ErrorMessage);
                Assert.False(licence.ValidateProductLimit(eProduct.EHR, eLimit.EMRUserLimit, true).Valid);
                Assert.DoesNotContain(licence.ProductsForUser("7", "00001", "0001"), p => p.Valid);
            }
        }
    }
}
