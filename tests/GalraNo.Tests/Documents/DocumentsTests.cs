/*
 * Tests the electronic content library manager end to end: each test opens a test database, seeds
 * a patient's documents, images and scans through DocumentRows, hosts the user security and
 * content library managers in a TestHost, signs in and calls the service through a client proxy.
 * Results are checked through the returned summaries, through page bytes decoded as bitmaps,
 * through rows read back with SQL and through files written under the rows' folder. The using
 * blocks dispose the host, then the rows, then the database, the reverse of their creation order.
 * The fax tests first point the fax preferences at a queue folder and refresh the preference cache
 * before the service is called.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.ServiceModel;
using GalraNo.Contract.Fax;
using GalraNo.Contract.Mobile;
using GalraNo.Contract.Mobile.ElectronicContentLib;
using GalraNo.Data;
using GalraNo.Manager.Mobile.ElectronicContentLib;
using GalraNo.Manager.Mobile.UserSecurity;
using GalraNo.Tests.Data;
using GalraNo.Tests.Host;
using Xunit;

namespace GalraNo.Tests.Documents
{
    /// <summary>A patient's documents and images (108 with 090, 077, 114, 047) over WCF through the real host framework.</summary>
    [Collection("Database")]
    public class DocumentsTests
    {
        /// <summary>The summaries list the patient's documents and images of her encounter, the library lists both, and the settings count them.</summary>
        [Fact]
        public void SummariesListThePatientsDocumentsAndImages()
        {
            // DocumentRows is created from the database and disposed before it, so its rows and
            // files are gone before the database closes.
            using (var db = new TestDatabase())
            using (var rows = new DocumentRows(db))
            using (var host = new TestHost(typeof(UserSecurityManager), typeof(ElectronicContentLibManager)))
            {
                // Document and Image return the ids the summaries must report back.
                Guid letter = rows.Document("Referral letter", "letter.rtf", "RTF");
                Guid photo = rows.Image("Rash photo", "rash.png", ImageFormat.Png);
                // The session from rows.SignIn is what the proxy sends with each call.
                var ecl = host.Client<IElectronicContentLibManager>(rows.SignIn(host));

                var documents = ecl.GetPatientDocumentSummary(rows.Person).Documents;
                // Joins every listed document into one string, so a second document would fail the
                // comparison, not just be ignored.
                Assert.Equal("Referral letter 2024-03-12 True", string.Join("|", documents.Select(d => d.Description + " " + d.EncounterDateTime.ToString("yyyy-MM-dd") + " " + d.ViewAllowed)));
                Assert.Equal(letter, documents.Single().Id);
                var images = ecl.GetPatientImageSummary(rows.Person);
                Assert.True(images.ViewAllowed);
                Assert.Equal(photo + " Rash photo", string.Join("|", images.Images.Select(i => i.Id + " " + i.Description)));
                // The combined summary holds both kinds; each item is labelled by its repository
                // and sorted so the order of the service does not matter.
                Assert.Equal(new[] { "Document Referral letter", "Image Rash photo" },
                    ecl.GetPatientECLSummary(rows.Person).Items.Select(i => (i.ItemType == GalraNo.Contract.Vault.DocumentRepository.Document ? "Document " : "Image ") + i.Description).OrderBy(i => i));
                var settings = ecl.GetSettings(rows.Person);
                // One EHR document and one EHR image are expected, and no scanned document, since
                // none was added.
                Assert.Equal("1 1 0", settings.EhrDocumentsCount + " " + settings.EhrImagesCount + " " + settings.IcsDocumentsCount);
            }
        }

        /// <summary>
        /// A user without the view permissions sees the document listed but not viewable and no images,
        /// and gets no page of a scanned document through the combined item call;
        /// asking for the page of an image the patient does not have fails.
        /// </summary>
        [Fact]
        public void WithoutViewPermissionNothingIsShown()
        {
            // mayView false seeds a user without the view permissions, and the content stays the
            // same as in the test above.
            using (var db = new TestDatabase())
            using (var rows = new DocumentRows(db, mayView: false))
            using (var host = new TestHost(typeof(UserSecurityManager), typeof(ElectronicContentLibManager)))
            {
                rows.Document("Referral letter", "letter.rtf", "RTF");
                rows.Image("Rash photo", "rash.png", ImageFormat.Png);
                // Adds a one-page scan so the combined page call has a scanned item to refuse.
                Guid scan = rows.Scan(100);
                var ecl = host.Client<IElectronicContentLibManager>(rows.SignIn(host));

                Assert.False(ecl.GetPatientDocumentSummary(rows.Person).Documents.Single().ViewAllowed);
                var images = ecl.GetPatientImageSummary(rows.Person);
                Assert.False(images.ViewAllowed);
                // Without permission the images list is null, not merely empty.
                Assert.Null(images.Images);
                // Asks through the combined item call, with the Ics repository and page 1.
                var scanPage = ecl.GetECLItemPageDetail(rows.Person, scan, GalraNo.Contract.Vault.DocumentRepository.Ics, 1);
                Assert.False(scanPage.ViewAllowed);
                // The refusal comes back as a result with no bytes instead of a fault.
                Assert.Null(scanPage.FileBytes);
                // An image id the patient does not have is expected to fail as a SOAP fault
                // carrying an XML detail.
                Assert.Throws<FaultException<System.Xml.XmlElement>>(() => ecl.GetImagePageDetail(rows.Person, Guid.NewGuid(), 1));
            }
        }

        /// <summary>The page of a stored picture comes back as that picture, rendered as a JPEG for the phone.</summary>
        [Fact]
        public void ImagePageIsTheStoredPicture()
        {
            using (var db = new TestDatabase())
            using (var rows = new DocumentRows(db))
            using (var host = new TestHost(typeof(UserSecurityManager), typeof(ElectronicContentLibManager)))
            {
                Guid photo = rows.Image("Rash photo", "rash.png", ImageFormat.Png);
                var ecl = host.Client<IElectronicContentLibManager>(rows.SignIn(host));

                // Page numbers start at 1.
                var page = ecl.GetImagePageDetail(rows.Person, photo, 1);

                Assert.Equal("1 of 1", page.CurrentPage + " of " + page.TotalPages);
                using (var bitmap = new Bitmap(new MemoryStream(page.FileBytes)))
                {
                    Assert.Equal(ImageFormat.Jpeg.Guid, bitmap.RawFormat.Guid);
                    // The picture made by rows.Image without sizes is expected back at 120 by 80,
                    // unscaled.
                    Assert.Equal(new Size(120, 80), bitmap.Size);
                    Color left = bitmap.GetPixel(20, 40), right = bitmap.GetPixel(100, 40);
                    // The thresholds are loose because JPEG is lossy: the left sample must stay
                    // mostly blue and the right mostly red, not keep exact colours.
                    Assert.True(left.B > 200 && left.R < 60, "left " + left);
                    Assert.True(right.R > 200 && right.B < 60, "right " + right);
                }
            }
        }
    
        /// <summary>A photo wider than a letter page comes back whole, scaled down to the page's width.</summary>
        [Fact]
        public void WidePhotoPageIsScaledToALetterPage()
        {
            using (var db = new TestDatabase())
            using (var rows = new DocumentRows(db))
            using (var host = new TestHost(typeof(UserSecurityManager), typeof(ElectronicContentLibManager)))
            {
                // The last two arguments give the picture's width and height, here 1632 by 400.
                Guid photo = rows.Image("Rash photo", "rash.png", ImageFormat.Png, 1632, 400);
                // Draws seeded noise of the same size, so every run writes identical pixels.
                using (var grain = new Bitmap(1632, 400))
                {
                    var random = new Random(1);
                    for (int x = 0; x < grain.Width; x++)
                        for (int y = 0; y < grain.Height; y++)
                            grain.SetPixel(x, y, Color.FromArgb(random.Next(256), random.Next(256), random.Next(256)));
                    // Writes the noise into the pages folder under the file name given to
                    // rows.Image.
                    grain.Save(Path.Combine(rows.Folder, "pages", "rash.png"), ImageFormat.Png);
                }
                var ecl = host.Client<IElectronicContentLibManager>(rows.SignIn(host));

                using (var bitmap = new Bitmap(new MemoryStream(ecl.GetImagePageDetail(rows.Person, photo, 1).FileBytes)))
                {
                    // 1632 scaled to 816 halves the width, and the height follows at the same
                    // ratio: 400 becomes 200.
                    Assert.Equal(new Size(816, 200), bitmap.Size);
                }
            }
        }

        /// <summary>The first page of a stored RTF letter comes back as a picture of the page, through the PDF converter.</summary>
        [Fact]
        public void DocumentPageIsTheStoredLetter()
        {
            using (var db = new TestDatabase())
            using (var rows = new DocumentRows(db))
            using (var host = new TestHost(typeof(UserSecurityManager), typeof(ElectronicContentLibManager)))
            {
                // A minimal two-paragraph RTF letter, written before Document registers it under
                // the same file name.
                File.WriteAllText(Path.Combine(rows.Folder, "pages", "letter.rtf"), @"{\rtf1\ansi Dear Dr Stone,\par please see Ada Lee.\par}");
                Guid letter = rows.Document("Referral letter", "letter.rtf", "RTF");
                var ecl = host.Client<IElectronicContentLibManager>(rows.SignIn(host));

                var page = ecl.GetDocumentPageDetail(rows.Person, letter, 1);

                // The one-paragraph letter is expected to fit on one page, and faxing is allowed
                // for the signed-in user.
                Assert.Equal("1 of 1 True", page.CurrentPage + " of " + page.TotalPages + " " + page.FaxAllowed);
                using (var bitmap = new Bitmap(new MemoryStream(page.FileBytes)))
                {
                    // A portrait shape, taller than wide, is what shows that a page was rendered,
                    // not a picture of the text alone.
                    Assert.True(bitmap.Height > bitmap.Width, "a letter page, " + bitmap.Size);
                    // Looks for at least one dark pixel in the top third of the left half, where
                    // the letter's first lines are expected.
                    Assert.Contains(Enumerable.Range(0, bitmap.Height / 3).SelectMany(y => Enumerable.Range(0, bitmap.Width / 2).Select(x => bitmap.GetPixel(x, y))), c => c.GetBrightness() < 0.3f);
                }
            }
        }

        /// <summary>Signing an RTF letter right after viewing its page appends the signature line to the stored letter; a second signing is refused.</summary>
        [Fact]
        public void SignedLetterHoldsTheSignatureOnce()
        {
            using (var db = new TestDatabase())
            using (var rows = new DocumentRows(db))
            using (var host = new TestHost(typeof(UserSecurityManager), typeof(ElectronicContentLibManager)))
            {
                // The path is kept so the letter can be reread after signing, which must change
                // the stored file itself.
                string file = Path.Combine(rows.Folder, "pages", "letter.rtf");
                File.WriteAllText(file, @"{\rtf1\ansi Dear Dr Stone,\par please see Ada Lee.\par}");
                Guid letter = rows.Document("Referral letter", "letter.rtf", "RTF");
                var ecl = host.Client<IElectronicContentLibManager>(rows.SignIn(host));
                // The page is viewed before signing, as the scenario describes; one page also
                // confirms the letter converts.
                Assert.Equal(1, ecl.GetDocumentPageDetail(rows.Person, letter, 1).TotalPages);

                // Signs as rows.Provider; the expected text says the signature is on that
                // provider's behalf.
                var signed = ecl.CreateEmrDocumentSignatureAnnotation(rows.Provider, letter);

                Assert.True(signed.Successful, signed.ErrorMessage);
                Assert.Contains("on behalf of Stone, Ray", File.ReadAllText(file));
                // The second call returns its refusal as an error message, not as a fault.
                Assert.Equal("The document has been signed already. Cannot sign this document more than once.", ecl.CreateEmrDocumentSignatureAnnotation(rows.Provider, letter).ErrorMessage);
            }
        }

        /// <summary>A provider signing his own letter signs it in his name alone, with no "on behalf of".</summary>
        [Fact]
        public void LetterSignedByItsOwnProviderIsNotOnBehalfOfAnother()
        {
            using (var db = new TestDatabase())
            using (var rows = new DocumentRows(db))
            using (var host = new TestHost(typeof(UserSecurityManager), typeof(ElectronicContentLibManager)))
            {
                Guid ann = Guid.NewGuid();
                // A second provider is inserted and ListCache refreshed, so the manager can find
                // the new row in its cached provider list.
                db.Execute("INSERT INTO provider_mstr (provider_id, first_name, last_name) VALUES (@id, 'ann', 'Test')", "@id", ann);
                GalraNo.iFX.Cache.ListCache.Refresh();
                string file = Path.Combine(rows.Folder, "pages", "letter.rtf");
                File.WriteAllText(file, @"{\rtf1\ansi Dear Dr Stone,\par please see Ada Lee.\par}");
                Guid letter = rows.Document("Referral letter", "letter.rtf", "RTF");
                var ecl = host.Client<IElectronicContentLibManager>(rows.SignIn(host));

                // Signing as this provider is expected to write "Signed by " with no "on behalf
                // of".
                Assert.True(ecl.CreateEmrDocumentSignatureAnnotation(ann, letter).Successful);
                Assert.Contains("Signed by ", File.ReadAllText(file));
                Assert.DoesNotContain("on behalf of", File.ReadAllText(file));
            }
        }

        /// <summary>
        /// A scanned document is listed with its page count, and its second page is the second TIFF file
        /// stored; signing its first page stores the signature with that page, which then shows it in red.
        /// </summary>
        [Fact]
        public void ScannedPageIsTheStoredTiffPage()
        {
            using (var db = new TestDatabase())
            using (var rows = new DocumentRows(db))
            using (var host = new TestHost(typeof(UserSecurityManager), typeof(ElectronicContentLibManager)))
            {
                // The two numbers give two stored pages of 100 and 140 pixels wide.
                Guid scan = rows.Scan(100, 140);
                var ecl = host.Client<IElectronicContentLibManager>(rows.SignIn(host));

                var listed = Assert.Single(ecl.GetPatientIcsSummary(rows.Person).IcsImages);
                // TotalPages of 2 matches the two widths passed to rows.Scan.
                Assert.Equal(scan + " Lab report 2", listed.Id + " " + listed.Description + " " + listed.TotalPages);
                using (var bitmap = new Bitmap(new MemoryStream(ecl.GetIcsPageDetail(rows.Person, scan, 2).FileBytes)))
                {
                    // Page 2 is the 140 pixel page, so the page number selects the stored file in
                    // order.
                    Assert.Equal(new Size(140, 80), bitmap.Size);
                    Color right = bitmap.GetPixel(120, 40);
                    Assert.True(right.R > 200 && right.B < 60, "right " + right);
                }

                // The signature is tied to page one through PageOneId taken from the summary.
                ecl.CreateIcsImageSignatureAnnotation(rows.Person, scan, listed.PageOneId, rows.Provider);

                using (DatabaseClient client = db.Client())
                {
                    // The count comes back as a value that must be cast before reading it as an
                    // int; exactly one annotation row is expected for the page.
                    Assert.Equal(1, ((GalraNo.Core.NGValue)client.ExecuteSmartValue("SELECT COUNT(*) FROM ics_annotation WHERE document_id = @d AND page_id = @p",
                        new SmartParam("@d", scan), new SmartParam("@p", listed.PageOneId))).GetInt32());
                }
                using (var bitmap = new Bitmap(new MemoryStream(ecl.GetIcsPageDetail(rows.Person, scan, 1).FileBytes)))
                {
                    // A strongly red pixel in the top-left area of page one shows the signature
                    // burnt into the returned picture.
                    Assert.Contains(Enumerable.Range(10, 40).SelectMany(x => Enumerable.Range(5, 70).Select(y => bitmap.GetPixel(x, y))), c => c.R > 200 && c.G < 80 && c.B < 80);
                }
            }
        }

        /// <summary>
        /// Signing a picture on behalf of Dr Stone stores the signature with the image (preference type
        /// 1000), placed in the picture's lower left; the page then shows it there burnt in, in red on the blue.
        /// </summary>
        [Fact]
        public void SignedImageKeepsTheSignatureAndShowsIt()
        {
            using (var db = new TestDatabase())
            using (var rows = new DocumentRows(db))
            using (var host = new TestHost(typeof(UserSecurityManager), typeof(ElectronicContentLibManager)))
            {
                // A 400 by 300 picture, large enough to tell its lower and upper parts apart.
                Guid photo = rows.Image("Rash photo", "rash.png", ImageFormat.Png, 400, 300);
                var ecl = host.Client<IElectronicContentLibManager>(rows.SignIn(host));

                ecl.CreateEmrImageSignatureAnnotation(rows.Person, rows.Provider, photo);

                using (DatabaseClient client = db.Client())
                using (var stored = new SmartDataTable("SELECT item_id, preference_type, preference FROM imaging_preferences", client))
                {
                    SmartRow row = stored.Single();
                    Assert.Equal(photo, new Guid(row["item_id"].GetString()));
                    Assert.Equal(1000, row["preference_type"].GetInt32());
                    // The preference is one semicolon-separated string; the test reads fields 0,
                    // 1, 4 and 5.
                    string[] fields = row["preference"].GetString().Split(';');
                    // Fields 0 and 1 put the signature at 10 and 225, in the lowest quarter of the
                    // 300 pixel tall picture.
                    Assert.Equal("10 225 0", fields[0] + " " + fields[1] + " " + fields[4]);
                    Assert.StartsWith("Signed by ", fields[5]);
                    Assert.EndsWith(" on behalf of Stone, Ray", fields[5]);
                }
                using (var page = new Bitmap(new MemoryStream(ecl.GetImagePageDetail(rows.Person, photo, 1).FileBytes)))
                {
                    // Red is expected in the band from 230 to 289 just below where the signature
                    // starts, and none in the band from 10 to 69 at the top.
                    Assert.Contains(Enumerable.Range(10, 150).SelectMany(x => Enumerable.Range(230, 60).Select(y => page.GetPixel(x, y))), c => c.R > 200 && c.G < 80 && c.B < 80);
                    Assert.DoesNotContain(Enumerable.Range(10, 150).SelectMany(x => Enumerable.Range(10, 60).Select(y => page.GetPixel(x, y))), c => c.R > 200 && c.G < 80 && c.B < 80);
                }
            }
        }

        /// <summary>
        /// Faxing a picture queues one PDF of its pages for the fax server and a pending fax_result row
        /// of the image, and the next confirmation messages report the fax once.
        /// </summary>
        [Fact]
        public void FaxedImageIsQueuedForTheFaxServer()
        {
            using (var db = new TestDatabase())
            using (var rows = new DocumentRows(db))
            using (var host = new TestHost(typeof(UserSecurityManager), typeof(ElectronicContentLibManager)))
            {
                // The queue folder is created inside rows.Folder, so disposing the rows also
                // removes it.
                string queue = Directory.CreateDirectory(Path.Combine(rows.Folder, "queue")).FullName;
                db.Execute("INSERT INTO preferences (preference_id, preference_name) VALUES (1, 'FaxPrintOutputLocation'), (2, 'SENTITEMS')");
                // A user id of -1 makes the preference apply to any user, and the cache refresh
                // after it lets the manager read both values.
                db.Execute("INSERT INTO preference_list (preference_id, user_id, preference_value) VALUES (1, -1, @queue), (2, -1, @queue)", "@queue", queue);
                GalraNo.iFX.Cache.PreferenceCache.Refresh(true);
                Guid photo = rows.Image("Rash photo", "rash.png", ImageFormat.Png);
                var ecl = host.Client<IElectronicContentLibManager>(rows.SignIn(host));
                var listing = new PatientImageListing { Id = photo, PersonId = rows.Person, EncounterId = rows.Encounter, Description = "Rash photo" };

                // The page detail only supplies the page count of one; the listing identifies the
                // patient, the encounter and the description.
                ecl.FaxImage(photo, new PatientImagePageDetail { TotalPages = 1 }, new FaxDetails { DestinationFaxNo = "2015550199", PharmacyChiefName = "Pat Moss" }, listing);

                using (DatabaseClient client = db.Client())
                using (var faxes = new SmartDataTable("SELECT fax_result_id, fax_status, to_fax, doc_type, doc_id FROM fax_result", client))
                {
                    SmartRow row = faxes.Single();
                    // Columns are read as strings and joined, so status, number, type and id are
                    // checked in one comparison.
                    Assert.Equal("Pending 2015550199 ImageMasterTable " + photo, string.Join(" ", new[] { "fax_status", "to_fax", "doc_type", "doc_id" }.Select(c => row[c].GetString())));
                    // Searches all of rows.Folder for a PDF whose name ends with the fax_result
                    // id, and expects exactly one.
                    string pdf = Directory.GetFiles(rows.Folder, "*" + row["fax_result_id"].GetString() + ".pdf", SearchOption.AllDirectories).Single();
                    // A PDF file starts with the five ASCII bytes "%PDF-".
                    Assert.StartsWith("%PDF-", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(pdf), 0, 5));
                }
                // The confirmation names the image fax action and the image id.
                ConfirmationMessage confirmed = Assert.Single(ecl.GetConfirmationMessages());
                Assert.Equal(ConfirmationAction.ImageFaxSuccess + " " + photo, confirmed.ConfirmationAction + " " + confirmed.ItemId);
                // A second read returns null, so reading the confirmations clears them and the fax
                // is reported only once.
                Assert.Null(ecl.GetConfirmationMessages());
            }
        }

        /// <summary>
        /// Faxing a letter fetches it through the in-process file mover service and queues the letter
        /// itself with a pending fax_result row of the document.
        /// </summary>
        [Fact]
        public void FaxedLetterIsQueuedForTheFaxServer()
        {
            using (var db = new TestDatabase())
            using (var rows = new DocumentRows(db))
            using (var host = new TestHost(typeof(UserSecurityManager), typeof(ElectronicContentLibManager)))
            {
                string queue = Directory.CreateDirectory(Path.Combine(rows.Folder, "queue")).FullName;
                // Only the output location is set here; the image fax test also sets the sent
                // items location.
                db.Execute("INSERT INTO preferences (preference_id, preference_name) VALUES (1, 'FaxPrintOutputLocation')");
                db.Execute("INSERT INTO preference_list (preference_id, user_id, preference_value) VALUES (1, -1, @queue)", "@queue", queue);
                GalraNo.iFX.Cache.PreferenceCache.Refresh(true);
                File.WriteAllText(Path.Combine(rows.Folder, "pages", "letter.rtf"), @"{\rtf1\ansi Dear Dr Stone,\par please see Ada Lee.\par}");
                Guid letter = rows.Document("Referral letter", "letter.rtf", "RTF");
                var ecl = host.Client<IElectronicContentLibManager>(rows.SignIn(host));
                var listing = new PatientDocumentListing { Id = letter, PersonId = rows.Person, EncounterId = rows.Encounter, Description = "Referral letter" };

                ecl.FaxDocument(letter, new PatientDocumentPageDetail { TotalPages = 1 }, new FaxDetails { DestinationFaxNo = "2015550199", PharmacyChiefName = "Pat Moss" }, listing);

                using (DatabaseClient client = db.Client())
                using (var faxes = new SmartDataTable("SELECT fax_result_id, fax_status, doc_type, doc_id FROM fax_result", client))
                {
                    SmartRow row = faxes.Single();
                    Assert.Equal("Pending DMRMasterTable " + letter, string.Join(" ", new[] { "fax_status", "doc_type", "doc_id" }.Select(c => row[c].GetString())));
                    // The queued file is named by the fax_result id with an ".RTF" extension and
                    // still holds the letter's own text.
                    Assert.Contains("please see Ada Lee", File.ReadAllText(Path.Combine(queue, row["fax_result_id"].GetString() + ".RTF")));
                }
                // A letter fax is confirmed with the plain fax action, unlike the image fax
                // action.
                Assert.Equal(ConfirmationAction.FaxSuccess, Assert.Single(ecl.GetConfirmationMessages()).ConfirmationAction);
            }
        }
    }
}
