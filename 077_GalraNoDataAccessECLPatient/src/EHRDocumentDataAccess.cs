/*
 * Stores and retrieves patient EHR documents, either as files in a folder or as binary rows in a
 * database table, depending on a system preference where '1' means database. SaveEHRDocument picks
 * a target with GetStorageLocation and writes the bytes through StoreFile. It then inserts the
 * metadata row into patient_documents and one view_history row per matching category.
 * GetEHRDocument reads that metadata row back and rebuilds a FileProperty that says where the
 * content lives. Each step opens its own DatabaseClient, and content is written before metadata,
 * so if StoreFile throws, no patient_documents row is inserted.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.ServiceModel;
using GalraNo.Contract.ElectronicContentLib;
using GalraNo.Core;
using GalraNo.Data;
using GalraNo.DataAccess.ECLPatient.StorageLocations;
using GalraNo.iFX.Cache;
using GalraNo.iFX.Core;
using RenvoVo.Server;
using Settings = GalraNo.iFX.Core.Settings;

namespace GalraNo.DataAccess.ECLPatient
{
    [IxlaTra]
    [InProcServiceBehavior]
    public class EHRDocumentDataAccess : InProcServiceBase, IEHRDocumentDataAccess
    {
        [OperationBehavior(TransactionScopeRequired = false)]
        public FileProperty GetEHRDocument(Guid documentId)
        {
            // An empty Guid is rejected before any database access; a non-empty id with no
            // matching row instead returns null.
            if (documentId == Guid.Empty)
            {
                throw new ArgumentException("Invalid Document ID");
            }
            FileProperty result = null;
            using (var db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            using (SmartDataTable dt = new SmartDataTable("SELECT d.document_id, d.document_file, d.location, d.sub_location, d.file_format FROM patient_documents d WHERE d.document_id = @documentId",
                db, new SmartParam("@documentId", documentId)))
            {
                // When no row matches, result stays null, and that null is what callers receive
                // for a missing document.
                if (dt.Count > 0)
                {
                    result = new FileProperty();
                    SmartRow row = dt[0];
                    // The storage type comes from the current system preference, not from the
                    // stored row, so it reflects the setting at read time; First() throws if the
                    // System group is empty.
                    var storageType = PreferenceCache.Groups.System.First().Preference<char>(SystemInformationKey.DocumentStorageType);
                    result.StorageType = storageType == '1' ? StorageType.Database : StorageType.FileSystem;
                    result.Id = documentId;
                    result.FileName = row["document_file"].GetString();
                    if (result.StorageType == StorageType.FileSystem)
                    {
                        result.Location = row["location"].GetString();
                        result.SubLocation = row["sub_location"].GetString();
                        // A row with no sub_location falls back to the universal database path as
                        // its folder, as GetFileSystemStorageLocation does when the practice
                        // location is disabled.
                        if (string.IsNullOrEmpty(result.SubLocation))
                        {
                            result.Location = PreferenceHelper.GetUniversalPreference<string>(string.Empty, UniversalPreferenceKey.DatabasePath);
                        }
                    }
                    else
                    {
                        // For database storage only the remote server preference is returned as
                        // Dsn, and the location columns are ignored; an empty Dsn means StoreFile
                        // put the binary in the main database.
                        result.Dsn = PreferenceHelper.GetUniversalPreference<string>(string.Empty, UniversalPreferenceKey.RemoteServer);
                    }
                    result.FileFormat = row["file_format"].GetString();
                }
            }
            return result;
        }

        /// <summary>
        /// Content is stored first and metadata second, so if StoreFile throws, UpdateDatabase
        /// never runs. The returned object is the one StoreFile filled in, so for file storage it
        /// also carries Id, FileName and FileSize.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public FileProperty SaveEHRDocument(PatientDocument patientDocument, MemoryStream ehrDocument)
        {
            FileProperty storageLocation = GetStorageLocation();
            // Only an enabled practice location, which supplies SubLocation, overrides the
            // caller's Location and SubLocation; for database storage or the fallback path, the
            // caller's values are stored unchanged.
            if (!string.IsNullOrEmpty(storageLocation.SubLocation))
            {
                patientDocument.Location = storageLocation.Location;
                patientDocument.SubLocation = storageLocation.SubLocation;
            }

            StoreFile(storageLocation, patientDocument, ehrDocument);
            UpdateDatabase(patientDocument);

            return storageLocation;
        }

        public FileProperty GetStorageLocation()
        {
            // Any preference value other than '1' selects file storage.
            if (DocumentIsStoredToDatabase() == false)
            {
                return GetFileSystemStorageLocation();
            }
            return GetDatabaseStorageLocation();
        }

        private static bool DocumentIsStoredToDatabase()
        {
            var storageType = PreferenceCache.Groups.System.First().Preference<char>(SystemInformationKey.DocumentStorageType);
            return storageType == '1';
        }

        private static FileProperty GetDatabaseStorageLocation()
        {
            FileProperty result = new FileProperty()
            {
                StorageType = StorageType.Database,
                Dsn = PreferenceHelper.GetUniversalPreference<string>(string.Empty, UniversalPreferenceKey.RemoteServer)
            };
            return result;
        }

        private FileProperty GetFileSystemStorageLocation()
        {
            FileProperty result = new FileProperty { StorageType = StorageType.FileSystem };
            // Location and SubLocation are copied only from an enabled practice record; otherwise
            // only Location is set, to the universal database path, and SubLocation stays empty.
            DocumentStorageLocation documentStorageLocation = GetDocumentStorageLocationForCurrentPractice();
            if (documentStorageLocation.Enabled)
            {
                result.Location = documentStorageLocation.Location;
                result.SubLocation = documentStorageLocation.SubLocation;
            }
            else
            {
                result.Location = PreferenceHelper.GetUniversalPreference<string>(string.Empty, UniversalPreferenceKey.DatabasePath);
            }
            return result;
        }

        private DocumentStorageLocation GetDocumentStorageLocationForCurrentPractice()
        {
            using (var db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                // The practice comes from the session, so identical saves by users of different
                // practices can land in different folders.
                return DocumentStorageLocation.GetInstance(db, Session.PracticeId);
            }
        }

        private void StoreFile(FileProperty data, PatientDocument patientDocument, MemoryStream ehrDocument)
        {
            switch (data.StorageType)
            {
                case StorageType.FileSystem:
                    data.Id = patientDocument.DocumentId;
                    // save file to disk
                    if (!Directory.Exists(data.Location))
                    {
                        Directory.CreateDirectory(data.Location);
                    }
                    // Location and SubLocation are joined as plain strings before Path.Combine, so
                    // Location must end with a separator. For example, "docs\" + "p1\" gives
                    // "docs\p1\<id>.doc", while "docs" + "p1" gives a folder named "docsp1".
                    data.FileName = Path.Combine(data.Location + data.SubLocation, patientDocument.DocumentId + ".doc");
                    data.FileSize = ehrDocument.Length;
                    // This creates the nested Location+SubLocation folder; CreateDirectory does
                    // nothing when the folder already exists.
                    Directory.CreateDirectory(data.Location + data.SubLocation);
                    // FileMode.CreateNew throws IOException if a file for this document id already
                    // exists, so a document cannot be written to disk twice.
                    FileStream file = new FileStream(data.FileName, FileMode.CreateNew);
                    // The buffer from GetBuffer can be longer than the data, so only Length bytes
                    // are written. GetBuffer throws UnauthorizedAccessException if the
                    // MemoryStream wraps a caller array without a publicly visible buffer.
                    file.Write(ehrDocument.GetBuffer(), 0, (int)ehrDocument.Length);
                    file.Flush();
                    file.Close();
                    break;
                case StorageType.Database:
                    // get dsn credential
                    string dsn = string.Empty;
                    string password = string.Empty;
                    // A non-empty Dsn sends the binary to a separate server, reached with the user
                    // ID and password read from the main connection string.
                    if (!string.IsNullOrEmpty(data.Dsn))
                    {
                        var sqlBuilder = new SqlConnectionStringBuilder(Settings.MainDbConnectionString);
                        dsn = sqlBuilder.UserID;
                        password = sqlBuilder.Password;
                    }
                    using (var db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
                    {
                        // The timestamp comes from the main database server clock in the session
                        // time zone, even when the insert goes to the other server.
                        ServerDateTime saveDate = new ServerDateTime(db.TimeZoneDbHelper, db.TimeZoneDbHelper.ServerNow, Session.TimeZone);
                        // With no Dsn, the main connection itself runs the insert; otherwise a
                        // second client is opened with the credentials taken above.
                        using (var ehrDb = string.IsNullOrEmpty(data.Dsn) ? db : new DatabaseClient(InstanceMgr.ProcessInstance, data.Dsn, dsn, password))
                        {
                            // binaryid reuses DocumentId, which links this row to the
                            // patient_documents row; ToArray copies exactly Length bytes.
                            List<SmartParam> parameters = new List<SmartParam>
                            {
                                new SmartParam("@enterpriseId", patientDocument.EnterpriseId, ParameterDirection.Input),
                                new SmartParam("@practiceId", patientDocument.PracticeId, ParameterDirection.Input),
                                new SmartParam("@binaryId", patientDocument.DocumentId, ParameterDirection.Input),
                                new SmartParam("@binaryType", "WRD", ParameterDirection.Input),
                                new SmartParam("@binaryDescription", patientDocument.Description, ParameterDirection.Input),
                                new SmartParam("@createdBy", Session.UserId, ParameterDirection.Input),
                                new SmartParam("@modifiedBy", Session.UserId, ParameterDirection.Input),
                                new SmartParam("@createTimestamp", saveDate.ServerTime, ParameterDirection.Input),
                                new SmartParam("@modifyTimestamp", saveDate.ServerTime, ParameterDirection.Input),
                                new SmartParam("@binaryData", ehrDocument.ToArray(), ParameterDirection.Input)
                            };

                            ehrDb.ExecuteNonQuery("INSERT INTO binarydatadoc (enterprise_id, practice_id, binaryid, binarytype, binarydescription, created_by, modified_by, create_timestamp, modify_timestamp, binarydata)" +
                                " VALUES (@enterpriseId, @practiceId, @binaryId, @binaryType, @binaryDescription, @createdBy, @modifiedBy, @createTimestamp, @modifyTimestamp, @binaryData)",
                                parameters.ToArray());
                        }
                    }
                    break;
            }
        }

        private void UpdateDatabase(PatientDocument patientDocument)
        {
            using (var db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                ServerDateTime saveDate = new ServerDateTime(db.TimeZoneDbHelper, db.TimeZoneDbHelper.ServerNow, Session.TimeZone);

                // document_file is always DocumentId plus ".doc", the same name StoreFile writes,
                // and the "WRD" format matches binarytype; signoff_status is sent as a null typed
                // as SMALLINT.
                var parameters = new List<SmartParam>
                    {
                        new SmartParam("@enterpriseId", patientDocument.EnterpriseId, ParameterDirection.Input),
                        new SmartParam("@practiceId", patientDocument.PracticeId, ParameterDirection.Input),
                        new SmartParam("@encounterId", patientDocument.EncounterId, ParameterDirection.Input),
                        new SmartParam("@personId", patientDocument.PersonId, ParameterDirection.Input),
                        new SmartParam("@documentId", patientDocument.DocumentId, ParameterDirection.Input),
                        new SmartParam("@documentFile", patientDocument.DocumentId + ".doc", ParameterDirection.Input),
                        new SmartParam("@documentDesc", patientDocument.Description, ParameterDirection.Input),
                        new SmartParam("@fileFormat", "WRD", ParameterDirection.Input),
                        new SmartParam("@signoffStatus", null, DBCommand.DbDataTypes.SMALLINT, ParameterDirection.Input),
                        new SmartParam("@createdBy", Session.UserId, ParameterDirection.Input),
                        new SmartParam("@modifiedBy", Session.UserId, ParameterDirection.Input),
                        new SmartParam("@createTimestamp", saveDate.ServerTime, ParameterDirection.Input),
                        new SmartParam("@modifyTimestamp", saveDate.ServerTime, ParameterDirection.Input),
                        new SmartParam("@createTz", saveDate.ReferenceId, ParameterDirection.Input),
                        new SmartParam("@modifyTz", saveDate.ReferenceId, ParameterDirection.Input),
                        new SmartParam("@location", patientDocument.Location, DBCommand.DbDataTypes.CHAR, ParameterDirection.Input),
                        new SmartParam("@subLocation", patientDocument.SubLocation, DBCommand.DbDataTypes.CHAR, ParameterDirection.Input)
                    };

                // location and sub_location hold whatever SaveEHRDocument left on patientDocument,
                // and GetEHRDocument later reads them back.
                db.ExecuteNonQuery("INSERT INTO patient_documents (enterprise_id, practice_id, enc_id, person_id, document_id, document_file, document_desc, file_format, signoff_status, created_by, modified_by, create_timestamp, modify_timestamp, create_timestamp_tz, modify_timestamp_tz, location, sub_location) VALUES (@enterpriseId, @practiceId, @encounterId, @personId, @documentId, @documentFile, @documentDesc, @fileFormat, @signoffStatus, @createdBy, @modifiedBy, @createTimestamp, @modifyTimestamp, @createTz, @modifyTz, @location, @subLocation)",
                        parameters.ToArray());
            }

            // update view_history table
            UpdateViewHistory(patientDocument);
        }

        private void UpdateViewHistory(PatientDocument patientDocument)
        {
            // look up category ids
            IEnumerable<Guid> categoryIds = LookupCategoryIds(patientDocument.Categories);


            using (var db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                // One history row is written per resolved category; if there are no categories or
                // none match, nothing is inserted.
                foreach (Guid categoryId in categoryIds)
                {
                    // insert to the view history table
                    ServerDateTime saveDate = new ServerDateTime(db.TimeZoneDbHelper, db.TimeZoneDbHelper.ServerNow, Session.TimeZone);

                    // The always-false filter loads no rows but gives the table the view_history
                    // columns, so NewRow has the right schema and Update inserts only the added
                    // row.
                    SmartDataTable viewHistory = new SmartDataTable("SELECT * FROM view_history WHERE 1=2", db);
                    SmartRow historyRecord = viewHistory.NewRow();

                    historyRecord["enterprise_id"] = patientDocument.EnterpriseId.ToSmartValue();                
                    historyRecord["practice_id"] = patientDocument.PracticeId.ToSmartValue();
                    historyRecord["view_history_id"] = Guid.NewGuid().ToSmartValue();
                    historyRecord["enc_id"] = patientDocument.EncounterId.ToSmartValue();
                    historyRecord["cat_id"] = categoryId.ToSmartValue();
                    historyRecord["person_id"] = patientDocument.PersonId.ToSmartValue();
                    historyRecord["object_type"] = "D".ToSmartValue();
                    historyRecord["object_desc"] = patientDocument.Description.ToSmartValue();
                    historyRecord["object_id"] = patientDocument.Description.ToSmartValue();
                    // saveDate is recomputed on each pass, so the rows for several categories can
                    // carry slightly different times.
                    historyRecord["enc_timestamp"] = saveDate.ServerTime.ToSmartValue();
                    viewHistory.Add(historyRecord);

                    // update history records
                    viewHistory.Update();
                }
            }
        }

        /// <summary>
        /// One query runs per category name, and names that resolve to Guid.Empty are dropped.
        /// Duplicate names give duplicate ids and therefore duplicate history rows, and a null
        /// sequence makes Select throw ArgumentNullException.
        /// </summary>
        private static IEnumerable<Guid> LookupCategoryIds(IEnumerable<string> categories)
        {
            var result = new List<Guid>();
            using (var db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                // AddRange enumerates the query here, while db is still open; returning the lazy
                // Select instead would run the queries after the client is disposed.
                result.AddRange(categories
                    .Select(category => db.ExecuteSmartValue("select cat_id from view_categories_mstr where cat_desc = @category", new SmartParam("@category", category)).GetSysGuidSafe())
                    .Where(id => id != Guid.Empty));
            }

            return result;
        }
    }
}
