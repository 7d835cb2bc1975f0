using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using GalraNo.Contract.Mobile.MobileNote;
using GalraNo.DataAccess.ECLPatient;
using GalraNo.iFX.Cache;
using GalraNo.Manager.Mobile.ClinicalChart;
using GalraNo.Manager.Mobile.MobileNote;
using GalraNo.Manager.Mobile.UserSecurity;
using GalraNo.Tests.ClinicalChartData;
using GalraNo.Tests.Data;
using GalraNo.Tests.Host;
using RenvoVo.Server;
using Xunit;

namespace GalraNo.Tests.Telephone
{
    /// <summary>A note of a call saved as a patient document (023 with 053, 077 and the Aspose.Words stand-in) over WCF.</summary>
    [Collection("Database")]
    public class MobileNoteTests
    {
        private static readonly Guid Location = new Guid("5a1e0000-0000-0000-0000-000000000001");

        /// <summary>
        /// Practice 0001 and its location "Main clinic", documents kept as files under a fresh folder (returned),
        /// call notes filed under the categories "Telephone" and "Notes"; then Lee's chart opened as TelephoneCallTests does.
        /// </summary>
        private static string Open(TestDatabase db, TestHost host, out Guid person, out string folder, bool mayAddEncounter = true)
        {
            folder = Path.Combine(Path.GetTempPath(), "galrano-notes-" + Guid.NewGuid().ToString("N"));
            db.Execute("INSERT INTO practice (practice_id, enterprise_id, practice_name, city, state, zip) VALUES (@p, @e, 'Lakeside Family Care', 'Springfield', 'IL', '62701')",
                "@p", ChartRows.Practice, "@e", ChartRows.Enterprise);
            db.Execute("INSERT INTO location_mstr (location_id, location_name, delete_ind) VALUES (@l, 'Main clinic', 'N')", "@l", Location);
            db.Execute("INSERT INTO storage (storage_id, description, connection_info, storage_type) VALUES ('D1', 'Documents', @folder, 'FILE')", "@folder", folder);
            db.Execute("INSERT INTO practice_emr (practice_id, document_storage_id) VALUES (@p, 'D1')", "@p", ChartRows.Practice);
            db.Execute("INSERT INTO system_information (item_name, item_value) VALUES ('DocumentStorageType', '0')");
            db.Execute("INSERT INTO config_options (app_name, key_name, option_value) VALUES ('Mobile', 'PhoneDocumentCategories', 'Telephone, Notes,,')");
            db.Execute("INSERT INTO view_categories_mstr (cat_id, cat_desc, delete_ind) VALUES (@a, 'Telephone', 'N'), (@b, 'Notes', 'N')", "@a", Guid.NewGuid(), "@b", Guid.NewGuid());
            return TelephoneCallTests.OpenChart(db, host, out person, mayAddEncounter);
        }

        /// <summary>
        /// A note saved on a new encounter is a document of the patient's chart, and the file its record
        /// points to holds the note's text merged into the phone call template.
        /// </summary>
        [Fact]
        public void NoteSavedAsPatientDocumentAndReadBackWithItsText()
        {
            using (var db = new TestDatabase())
            using (var host = new TestHost(typeof(UserSecurityManager), typeof(ClinicalChartManager), typeof(MobileNoteManager)))
            {
                var notes = host.Client<IMobileNoteManager>(Open(db, host, out Guid person, out string folder));
                try
                {
                    var saved = notes.SaveMobileNote(new MobileNoteSaveRequest
                    {
                        Content = "Called back about the rash; cream twice a day.", EncounterLocationId = Location, EncounterTimestamp = DateTime.Now
                    });

                    Assert.Equal("MobileNote1", saved.Description);
                    Assert.Equal(person, saved.PersonId);
                    Assert.Equal(new[] { "Notes", "Telephone" }, saved.Categories.OrderBy(c => c));
                    var file = new EHRDocumentDataAccess { Session = ChartRows.Session(), ServiceContainer = RootServiceContainer.Instance }.GetEHRDocument(saved.DocumentId);
                    string text = File.ReadAllText(Path.Combine(file.Location + file.SubLocation, file.FileName));
                    Assert.StartsWith("{\\rtf1", text);
                    Assert.Contains("Called back about the rash; cream twice a day.", text);
                    Assert.Contains("Patient: Lee, Ada  MRN: MRN-0001", text);
                    Assert.Contains("Location: Main clinic", text);
                }
                finally
                {
                    Remove(folder);
                }
            }
        }

