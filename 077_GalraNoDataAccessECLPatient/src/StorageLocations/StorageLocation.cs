using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GalraNo.Data;
using System.IO;
using System.Reflection;
using GalraNo.Core;

namespace GalraNo.DataAccess.ECLPatient.StorageLocations
{
    /// <summary>
    /// Per-practice storage settings, cached statically by type, practice and data source.
    /// GetInstance increments AccessCount and Dispose decrements it; only entries at zero can be
    /// evicted.
    /// </summary>
    public abstract class StorageLocation : IDisposable
    {
        /// <summary>
        /// Lowering the limit evicts only idle entries, so Cache.Count can stay above the new value
        /// while instances are held.
        /// </summary>
        static public int CacheSizeLimit
        {
            get { return m_CacheSizeLimit; }
            set
            {
                // if we are lowering the cache limit force a cache reduction
                if (value < Cache.Count)
                    ReduceCache(Cache.Count - value);

                // set the new cache size
                m_CacheSizeLimit = value;
            }
        }
        static private int m_CacheSizeLimit = 50;
        // this should not be visible to the public and any attempt to change it should be ignored
        static private int MaxAccessCount = int.MaxValue;
        static private Dictionary<string, StorageLocation> Cache = new Dictionary<string, StorageLocation>();
        private string Key;
        /// <summary>
        /// Set once at creation and never updated afterwards.
        /// </summary>
        private DateTime AccessTime = DateTime.Now;
        private int AccessCount = 0;

        /// <summary>
        /// With a DB, its DataSourceName replaces dsn in the key and settings load through it;
        /// otherwise dsn, uid and pwd are used. Each returned instance must be disposed exactly
        /// once, or it stays pinned.
        /// </summary>
        protected static StorageLocation GetInstance(DatabaseClient DB, InstanceMgr instance, string dsn, string uid, string pwd, Type type, string practice)
        {
            StorageLocation newItem = null;

            // if given a db handle use it to define the key
            if (DB != null)
                dsn = DB.DataSourceName;

            /*
               * since we are using a dictionary to cache the items the key must be unique for each database, practice and type
               */

            // create a preliminary key
            List<string> keyvalues = new List<string>();
            // The key is the three hash codes in brackets, "[h1][h2][h3]"; a null dsn gives "[]".
            // A null practice throws on the next line.
            keyvalues.Add(type.GetHashCode().ToString());
            keyvalues.Add(practice.GetHashCode().ToString());
            keyvalues.Add(dsn == null ? "" : dsn.GetHashCode().ToString());

            string key = string.Empty;
            foreach (string item in keyvalues)
                key = key + "[" + item + "]";

            // if item is not cached create it
            if (!Cache.TryGetValue(key, out newItem))
            {
                // reduce the size of the cache if there is room for another item
                if (Cache.Count >= CacheSizeLimit)
                    ReduceCache(Cache.Count - CacheSizeLimit + 1);

                // Subclasses need a public parameterless constructor. GetConstructor finds only
                // public ones, and a missing one ends in a NullReferenceException at Invoke.
                newItem = (StorageLocation)CreateObjectFromType(type, null);
                // initialize properties
                newItem.PracticeId = practice;
                newItem.Key = key;
                if (DB == null)
                    newItem.LoadStorageInfo(instance, dsn, uid, pwd);
                else
                    newItem.LoadStorageInfo(DB);

                // monitor when the item is no longer being used
                newItem.Disposed += new EventHandler(Item_Disposed);

                // create a default time zone db helper
                if (DB != null)
                    newItem.DbHelper = TimeZoneDbHelper.CreateInstance(InstanceMgr.ProcessInstance, DB.DBDriverType, DB.ConnectionString);

                // created a cache key and cache it
                Cache.Add(key, newItem);
            }

            // if our access count is exceeded there is a programming error which will cause the entire cache to fail and create infinite instances
            if (newItem.AccessCount == MaxAccessCount)
                throw new ApplicationException("Storage location cached item accessed more than the " + MaxAccessCount.ToString() + " times permitted.");

            // return item and lock it from being removed
            newItem.AccessCount++;
            return newItem;
        }

