using System;
using System.Linq;
using GalraNo.Contract.Mobile.StandardMedicationSearch;
using GalraNo.Engine.Mobile.FavoriteMedicationSearch;
using GalraNo.Engine.Mobile.StandardMedicationSearch;
using GalraNo.Tests.Data;
using RenvoVo.Server;
using RenvoVo.Server.SessionManagement;
using Xunit;

namespace GalraNo.Tests.MedSearchFax
{
    /// <summary>The standard and favorite medication searches (engines 101, 017 over data access 012, 110).</summary>
    [Collection("Database")]
    public class MedicationSearchTests
    {
        private static readonly InProcSession Session = new InProcSession { EnterpriseId = "00001", PracticeId = "0001", UserId = 5 };

        /// <summary>
        /// Drugs amoxicillin (medid 100, generic, DEA class 0), Amoxil (101, its brand), Amoxapine (102,
        /// hidden, DEA class 4), Oxycodone (103, DEA class 2), and the locally defined brand Amoxikid.
        /// </summary>
        private static void Drugs(TestDatabase db)
        {
            db.Execute("INSERT INTO fdb_med_route_mstr (med_route_id, med_route_desc) VALUES (1, 'oral')");
            db.Execute("INSERT INTO gcnseqnotbl (gcn_seqno, hicl_seqno, hic3) VALUES (2001, 500, 'W1A'), (2002, 600, 'H2U'), (2003, 700, 'H3A')");
            db.Execute("INSERT INTO fdb_med_name_search_mstr (med_name_id, med_name, medid, medid_desc, med_strength, med_strength_uom, gcn_seqno, med_ref_dea_class_code, generic_medid, med_route_id, med_dosage_form_id, med_dosage_form_desc) VALUES " +
                "(10, 'amoxicillin', 100, 'amoxicillin 500 mg capsule', '500', 'mg', 2001, '0', 0, 1, 7, 'capsule'), " +
                "(11, 'Amoxil', 101, 'Amoxil 500 mg capsule', '500', 'mg', 2001, '0', 100, 1, 7, 'capsule'), " +
                "(12, 'Amoxapine', 102, 'Amoxapine 25 mg tablet', '25', 'mg', 2002, '4', 0, 1, 8, 'tablet'), " +
                "(13, 'Oxycodone', 103, 'Oxycodone 5 mg tablet', '5', 'mg', 2003, '2', 0, 1, 8, 'tablet')");
            db.Execute("INSERT INTO medication_hidden (medid, hidden_flag) VALUES (102, 'Y')");
            db.Execute("INSERT INTO fdb_medication (ndc_id, medid, gcn_seqno, hicl_seqno, hic3, brand_name, generic_name, generic_indicator, dose, route_desc, dose_form_desc, dea_id, available_ind, delete_ind) VALUES " +
                "('UDM00000001', NULL, 0, 0, 'W1A', 'Amoxikid', 'amoxicillin', 2, '250 mg', 'oral', 'suspension', '0', 'Y', 'N'), " +
                "('00093310901', 100, 2001, 500, 'W1A', 'Amoxil', 'amoxicillin', 1, '500 mg', 'oral', 'capsule', '0', 'Y', 'N')");
        }

