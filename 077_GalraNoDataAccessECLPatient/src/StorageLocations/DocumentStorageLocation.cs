/*
 * Ties the generic StorageLocation cache and loader to document storage: the base class reads
 * practice_emr.document_storage_id and joins it to the storage table. Each overload returns the
 * shared cached instance for its type, practice and data source, and raises its access count until
 * it is disposed.
 */
using GalraNo.Core;
using GalraNo.Data;

namespace GalraNo.DataAccess.ECLPatient.StorageLocations
{
    public class DocumentStorageLocation : StorageLocation
    {
        protected override string PracticePrefsStorageLocationIdColumn
        {
            get { return "document_storage_id"; }
        }

        public static DocumentStorageLocation GetInstance(DatabaseClient DB, string practice)
        {
            // With a DatabaseClient, the cache key uses that client's DataSourceName.
            return (DocumentStorageLocation)GetInstance(DB, null, null, null, null, typeof(DocumentStorageLocation), practice);
        }

        public static DocumentStorageLocation GetInstance(InstanceMgr instance, string dsn, string uid, string pwd, string practice)
        {
            return (DocumentStorageLocation)GetInstance(null, instance, dsn, uid, pwd, typeof(DocumentStorageLocation), practice);
        }

        public static DocumentStorageLocation GetInstance(string practice)
        {
            using (DatabaseClient DB = new DatabaseClient(InstanceMgr.ProcessInstance))
                return (DocumentStorageLocation)GetInstance(DB, null, null, null, null, typeof(DocumentStorageLocation), practice);
        }
    }
}
