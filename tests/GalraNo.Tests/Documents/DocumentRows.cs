using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using GalraNo.Engine.ImageProcessor;
using GalraNo.iFX.Cache;
using GalraNo.Tests.Data;
using GalraNo.Tests.Host;

namespace GalraNo.Tests.Documents
{
    /// <summary>
    /// Rows the document tests insert: enterprise 00001, practice 0001, user 7 "ann" (Ann Test),
    /// patient Ada Lee with one encounter, her files under a fresh folder (Folder, subfolder pages).
    /// </summary>
    internal sealed class DocumentRows : IDisposable
    {
        public const string Enterprise = "00001", Practice = "0001";

        public readonly Guid Person = Guid.NewGuid(), Encounter = Guid.NewGuid(), Provider = Guid.NewGuid();

        public readonly string Folder = Path.Combine(Path.GetTempPath(), "galrano-docs-" + Guid.NewGuid().ToString("N"));

        private readonly TestDatabase db;

        /// <summary>The image format filters MobileHost registers at its start.</summary>
        static DocumentRows()
        {
            ImageProcessor.InitFormats();
        }

        /// <summary>
        /// Ann may view everything at permission positions 0-699 (images at 4, documents at 662-664) and,
        /// when allowed, fax documents (operation 42) and images (675); Dr Ray Stone signs off.
        /// </summary>
        public DocumentRows(TestDatabase db, bool mayView = true)
        {
            this.db = db;
            Directory.CreateDirectory(Path.Combine(Folder, "pages"));
            db.Execute("INSERT INTO group_perms (group_id, seq_no, info) VALUES (7, 0, @view), (7, 1, ''), (7, 2, @operations)",
                "@view", new string(mayView ? 'V' : '0', 700), "@operations", new string('0', 42) + "1" + new string('0', 632) + "1");
            TestHost.AddUser(db, 7, "ann", "pw", Practice);
            db.Execute("INSERT INTO person (person_id, enterprise_id, first_name, last_name, date_of_birth, sex) VALUES (@id, @e, 'Ada', 'Lee', '19800101', 'F')",
                "@id", Person, "@e", Enterprise);
            db.Execute("INSERT INTO patient_encounter (enc_id, enterprise_id, practice_id, person_id, enc_nbr, enc_timestamp, enc_timestamp_tz) VALUES (@id, @e, @p, @person, 1, '2024-03-12 09:30:00', 0)",
                "@id", Encounter, "@e", Enterprise, "@p", Practice, "@person", Person);
            db.Execute("INSERT INTO provider_mstr (provider_id, first_name, last_name) VALUES (@id, 'Ray', 'Stone')", "@id", Provider);
            db.Execute("INSERT INTO system_information (item_name, item_value) VALUES ('DocumentStorageType', '0'), ('EHR_Doc_Storage_Option', '0')");
            ListCache.Refresh();
            PreferenceCache.Refresh(true);
        }

        public string SignIn(TestHost host)
        {
            return host.SignIn("ann", "pw", Enterprise, Practice);
        }

        /// <summary>A document of the encounter kept as a file in Folder/pages.</summary>
        public Guid Document(string description, string file, string format)
        {
            Guid id = Guid.NewGuid();
            db.Execute("INSERT INTO patient_documents (enterprise_id, practice_id, person_id, enc_id, document_id, document_desc, document_file, file_format, app_created_by, location, sub_location) " +
                "VALUES (@e, @p, @person, @enc, @id, @desc, @file, @format, 'EMR', @folder, 'pages')",
                "@e", Enterprise, "@p", Practice, "@person", Person, "@enc", Encounter, "@id", id, "@desc", description, "@file", file, "@format", format, "@folder", Folder);
            return id;
        }

        /// <summary>An image of the encounter: a picture, left half blue and right half red, saved in Folder/pages in the given format.</summary>
        public Guid Image(string description, string file, ImageFormat format, int width = 120, int height = 80)
        {
            Draw(file, format, width, height);
            Guid id = Guid.NewGuid();
            db.Execute("INSERT INTO patient_images (enterprise_id, practice_id, person_id, enc_id, image_id, image_desc, image_file, location, sub_location) " +
                "VALUES (@e, @p, @person, @enc, @id, @desc, @file, @folder, 'pages')",
                "@e", Enterprise, "@p", Practice, "@person", Person, "@enc", Encounter, "@id", id, "@desc", description, "@file", file, "@folder", Folder);
            return id;
        }

        /// <summary>
        /// A scanned (ICS) document of the "Lab report" type indexed to the encounter, one TIFF file a page
        /// (the pictures of Image, of the given widths, 80 high).
        /// </summary>
        public Guid Scan(params int[] pageWidths)
        {
            Guid id = Guid.NewGuid(), type = Guid.NewGuid();
            db.Execute("INSERT INTO doc_type_mstr (doc_type_id, description) VALUES (@t, 'Lab report')", "@t", type);
            db.Execute("INSERT INTO document (document_id, enterprise_id, practice_id, doc_type_id, doc_number, delete_ind, create_timestamp, create_timestamp_tz) VALUES (@id, @e, @p, @t, '1', 'N', '2024-03-12 10:00:00', 0)",
                "@id", id, "@e", Enterprise, "@p", Practice, "@t", type);
            db.Execute("INSERT INTO index_value (document_id, enc_id, person_id) VALUES (@id, @enc, @person)", "@id", id, "@enc", Encounter, "@person", Person);
            for (int i = 1; i <= pageWidths.Length; i++)
            {
                string file = "scan" + i + ".tif";
                Draw(file, ImageFormat.Tiff, pageWidths[i - 1], 80);
                db.Execute("INSERT INTO page (page_id, document_id, sequence_nbr, location, sub_location, file_name, delete_ind, create_timestamp, create_timestamp_tz) VALUES (@page, @id, @n, @folder, 'pages', @file, 'N', '2024-03-12 10:00:00', 0)",
                    "@page", Guid.NewGuid(), "@id", id, "@n", i, "@folder", Folder, "@file", file);
            }
            return id;
        }

        private void Draw(string file, ImageFormat format, int width, int height)
        {
            using (var bitmap = new Bitmap(width, height))
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.FillRectangle(Brushes.Blue, 0, 0, width / 2, height);
                g.FillRectangle(Brushes.Red, width / 2, 0, width - width / 2, height);
                bitmap.Save(Path.Combine(Folder, "pages", file), format);
            }
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }
}