        /// <summary>
        /// A name prefix finds the listed and the locally defined drugs but not hidden ones, sorted by name
        /// and numbered in order; brand-only keeps the brands, a class keeps its drugs, and a DEA class
        /// marks a controlled substance.
        /// </summary>
        [Fact]
        public void StandardSearchFindsByPrefixAndFiltersBrandAndClass()
        {
            using (var db = new TestDatabase())
            {
                Drugs(db);
                var engine = new StandardMedicationSearchEngine { Session = Session, ServiceContainer = RootServiceContainer.Instance };

                var all = engine.Search(new FilterCriteria { MedicationName = "AMOX" }).ToList();
                Assert.Equal(new[] { "0 amoxicillin Y", "1 Amoxikid N", "2 Amoxil N" }, all.Select(r => r.Id + " " + r.MedName + " " + (r.IsGenericInd ? "Y" : "N")));
                Assert.Equal("Amoxikid 250 mg oral suspension", all[1].MedIdDesc);
                Assert.Equal(new[] { "Amoxikid", "Amoxil" }, engine.Search(new FilterCriteria { MedicationName = "amox", BrandOnly = true }).Select(r => r.MedName));
                Assert.Empty(engine.Search(new FilterCriteria { MedicationName = "oxy", ClassType = "W1A" }));

                var oxycodone = engine.Search(new FilterCriteria { MedicationName = "oxy", ClassType = "H3A", GenericOnly = true }).Single();
                Assert.True(oxycodone.IsControlledSubstance);
                Assert.False(all[0].IsControlledSubstance);
            }
        }
        /// <summary>
        /// Provider 1's groups Antibiotics (Amoxil, and the locally defined Amoxikid) and Pain
        /// (Oxycodone); another provider's group holds amoxicillin.
        /// </summary>
        private static Guid[] Favorites(TestDatabase db, Guid provider)
        {
            Guid antibiotics = Guid.NewGuid(), pain = Guid.NewGuid(), other = Guid.NewGuid();
            db.Execute("INSERT INTO provider_order_group_xref (order_group_id, provider_id, group_name, private_group_ind, seq_num, default_ind) VALUES " +
                "(@a, @p, 'Antibiotics', 'N', 1, 'Y'), (@b, @p, 'Pain', 'Y', 2, 'N'), (@c, @q, 'Mine', 'N', 1, 'Y')",
                "@a", antibiotics, "@b", pain, "@c", other, "@p", provider, "@q", Guid.NewGuid());
            db.Execute("INSERT INTO provider_order_mstr (order_id, order_group_id, medid, ndc_id, rx_units, sig_desc) VALUES " +
                "(@o1, @a, 101, NULL, 'capsule', 'Take 1 capsule 3 times a day'), (@o2, @a, NULL, 'UDM00000001', 'ml', 'Take 5 ml twice a day'), " +
                "(@o3, @b, 103, NULL, 'tablet', 'Take 1 tablet every 6 hours'), (@o4, @c, 100, NULL, 'capsule', NULL)",
                "@o1", Guid.NewGuid(), "@o2", Guid.NewGuid(), "@o3", Guid.NewGuid(), "@o4", Guid.NewGuid(), "@a", antibiotics, "@b", pain, "@c", other);
            db.Execute("INSERT INTO fdb_med_single (ndc_id, medid, gcn_seqno, brand_name, generic_name) VALUES ('00406055262', 103, 2003, 'Oxycodone', 'oxycodone')");
            return new[] { antibiotics, pain };
        }

        /// <summary>
        /// A provider's favorites matching a name prefix, from all groups or one, with their units and sig;
        /// a listed drug takes the NDC of its medid or, lacking one, of its generic; tall man lettering
        /// (a user preference) shows the drug's safety-capitalised name.
        /// </summary>
        [Fact]
        public void FavoritesAreSearchedByProviderAndGroup()
        {
            using (var db = new TestDatabase())
            {
                Guid provider = Guid.NewGuid();
                Drugs(db);
                Guid[] groups = Favorites(db, provider);
                var engine = new FavoriteMedicationSearchEngine { Session = Session, ServiceContainer = RootServiceContainer.Instance };

                Assert.Equal(new[] { "Antibiotics", "Pain" }, engine.GetFavoriteGroups(provider).Select(g => g.FavoriteGroupName));
                var amox = engine.SearchAllFavorites("amox", provider).ToList();
                Assert.Equal(new[] { "0 Amoxikid UDM00000001 ml", "1 Amoxil 00093310901 capsule" }, amox.Select(r => r.Id + " " + r.MedName + " " + r.NdcId + " " + r.Units));
                Assert.Equal("Take 1 capsule 3 times a day", amox[1].SigDesc);
                Assert.Equal(new[] { "Amoxikid", "Amoxil", "Oxycodone 00406055262" }, engine.SearchAllFavorites(null, provider).Select(r => (r.MedName + " " + (r.MedId == 103 ? r.NdcId : "")).Trim()));
                Assert.Equal(new[] { "Oxycodone" }, engine.SearchByFavoritesGroup("", groups[1]).Select(r => r.MedName));

                db.Execute("INSERT INTO fdb_tall_man_name_mstr (Medid, tm_alt_medid_desc, tm_alt_med_name_desc) VALUES (103, 'oxyCODONE 5 mg tablet', 'oxyCODONE')");
                db.Execute("INSERT INTO user_pref (enterprise_id, practice_id, user_id, item_name, item_value) VALUES ('00001', '0001', 5, 'MED_TALL_MAN_LETTERING', 'Y')");
                Assert.Equal("oxyCODONE 5 mg tablet", engine.SearchAllFavorites("oxy", provider).Single().MedIdDesc);
            }
        }
    }
}