        /// <summary>
        /// A practice's own template with a DATE field inside a sentence: the field's result shows the time of
        /// the note and the text after the field stays.
        /// </summary>
        [Fact]
        public void NoteTemplateDateFieldShowsTheTimeAndKeepsTheTextAfterIt()
        {
            string template = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PhoneTemplate", ChartRows.Practice + "PhoneCallTemplate.doc");
            using (var db = new TestDatabase())
            using (var host = new TestHost(typeof(UserSecurityManager), typeof(ClinicalChartManager), typeof(MobileNoteManager)))
            {
                var notes = host.Client<IMobileNoteManager>(Open(db, host, out Guid person, out string folder));
                try
                {
                    File.WriteAllText(template, @"{\rtf1\ansi\deff0{\fonttbl{\f0 Times New Roman;}}
\pard Called {\field{\*\fldinst DATE \\@ ""MM/dd/yyyy""}{\fldrslt 01/01/2000}} about the rash.\par
}");
                    var saved = notes.SaveMobileNote(new MobileNoteSaveRequest { Content = "Cream twice a day.", EncounterLocationId = Location, EncounterTimestamp = DateTime.Now });

                    var file = new EHRDocumentDataAccess { Session = ChartRows.Session(), ServiceContainer = RootServiceContainer.Instance }.GetEHRDocument(saved.DocumentId);
                    string text = File.ReadAllText(Path.Combine(file.Location + file.SubLocation, file.FileName));
                    Assert.Matches(@"Called \{\\field\{\\\*\\fldinst DATE \\\\@ ""MM/dd/yyyy""\}\{\\fldrslt \d\d.\d\d.\d{4}, \d\d.\d\d[^}]*\}\} about the rash\.", text);
                }
                finally
                {
                    File.Delete(template);
                    Remove(folder);
                }
            }
        }

        /// <summary>A further note of the same encounter is numbered after the notes it already has.</summary>
        [Fact]
        public void NoteOfAnEncounterWithANoteIsNumberedNext()
        {
            using (var db = new TestDatabase())
            using (var host = new TestHost(typeof(UserSecurityManager), typeof(ClinicalChartManager), typeof(MobileNoteManager)))
            {
                var notes = host.Client<IMobileNoteManager>(Open(db, host, out Guid person, out string folder));
                try
                {
                    var first = notes.SaveMobileNote(new MobileNoteSaveRequest { Content = "First call", EncounterLocationId = Location, EncounterTimestamp = DateTime.Now });
                    var second = notes.SaveMobileNote(new MobileNoteSaveRequest { Content = "Second call", EncounterId = first.EncounterId });

                    Assert.Equal(first.EncounterId, second.EncounterId);
                    Assert.Equal("MobileNote2", second.Description);
                }
                finally
                {
                    Remove(folder);
                }
            }
        }

        /// <summary>A note needing a new encounter is refused to a user who may not add encounters, and nothing is stored.</summary>
        [Fact]
        public void NoteOnNewEncounterRefusedWithoutEncounterPermission()
        {
            using (var db = new TestDatabase())
            using (var host = new TestHost(typeof(UserSecurityManager), typeof(ClinicalChartManager), typeof(MobileNoteManager)))
            {
                var notes = host.Client<IMobileNoteManager>(Open(db, host, out Guid person, out string folder, mayAddEncounter: false));

                var fault = Assert.ThrowsAny<FaultException>(() => notes.SaveMobileNote(new MobileNoteSaveRequest { Content = "Call", EncounterLocationId = Location }));
                Assert.Equal("Insufficient permissions to create an Encounter", fault.Message);
                Assert.Equal(0L, db.Client().ExecuteScalar("SELECT COUNT(*) FROM patient_documents"));
                Assert.Empty(Directory.GetDirectories(Path.GetTempPath(), Path.GetFileName(folder) + "*"));
            }
        }

        /// <summary>The document folder (without MONO_IOMAP its backslash-joined subfolders are siblings named after it).</summary>
        private static void Remove(string folder)
        {
            foreach (string directory in Directory.GetDirectories(Path.GetTempPath(), Path.GetFileName(folder) + "*"))
            {
                Directory.Delete(directory, true);
            }
        }
    }
}
