/*
 * Runs the licence engine, resolved from the root service container, against licence rows that
 * each test inserts into a TestDatabase. With no license_mstr row the product is refused and no
 * key is returned. With a stored key the engine cannot read, these checks all return one refusal
 * message: product validation, the limit check and user authorisation. The detail check is refused
 * as well. The product list for a user is checked for its size and members, and none of its
 * entries is valid.
 */
using System.Linq;
using GalraNo.Contract.License;
using GalraNo.Engine.License;
using GalraNo.Tests.Data;
using RenvoVo.Server;
using Xunit;

namespace GalraNo.Tests.Licence
{
    /// <summary>
    /// The licence engine (051) as the program makes it (the root container, its data access on the
    /// stand-in database). No key decodes here, so every check refuses; these tests stay behind it.
    /// </summary>
    [Collection("Database")]
    public class LicenseEngineTests
    {
        /// <summary>
        /// Resolves a fresh engine for each test; the caller disposes it, and the nested using
        /// closes it before the TestDatabase.
        /// </summary>
        private static ILicenseEngine Engine()
        {
            return RootServiceContainer.Instance.GetInstance<ILicenseEngine>();
        }

        [Fact]
        public void WithoutAKeyTheProductIsRefused()
        {
            using (new TestDatabase())
            using (ILicenseEngine engine = Engine())
            {
                // eProduct.Mobile appears as MOBILE in the message, the same product_id the
                // licence rows use.
                Validation validation = engine.ValidateProduct(eProduct.Mobile);
                Assert.False(validation.Valid);
                Assert.Null(validation.LicenseKey);
                Assert.Equal("No license key is on file for MOBILE.", validation.ErrorMessage);
            }
        }

        [Fact]
        public void AStoredKeyReadsAsAFailedDecryptionAndLicenseDetailIsNotConsulted()
        {
            using (var db = new TestDatabase())
            using (ILicenseEngine engine = Engine())
            {
                // The key goes in as a parameter, and the engine hands it back unchanged in
                // LicenseKey even though it cannot read it.
                db.Execute("INSERT INTO license_mstr (product_id, license_key) VALUES ('MOBILE', @key)", "@key", "Q2FzZS0wMDE=");
                // A limit row for MOBILE with value 7 is on file, yet each check below is still
                // expected to refuse.
                db.Execute("INSERT INTO license_detail (product_id, limit_id, limit_value) VALUES ('MOBILE', 'MOBILEUSER', '7')");
                // Every check below is expected to give this same text, so the unreadable key is
                // reported before any limit or user rule.
                const string refused = "The license key for MOBILE could not be read (ngFailedDecryption).";

                Validation validation = engine.ValidateProduct(eProduct.Mobile);
                Assert.False(validation.Valid);
                Assert.Equal("Q2FzZS0wMDE=", validation.LicenseKey);
                Assert.Equal(refused, validation.ErrorMessage);
                Assert.False(engine.ValidateLicenseDetailExists(eProduct.MobileApp, eLimit.MobileUserLimit, "7"));
                Assert.Equal(refused, engine.ValidateProductLimit(eProduct.Mobile, eLimit.MobileUserLimit, false).ErrorMessage);
                Assert.Equal(refused, engine.AuthorizeUser("7", eProduct.Mobile, "0001", "0001").ErrorMessage);
            }
        }

        [Fact]
        public void ProductsForUserListsTheShownProductsOfTheTableAllRefused()
        {
            using (new TestDatabase())
            using (ILicenseEngine engine = Engine())
            {
                var products = engine.ProductsForUser("7", "0001", "0001");
                // Even with no licence, the list holds its fixed set of products, each marked
                // invalid rather than left out.
                Assert.Equal(36, products.Count);
                Assert.Contains(products, p => p.Product == eProduct.Mobile);
                Assert.DoesNotContain(products, p => p.Product == eProduct.CHADDRUPD);
                Assert.All(products, p => Assert.False(p.Valid));
            }
        }
    }
}