        /// <summary>
        /// Evicts only while the cache is over its limit and the item has no holders left;
        /// otherwise the idle item stays for reuse.
        /// </summary>
        static void Item_Disposed(object sender, EventArgs e)
        {
            // remove the removeable instances
            if (Cache.Count > CacheSizeLimit)
            {
                StorageLocation item = (StorageLocation)sender;

                // if ther are no more references we can remove the item
                if (item.AccessCount == 0)
                    RemoveItem(item.Key);
            }
        }

        static object CreateObjectFromType(Type type, object[] parameters)
        {
            // sanity check
            if (parameters == null)
                parameters = new object[] { };

            // determine array of parameter types
            Type[] paramTypes = new Type[parameters.Length];
            for (int x = 0; x < parameters.Length; x++)
                paramTypes[x] = parameters[x].GetType();

            ConstructorInfo info = type.GetConstructor(paramTypes);
            return info.Invoke(parameters);
        }

        /// <summary>
        /// Removes up to count entries with AccessCount below one, in the dictionary's enumeration
        /// order. Entries in use are never removed.
        /// </summary>
        static void ReduceCache(int count)
        {
            if (count > Cache.Count)
                count = Cache.Count;

            if (count < 1)
                return;

            // collect the unused items before removing them
            Dictionary<DateTime, string> order = new Dictionary<DateTime, string>();

            foreach (string key in Cache.Keys)
                if (Cache[key].AccessCount < 1)
                    order.Add(Cache[key].AccessTime, key);

            // E.g. asked for 5 with 2 idle, only 2 are removed.
            if (order.Count < count)
                count = order.Count;

            // remove the unused references
            foreach (string key in order.Values)
            {
                // Removing from Cache is allowed here because the loop walks the separate order
                // dictionary.
                RemoveItem(key);

                // stop when desired changes are made
                if (--count < 1)
                    break;
            }
        }

        static void RemoveItem(string key)
        {
            // double check the item is not being accessed before removing it
            if (Cache.ContainsKey(key) && Cache[key].AccessCount < 1)
                Cache.Remove(key);
        }

        /// <summary>
        /// Only idle entries are removed; instances still held survive.
        /// </summary>
        public static void ClearCache()
        {
            ReduceCache(Cache.Count);
        }

        event EventHandler Disposed;
        void FireSimpleEvent(EventHandler handler)
        {
            if (handler != null)
                handler(this, null);
        }

        /// <summary>
        /// Ends one use rather than releasing resources. Extra calls push AccessCount below zero,
        /// and the entry then counts as idle.
        /// </summary>
        public void Dispose()
        {
            AccessCount--;
            FireSimpleEvent(Disposed);
        }

        protected StorageLocation() { }

        /// <summary>
        /// Spliced into the SQL text, so overrides must return a plain column name of practice_emr.
        /// </summary>
        protected abstract string PracticePrefsStorageLocationIdColumn
        {
            get;
        }

