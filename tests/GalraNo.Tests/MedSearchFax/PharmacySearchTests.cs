/*
 * Tests the pharmacy engine's radius search against zip code coordinates and pharmacy rows that
 * the test inserts. Near builds a Retail criteria whose text fields are all empty except the
 * location, so only zip, city, state and radius steer the result. The test covers four cases:
 * ordering by distance, a radius wide enough to reach another state, a search centred on a city
 * and state instead of a zip, and the refusal of a four-character zip.
 */
using System.Linq;
using GalraNo.Contract.Pharmacies;
using GalraNo.Engine.Pharmacies;
using GalraNo.iFX.Cache;
using GalraNo.Tests.Data;
using RenvoVo.Server;
using RenvoVo.Server.SessionManagement;
using Xunit;

namespace GalraNo.Tests.MedSearchFax
{
    /// <summary>The pharmacy radius search (engine 035 over data access 134 and ng_get_pharmacies_by_zipcode_radius).</summary>
    [Collection("Database")]
    public class PharmacySearchTests
    {
        private static PharmacySearchCriteria Near(string zip, string city, string state, int radius)
        {
            return new PharmacySearchCriteria { SearchType = "Retail", Name = "", AddressLine1 = "", AddressLine2 = "", PhoneNumber = "", ZipCode = zip, City = city, State = state, Radius = radius };
        }

        /// <summary>
        /// Pharmacies within the radius of a zip code (or of a city's centre), nearest first, by the
        /// great-circle distance between zip codes; deleted ones and farther ones are left out, and a
        /// zip code of other than 5 characters is refused.
        /// </summary>
        [Fact]
        public void PharmaciesWithinARadiusComeNearestFirst()
        {
            using (var db = new TestDatabase())
            {
                // Coordinates are in degrees. Hoboken lies about 1.7 miles from 10001, Brooklyn
                // about 4 miles and Philadelphia about 83, so the radius chosen decides which of
                // them are reached.
                db.Execute("INSERT INTO zip_code_mstr (zip, city, state, latitude, longitude) VALUES ('10001', 'New York', 'NY', 40.7506, -73.9972), " +
                    "('07030', 'Hoboken', 'NJ', 40.7452, -74.0280), ('11201', 'Brooklyn', 'NY', 40.6937, -73.9898), ('19103', 'Philadelphia', 'PA', 39.9526, -75.1652)");
                // River Pharmacy's zip has nine characters and is still found at Hoboken's
                // distance. Heights Chemist is within 10 miles but has delete_ind Y, so it never
                // appears.
                db.Execute("INSERT INTO pharmacy_mstr (pharmacy_id, name, address_line_1, address_line_2, city, state, zip, phone, delete_ind) VALUES " +
                    "('6f1c2a40-0000-4000-8000-000000000001', 'Midtown Drugs', '1 W 34th St', '', 'New York', 'NY', '10001', '2125550101', 'N'), " +
                    "('6f1c2a40-0000-4000-8000-000000000002', 'River Pharmacy', '2 Hudson St', '', 'Hoboken', 'NJ', '070301234', '2015550102', 'N'), " +
                    "('6f1c2a40-0000-4000-8000-000000000003', 'Heights Chemist', '3 Court St', '', 'Brooklyn', 'NY', '11201', '7185550103', 'Y'), " +
                    "('6f1c2a40-0000-4000-8000-000000000004', 'Liberty Rx', '4 Market St', '', 'Philadelphia', 'PA', '19103', '2155550104', 'N')");
                // Refreshes the cached lists after the inserts, before the engine is built and
                // searched.
                ListCache.Refresh();
                var engine = new PharmacyEngine { Session = new InProcSession { EnterpriseId = "00001", PracticeId = "0001", UserId = 5 }, ServiceContainer = RootServiceContainer.Instance };

                PharmacySearchResult near = engine.Search(Near("10001", "", "", 10));
                Assert.True(near.Succeeded);
                // Midtown Drugs shares the centre zip, so its distance is 0.0; the invariant
                // culture fixes the decimal point in the expected text.
                Assert.Equal(new[] { "Midtown Drugs 0.0", "River Pharmacy 1.7" }, near.Pharmacies.Select(p => p.Name + " " + p.Distance.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture)));
                // At radius 100, Philadelphia at about 83 miles is included and comes last as the
                // farthest.
                Assert.Equal("Liberty Rx", engine.Search(Near("10001", "", "", 100)).Pharmacies.Last().Name);
                // With no zip, Hoboken, NJ sets the centre; River Pharmacy lies there, so a radius
                // of 1 finds it while Midtown, about 1.7 miles away, is left out.
                Assert.Equal(new[] { "River Pharmacy" }, engine.Search(Near("", "Hoboken", "NJ", 1)).Pharmacies.Select(p => p.Name));

                // '1000' has four characters, so the search fails with one error rather than
                // returning an empty list.
                PharmacySearchResult refused = engine.Search(Near("1000", "", "", 10));
                Assert.False(refused.Succeeded);
                Assert.Equal(new[] { "Zip code must be of 5 digits" }, refused.Errors);
            }
        }
    }
}
