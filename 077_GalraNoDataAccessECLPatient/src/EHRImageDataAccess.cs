/*
 * Reads and writes patient image records in the main database for the ECL patient service.
 * GetEHRImage turns one patient_images row into a FileProperty whose storage fields depend on the
 * system document-storage preference. SetEHRImage first makes the description unique within the
 * encounter, then inserts the image row, then calls SetCatAssignMstr, which writes an assignment
 * row and a view_history row for each category. GetStorageLocation tells a caller where a new
 * image should go before it is stored. Each database step opens and disposes its own
 * DatabaseClient, and the operations are marked as not requiring a transaction scope.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.Text;
using GalraNo.Contract.ECL;
using GalraNo.Contract.ElectronicContentLib;
using GalraNo.Core;
using GalraNo.Data;
using GalraNo.iFX.Cache;
using GalraNo.iFX.Core;
using RenvoVo.Server;
using static GalraNo.Data.DBCommand;
using GalraNo.DataAccess.ECLPatient.StorageLocations;

namespace GalraNo.DataAccess.ECLPatient
{
    [IxlaTra]
    public class EHRImageDataAccess : InProcServiceBase, IEHRImageDataAccess
    {
        /// <summary>
        /// Returns null when no row matches the id. The storage type comes from the current system
        /// preference, not from the row, so the same row reads differently if that setting changes.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public FileProperty GetEHRImage(Guid imageId)
        {
            // Guid.Empty is rejected before any database work is done.
            if (imageId == Guid.Empty)
            {
                throw new ArgumentException("Invalid Image ID");
            }
            StringBuilder sbSQL = new StringBuilder();
            sbSQL.Append(" SELECT i.image_id, i.image_file, i.location, i.sub_location FROM patient_images i ");
            sbSQL.Append(" WHERE i.image_id = @imageId ");
            
            FileProperty fileInfo = null;

            using (DatabaseClient db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                // SmartDataTable runs the query when it is constructed, with the id bound as a
                // parameter rather than spliced into the SQL text.
                using (SmartDataTable dt = new SmartDataTable(sbSQL.ToString(), db, new SmartParam("@imageId", imageId)))
                {
                    if (dt.Count > 0)
                    {
                        // Only the first matching row is read.
                        SmartRow dr = dt[0];

                        fileInfo = new FileProperty();
                        char docStorageSetting = PreferenceCache.Groups.System.First().Preference<char>(SystemInformationKey.EHR_Doc_Storage_Option); //'1' => database, otherwise file system
                        fileInfo.StorageType = docStorageSetting == '1' ? StorageType.Database : StorageType.FileSystem;

                        fileInfo.Id = ((NGValue)dr["image_id"]).GetSysGuidSafe();
                        fileInfo.FileName = ((NGValue)dr["image_file"]).GetString();
                        // Only file-system storage fills Location, SubLocation and FileFormat.
                        if (fileInfo.StorageType == StorageType.FileSystem)
                        {
                            fileInfo.Location = ((NGValue)dr["location"]).GetString();
                            fileInfo.SubLocation = ((NGValue)dr["sub_location"]).GetString();
                            if (string.IsNullOrEmpty(fileInfo.SubLocation)) //if sublocation is empty fall back to the image share path for backward compatibility
                                fileInfo.Location = PreferenceHelper.GetUniversalPreference<string>(String.Empty, UniversalPreferenceKey.EhrImageSharePath);

                            // The format is the extension without its dot, upper-cased: a file
                            // name of scan.jpg gives JPG, and a name with no extension gives an
                            // empty string.
                            FileInfo fi = new FileInfo(Path.Combine(fileInfo.Location, fileInfo.FileName));
                            fileInfo.FileFormat = fi.Extension.TrimStart('.').ToUpper(); 
                        }
                        else
                        {
                            // Database storage leaves Location, SubLocation and FileFormat unset
                            // and supplies only the DSN from the universal preference.
                            fileInfo.Dsn = PreferenceHelper.GetUniversalPreference<string>(String.Empty, UniversalPreferenceKey.EhrImageDsn);
                        }
                    }
                }
            }
            return fileInfo;
        }

        [OperationBehavior(TransactionScopeRequired = false)]
        public bool SetEHRImage(StoreImageRequest storeImageRequest)
        {
            // The adjusted description is written back onto the request, so SetViewHistory later
            // stores this same value as object_desc.
            storeImageRequest.ImageDescription = CheckImageDescription(storeImageRequest.EncounterId, storeImageRequest.ImageDescription); 
            bool result = true;
            List<SmartParam> sqlParams = new List<SmartParam>();
            StringBuilder sbSQL = new StringBuilder();
            sbSQL.Append("INSERT INTO  patient_images ");
            sbSQL.Append("(enterprise_id, practice_id, person_id, enc_id, orig_image_file, image_desc, image_file, image_id, signoff_status, created_by, modified_by, create_timestamp, modify_timestamp, create_timestamp_tz, modify_timestamp_tz, location) ");
            sbSQL.Append("VALUES (@enterprise_id, @practice_id, @person_id, @enc_id, @orig_image_file, @image_desc, @image_file, @image_id, @signoff_status, @created_by, @modified_by, @create_timestamp, @modify_timestamp, @create_timestamp_tz, @modify_timestamp_tz, @location);");

            sqlParams.Add(new SmartParam("@enterprise_id", storeImageRequest.EnterpriseId, System.Data.ParameterDirection.Input));
            sqlParams.Add(new SmartParam("@practice_id", storeImageRequest.PracticeId, System.Data.ParameterDirection.Input));
            sqlParams.Add(new SmartParam("@person_id", storeImageRequest.personId, System.Data.ParameterDirection.Input));
            sqlParams.Add(new SmartParam("@enc_id", storeImageRequest.EncounterId, System.Data.ParameterDirection.Input));
            // Every image row gets the fixed original-file marker CAMERA_FILE and sign-off status
            // P. The same marker is used as object_name and object_id in the category tables.
            sqlParams.Add(new SmartParam("@orig_image_file", "CAMERA_FILE", System.Data.ParameterDirection.Input));
            sqlParams.Add(new SmartParam("@image_desc", storeImageRequest.ImageDescription, System.Data.ParameterDirection.Input));
            sqlParams.Add(new SmartParam("@image_file", storeImageRequest.FileName, System.Data.ParameterDirection.Input));
            // FileKey becomes the image_id, which is the key GetEHRImage looks up.
            sqlParams.Add(new SmartParam("@image_id", storeImageRequest.FileKey, System.Data.ParameterDirection.Input));
            sqlParams.Add(new SmartParam("@signoff_status", "P", ParameterDirection.Input));
            sqlParams.Add(new SmartParam("@created_by", storeImageRequest.CreatedBy, ParameterDirection.Input));
            sqlParams.Add(new SmartParam("@modified_by", storeImageRequest.CreatedBy, ParameterDirection.Input));
            // Create and modify times are read from DateTime.Now on this server in separate calls.
            // The time-zone columns come from the request.
            sqlParams.Add(new SmartParam("@create_timestamp", DateTime.Now, ParameterDirection.Input));
            sqlParams.Add(new SmartParam("@modify_timestamp", DateTime.Now, ParameterDirection.Input));
            sqlParams.Add(new SmartParam("@create_timestamp_tz", storeImageRequest.TimeZone, DbDataTypes.VarChar, ParameterDirection.Input));
            sqlParams.Add(new SmartParam("@modify_timestamp_tz", storeImageRequest.TimeZone, DbDataTypes.VarChar, ParameterDirection.Input));
            // BasePath is stored as location. sub_location is not in the column list, so unless
            // the table gives it a value, GetEHRImage falls back to the share path for this row.
            sqlParams.Add(new SmartParam("@location", storeImageRequest.BasePath, DbDataTypes.VarChar, ParameterDirection.Input));            
            using (DatabaseClient db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                // If this insert throws, the exception leaves the method before any category rows
                // are written.
                db.ExecuteNonQuery(sbSQL.ToString(), sqlParams.ToArray());
                StringBuilder traceStatement = new StringBuilder();
                traceStatement.AppendFormat("inserting FileKey '{0}' into patient_images", storeImageRequest.FileKey);
                Trace.WriteLine(traceStatement.ToString());
                result = true;
            }
            if (result)
            {
                result = SetCatAssignMstr(storeImageRequest);
            }
            return result;
        }
        /// <summary>
        /// Appends _1, _2 and so on to the description until no image in the same encounter already
        /// has it, with one count query per attempt. Example: if Scan and Scan_1 exist, pass 1
        /// finds Scan and tries Scan_1. Pass 2 finds Scan_1, cuts it back to Scan and tries Scan_2.
        /// Pass 3 finds nothing and returns Scan_2.
        /// </summary>
        string CheckImageDescription(Guid EncounterId, string ImageDescription)
        {
            string result = ImageDescription;
            int Iteration = 99;
            int count = 0;
            decimal dec = 0;
            while (true)
            {
                dec = 0;
                count++;
                string strsql = "SELECT count(image_desc) FROM patient_images WHERE enc_id = @enc_id AND image_desc = @image_desc";
                using (DatabaseClient db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
                {
                    // The scalar count comes back as a decimal, and any value above zero means the
                    // candidate is already taken.
                    dec = db.ExecuteScalar(strsql, new SmartParam("@enc_id", EncounterId), new SmartParam("@image_desc", ImageDescription));
                }
                // Once the 99th query has run, the loop stops and returns the current candidate
                // even if that candidate was found.
                if (dec <= 0 || count >= Iteration)
                {
                    break;
                }
                if (count > 1)
                {
                    // Cutting two characters and then trimming underscores removes the previous
                    // suffix for one- and two-digit counts: both Scan_9 and Scan_10 become Scan.
                    ImageDescription = ImageDescription.Substring(0, ImageDescription.Length - 2).TrimEnd('_');
                }
                ImageDescription = string.Format("{0}_{1}", ImageDescription, count.ToString());
            }
            result = ImageDescription;
            return result;
        }

        /// <summary>
        /// Writes one view_cat_assign_mstr row and one view_history row per category, each on its
        /// own connection. It returns true even when an assignment insert fails. An empty category
        /// list writes nothing, and a null list throws.
        /// </summary>
        public bool SetCatAssignMstr(StoreImageRequest storeImageRequest)
        {
            List<SmartParam> sqlParams = new List<SmartParam>();
            StringBuilder sbSQL = new StringBuilder();
            sbSQL.Append("INSERT INTO  view_cat_assign_mstr ");
            sbSQL.Append("(cat_id, object_type, object_name, create_timestamp, created_by, modify_timestamp, modified_by) ");
            sbSQL.Append("VALUES (@cat_id, @object_type, @object_name, @create_timestamp, @created_by, @modify_timestamp, @modified_by);");

            foreach (Guid cat in storeImageRequest.Categories)
            {
                // The same SQL text is reused for each category, so the parameter list is rebuilt
                // with the new cat_id.
                sqlParams.Clear();
                sqlParams.Add(new SmartParam("@cat_id", cat, System.Data.ParameterDirection.Input));
                sqlParams.Add(new SmartParam("@object_type", "I", System.Data.ParameterDirection.Input));
                sqlParams.Add(new SmartParam("@object_name", "CAMERA_FILE", System.Data.ParameterDirection.Input));
                sqlParams.Add(new SmartParam("@create_timestamp", DateTime.Now, ParameterDirection.Input));
                sqlParams.Add(new SmartParam("@created_by", storeImageRequest.CreatedBy, ParameterDirection.Input));
                sqlParams.Add(new SmartParam("@modify_timestamp", DateTime.Now, ParameterDirection.Input));
                sqlParams.Add(new SmartParam("@modified_by", storeImageRequest.CreatedBy, ParameterDirection.Input));
                try
                {
                    using (DatabaseClient db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
                    {

                        db.ExecuteNonQuery(sbSQL.ToString(), sqlParams.ToArray());
                        StringBuilder traceStatement = new StringBuilder();
                        traceStatement.AppendFormat("inserting category '{0}' into view_cat_assign_mstr", cat);
                        Trace.WriteLine(traceStatement.ToString());
                    }
                }
                catch (Exception)
                {
                    //skip if the category assignment already exists         
                }
                // SetViewHistory is called outside the try, so it runs even when the assignment
                // insert failed, and any exception it does not catch leaves SetEHRImage.
                SetViewHistory(storeImageRequest, cat);
            }

            return true;
        }

        /// <summary>
        /// Each call uses a fresh view_history_id, so repeated calls for one category add separate
        /// rows. Only SmartDBException is caught and turned into false.
        /// </summary>
        public bool SetViewHistory(StoreImageRequest storeImageRequest, Guid cat)
        {
            bool result = true;
            StringBuilder sbSQL = new StringBuilder();
            sbSQL.Append("INSERT INTO  view_history ");
            sbSQL.Append("(enterprise_id, practice_id, view_history_id, enc_id, person_id, cat_id, object_type, object_id, object_desc, enc_timestamp, enc_timestamp_tz) ");
            sbSQL.Append("VALUES (@enterprise_id, @practice_id, @view_history_id, @enc_id, @person_id, @cat_id, @object_type, @object_id, @object_desc, @enc_timestamp, @enc_timestamp_tz);");
            List<SmartParam> sqlParams = new List<SmartParam>();
            sqlParams.Add(new SmartParam("@enterprise_id", storeImageRequest.EnterpriseId, System.Data.ParameterDirection.Input));
            sqlParams.Add(new SmartParam("@practice_id", storeImageRequest.PracticeId, System.Data.ParameterDirection.Input));
            sqlParams.Add(new SmartParam("@view_history_id", Guid.NewGuid(), System.Data.ParameterDirection.Input));
            sqlParams.Add(new SmartParam("@enc_id", storeImageRequest.EncounterId, System.Data.ParameterDirection.Input));
            sqlParams.Add(new SmartParam("@person_id", storeImageRequest.personId, System.Data.ParameterDirection.Input));
            sqlParams.Add(new SmartParam("@cat_id", cat, System.Data.ParameterDirection.Input));
            sqlParams.Add(new SmartParam("@object_type", "I", System.Data.ParameterDirection.Input));
            sqlParams.Add(new SmartParam("@object_id", "CAMERA_FILE", System.Data.ParameterDirection.Input));
            sqlParams.Add(new SmartParam("@object_desc", storeImageRequest.ImageDescription, System.Data.ParameterDirection.Input));
            sqlParams.Add(new SmartParam("@enc_timestamp", DateTime.Now, System.Data.ParameterDirection.Input));
            sqlParams.Add(new SmartParam("@enc_timestamp_tz", storeImageRequest.TimeZone, System.Data.ParameterDirection.Input));
            try
            {
                using (DatabaseClient db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
                {
                    db.ExecuteNonQuery(sbSQL.ToString(), sqlParams.ToArray());
                    StringBuilder traceStatement = new StringBuilder();
                    traceStatement.AppendFormat("inserting category '{0}' into view_history", cat);
                    Trace.WriteLine(traceStatement.ToString());
                }
            }
            catch (SmartDBException)
            {
                //skip if the view_history already exist 
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Gives callers the target for a new image. For database storage only StorageType and Dsn
        /// are set. For file storage it sets the share path, a fresh GUID string as FileName, and
        /// an empty SubLocation.
        /// </summary>
        public FileProperty GetStorageLocation()
        {
            if (DocumentIsStoredToDatabase())
            {
                return GetDatabaseStorageLocation();
            }
            return GetFileSystemStorageLocation();
        }

        private static bool DocumentIsStoredToDatabase()
        {
            char docStorageSetting = PreferenceCache.Groups.System.First().Preference<char>(SystemInformationKey.EHR_Doc_Storage_Option);//'1' => database, otherwise file system
            return docStorageSetting == '1';
        }

        private static FileProperty GetDatabaseStorageLocation()
        {
            FileProperty storageLocation = new FileProperty
            {
                StorageType = StorageType.Database,
                Dsn = PreferenceHelper.GetUniversalPreference<string>(String.Empty, UniversalPreferenceKey.EhrImageDsn)
            };
            return storageLocation;
        }

        private FileProperty GetFileSystemStorageLocation()
        {
            FileProperty storageLocation = new FileProperty
            {
                StorageType = StorageType.FileSystem,
                Location = "",
                SubLocation = "",
                FileName = Guid.NewGuid().ToString()
            };
           // The share path replaces the empty Location set in the initializer.
           storageLocation.Location = PreferenceHelper.GetUniversalPreference<string>(String.Empty, UniversalPreferenceKey.EhrImageSharePath);
            return storageLocation;
        }

        /// <summary>
        /// Returns the cached DocumentStorageLocation for the practice, whose data was loaded
        /// inside GetInstance, so disposing db afterwards does not affect it. Each call raises the
        /// item's access count, and only the item's Dispose lowers it again so the cache can evict
        /// it.
        /// </summary>
        private StorageLocation GetDocumentStorageLocationForCurrentPractice(string PracticeId)
        {
            using (var db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                return DocumentStorageLocation.GetInstance(db, PracticeId);
            }
        }
    }
}