        /// <summary>
        /// Without a practice_emr row every property resets: Enabled false, strings null,
        /// StorageType None.
        /// </summary>
        private void LoadStorageInfo(DatabaseClient DB)
        {
            // this class is open for inheritance so ensure all properties exist - even null values
            bool enabled = false;
            string id = null, description = null, location = null;
            enumStorageTypes storageType = enumStorageTypes.None;

            string sql = "SELECT " + PracticePrefsStorageLocationIdColumn + ",     s.description,     s.connection_info,     s.storage_type FROM practice_emr m LEFT JOIN storage s ON s.storage_id = m." + PracticePrefsStorageLocationIdColumn + " WHERE practice_id = param_practice";

            List<SmartParam> sqlParams = new List<SmartParam>();
            sqlParams.Add(new SmartParam("param_practice", PracticeId));

            using (SmartDataTable dt = new SmartDataTable(sql, DB, sqlParams.ToArray()))
            {
                if (dt.Count > 0)
                {
                    // try to load the document storage info.
                    if (((NGValue)dt[0][PracticePrefsStorageLocationIdColumn]).IsNull == false)
                        id = ((NGValue)dt[0][PracticePrefsStorageLocationIdColumn]).GetString().ToUpper();

                    if (((NGValue)dt[0]["description"]).IsNull == false)
                        description = ((NGValue)dt[0]["description"]).GetString();

                    if (((NGValue)dt[0]["connection_info"]).IsNull == false)
                    {
                        location = ((NGValue)dt[0]["connection_info"]).GetString().Trim();

                        // add a backslash to the end of the path - should be a path like C:\location\
                        if (location.Length > 0 && location.Substring(location.Length - 1) != @"\")
                            location += @"\";
                    }

                    if (((NGValue)dt[0]["storage_type"]).IsNull == false)
                    {
                        // Matching ignores case; any other value maps to None.
                        String temp = ((NGValue)dt[0]["storage_type"]).GetString().ToUpper();
                        if (temp == "FILE")
                            storageType = enumStorageTypes.File;
                        else if (temp == "DATABASE")
                            storageType = enumStorageTypes.Database;
                        else
                            storageType = enumStorageTypes.None;
                    }

                    // Enabled depends only on a non-empty location, not on storage_type.
                    if (location != null && location.Length > 0)
                        enabled = true;
                }
            }

            // set storage object properties
            Enabled = enabled;
            Id = id;
            Description = description;
            Location = location;
            StorageType = storageType;
        }

        /// <summary>
        /// Changes the settings in place for every holder of this cached instance; DbHelper is
        /// kept.
        /// </summary>
        public void Reload(DatabaseClient db)
        {
            LoadStorageInfo(db);
        }

        /// <summary>
        /// With no instance, dsn, uid or pwd, the process default database is used and no time zone
        /// helper is created.
        /// </summary>
        private void LoadStorageInfo(InstanceMgr instance, string dsn, string uid, string pwd)
        {
            // if not configured create with default settings
            if (instance == null && string.IsNullOrEmpty(dsn) && string.IsNullOrEmpty(uid) && string.IsNullOrEmpty(pwd))
            {
                using (DatabaseClient DB = new DatabaseClient(InstanceMgr.ProcessInstance))
                    LoadStorageInfo(DB);
            }
            else
            {
                if (instance == null)
                    instance = InstanceMgr.ProcessInstance;

                using (DatabaseClient DB = new DatabaseClient(instance, dsn, uid, pwd))
                    LoadStorageInfo(DB);

                // set time zone helper
                DbHelper = TimeZoneDbHelper.CreateInstance(instance, dsn, uid, pwd);
            }
        }

        public enum enumStorageTypes
        {
            None = 0,
            Database,
            File
        }

        public string m_Id;
        private TimeZoneDbHelper.Instance m_OverrideDbHelper;

        public string PracticeId { get; private set; }
        public bool Enabled { get; private set; }
        public string Id
        {
            get { return m_Id; }
            private set { m_Id = value; }
        }
        public string Description { get; private set; }
        public enumStorageTypes StorageType { get; private set; }
        public TimeZoneDbHelper.Instance DbHelper
        {
            get
            {
                // fall back to the default helper when none was created
                if (m_OverrideDbHelper == null)
                    return TimeZoneDbHelper.DefaultHelper;

                return m_OverrideDbHelper;
            }
            private set { m_OverrideDbHelper = value; }
        }

        public string Location { get; private set; }
        /// <summary>
        /// Computed from the server's current date on each read, so reads on different days differ.
        /// </summary>
        public string SubLocation
        {
            get
            {
                // this service needs to return a 'file_not_found' response which is empty
                if (Location == null)
                    return null;

                return FormatSubLocationPath(DbHelper.ServerNow);
            }
        }

        /// <summary>
        /// Produces a year folder then a day folder, "yyyy\yyyyMMdd\", ending in a backslash.
        /// </summary>
        public static string FormatSubLocationPath(DateTime fileDate)
        {
            return fileDate.ToString("yyyy") + @"\" + fileDate.ToString("yyyyMMdd") + @"\";
        }

        /// <summary>
        /// Returns null when Location is null. CreateDirectory leaves an existing folder as it is.
        /// </summary>
        public string CreateCurrentPath()
        {
            string path = null;

            // this path should never be null so exceptions should be thrown
            if (Location != null)
            {
                path = Location + SubLocation;

                // create the directory or throw an exception
                Directory.CreateDirectory(path);
            }

            return path;
        }
    }
}
