/*
 * Stores and reads per-user preference rows in the user_pref table of the main database, keyed by
 * user_id and item_name and optionally by the session's enterprise and practice. Each public
 * method opens its own DatabaseClient from the main database settings and disposes it when done.
 * The typed getters share one generic Get that converts the first matching value or returns the
 * caller's default. Update tries an in-place change and falls back to inserting a new row. Session
 * supplies the enterprise, practice and acting user id.
 */
using GalraNo.Data;
using RenvoVo.Server;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text;

namespace GalraNo.DataAccess.UserPreferences
{
    [InProcServiceBehavior]
    [IxlaTra]
    public class UserPreferencesDataAccess : InProcServiceBase, IUserPreferencesDataAccess
    {
        /// <summary>
        /// GetBool, GetInt and GetString only forward to Get&lt;T&gt;, which takes the conversion
        /// target from the type of defaultValue.
        /// </summary>
        public bool GetBool(bool defaultValue, string itemName, int userId, bool includePractice)
        {
            return Get(defaultValue, itemName, userId, includePractice);
        }

        public int GetInt(int defaultValue, string itemName, int userId, bool includePractice)
        {
            return Get(defaultValue, itemName, userId, includePractice);
        }

        public string GetString(string defaultValue, string itemName, int userId, bool includePractice)
        {
            return Get(defaultValue, itemName, userId, includePractice);
        }

        /// <summary>
        /// Returns the value of every row whose item_name starts with itemName, so the result is an
        /// empty list rather than null when nothing matches.
        /// </summary>
        public IEnumerable<string> GetValues(string itemName, int userId, bool includePractice)
        {
            List<string> retValues = new List<string>();

            string sqlText = "SELECT item_value FROM user_pref WHERE user_id = @user_id AND item_name LIKE @item_name ";
            List<SmartParam> paramList = new List<SmartParam>();
            paramList.Add(new SmartParam("@user_id", userId));
            // Appending % makes this a prefix match: itemName "grid" matches both "grid" and
            // "grid.width". Any % or _ already in itemName also acts as a LIKE wildcard.
            paramList.Add(new SmartParam("@item_name", itemName + "%"));
            // Without includePractice no enterprise or practice filter is added, so rows saved
            // under any practice all match, including those with the blank values Add stores.
            if (includePractice)
            {
                sqlText += "AND enterprise_id = @enterprise_id AND practice_id = @practice_id ";
                paramList.Add(new SmartParam("@enterprise_id", Session.EnterpriseId));
                paramList.Add(new SmartParam("@practice_id", Session.PracticeId));
            }
            using (DatabaseClient dbClient = new DatabaseClient(GalraNo.Core.InstanceMgr.ProcessInstance,
                                GalraNo.iFX.Core.Settings.MainDbDriver, GalraNo.iFX.Core.Settings.MainDbConnectionString))
            {
                using (SmartDataTable sdt = new SmartDataTable(sqlText, dbClient, paramList.ToArray()))
                {
                    foreach (SmartRow sr in sdt)
                    {
                        // Each value is read through NGValue.GetString in the order the query
                        // yields the rows.
                        retValues.Add(((GalraNo.Core.NGValue)sr["item_value"]).GetString());
                    }
                }
            }
            return retValues;
        }

        public void Add(string itemName, string itemValue, int userId, bool includePractice)
        {
            using (DatabaseClient dbClient = new DatabaseClient(GalraNo.Core.InstanceMgr.ProcessInstance, 
                                GalraNo.iFX.Core.Settings.MainDbDriver, GalraNo.iFX.Core.Settings.MainDbConnectionString))
            {
                Add(dbClient, itemName, itemValue, userId, includePractice);
            }
        }

        public void Update(string itemName, string itemValue, int userId, bool includePractice)
        {
            using (DatabaseClient dbClient = new DatabaseClient(GalraNo.Core.InstanceMgr.ProcessInstance,
                                GalraNo.iFX.Core.Settings.MainDbDriver, GalraNo.iFX.Core.Settings.MainDbConnectionString))
            {
                // Update reports success only when exactly one row changed. Zero rows, as for an
                // item never saved, or more than one row both lead to an insert.
                bool success = Update(dbClient, itemName, itemValue, userId, includePractice);
                if (!success)
                {
                    // The insert goes through the public Add, which opens a second DatabaseClient
                    // while this one is still open.
                    Add(itemName, itemValue, userId, includePractice);
                }
            }
        }

        public void Delete(string itemName, int userId, bool includePractice)
        {
            using (DatabaseClient dbClient = new DatabaseClient(GalraNo.Core.InstanceMgr.ProcessInstance,
                                GalraNo.iFX.Core.Settings.MainDbDriver, GalraNo.iFX.Core.Settings.MainDbConnectionString))
            {
                // Only a % in itemName switches the comparison from = to LIKE; without one, the
                // delete is an exact match on item_name.
                bool allowWildcard = itemName.Contains("%");
                string sqlText = string.Format("DELETE FROM user_pref WHERE user_id = @user_id AND item_name {0} @item_name{1} ", allowWildcard ? "LIKE" : "=", allowWildcard ? "%" : "");
                List<SmartParam> paramList = new List<SmartParam>();
                paramList.Add(new SmartParam("@user_id", userId));
                paramList.Add(new SmartParam("@item_name", itemName));
                if (includePractice)
                {
                    sqlText += "AND enterprise_id = @enterprise_id AND practice_id = @practice_id ";
                    paramList.Add(new SmartParam("@enterprise_id", Session.EnterpriseId));
                    paramList.Add(new SmartParam("@practice_id", Session.PracticeId));
                }
                dbClient.ExecuteNonQuery(sqlText, paramList.ToArray());
            }
        }

        #region Helpers

        /// <summary>
        /// Runs an exact-name query, reads only the first row returned and converts its item_value
        /// with NGValue.ConvertTo&lt;T&gt;. For example, Get(false, "x", 5, false) returns false
        /// when user 5 has no "x" row, and otherwise returns the stored value converted to bool. If
        /// several rows match, as with rows from different practices when includePractice is false,
        /// the first one returned wins.
        /// </summary>
        private T Get<T>(T defaultValue, string itemName, int userId, bool includePractice)
        {
            string sqlText = "SELECT item_value FROM user_pref WHERE user_id = @user_id AND item_name = @item_name ";
            List<SmartParam> paramList = new List<SmartParam>();
            paramList.Add(new SmartParam("@user_id", userId));
            paramList.Add(new SmartParam("@item_name", itemName));
            if (includePractice)
            {
                sqlText += "AND enterprise_id = @enterprise_id AND practice_id = @practice_id ";
                paramList.Add(new SmartParam("@enterprise_id", Session.EnterpriseId));
                paramList.Add(new SmartParam("@practice_id", Session.PracticeId));
            }
            T retValue = defaultValue;
            using (DatabaseClient dbClient = new DatabaseClient(GalraNo.Core.InstanceMgr.ProcessInstance,
                                GalraNo.iFX.Core.Settings.MainDbDriver, GalraNo.iFX.Core.Settings.MainDbConnectionString))
            {
                using (SmartDataTable sdt = new SmartDataTable(sqlText, dbClient, paramList.ToArray()))
                {
                    if (sdt.Count > 0)
                    {
                        SmartRow row = sdt[0];
                        retValue = ((GalraNo.Core.NGValue)row["item_value"]).ConvertTo<T>();
                    }
                }
            }
            return retValue;
        }

        private void Add(DatabaseClient dbClient, string itemName, string itemValue, int userId, bool includePractice)
        {
            // Both timestamps come from the database's getdate(), not the application clock.
            string sqlText = "INSERT INTO user_pref (enterprise_id, practice_id, user_id, item_name, item_value, created_by, modified_by, create_timestamp, modify_timestamp) VALUES (@enterprise_id, @practice_id, @user_id, @item_name, @item_value, @created_by, @modified_by, getdate(), getdate())";
            List<SmartParam> paramList = new List<SmartParam>();
            // With includePractice false, enterprise_id and practice_id are stored as a single
            // space rather than the session values.
            paramList.Add(new SmartParam("@enterprise_id", includePractice ? Session.EnterpriseId : " "));
            paramList.Add(new SmartParam("@practice_id", includePractice ? Session.PracticeId : " "));
            paramList.Add(new SmartParam("@user_id", userId));
            paramList.Add(new SmartParam("@item_name", itemName));
            paramList.Add(new SmartParam("@item_value", itemValue));
            // created_by and modified_by record the session's user, which can differ from the
            // userId whose preference is being written.
            paramList.Add(new SmartParam("@created_by", Session.UserId));
            paramList.Add(new SmartParam("@modified_by", Session.UserId));
            dbClient.ExecuteNonQuery(sqlText, paramList.ToArray());
        }

        private bool Update(DatabaseClient dbClient, string itemName, string itemValue, int userId, bool includePractice)
        {
            // Matches item_name exactly and, unlike Add, leaves created_by and create_timestamp
            // unchanged.
            string sqlText = "UPDATE user_pref SET item_value = @item_value, modified_by = @modified_by, modify_timestamp = getdate() WHERE user_id = @user_id AND item_name = @item_name ";
            List<SmartParam> paramList = new List<SmartParam>();
            paramList.Add(new SmartParam("@item_value", itemValue));
            paramList.Add(new SmartParam("@modified_by", Session.UserId));
            paramList.Add(new SmartParam("@user_id", userId));
            paramList.Add(new SmartParam("@item_name", itemName));
            if (includePractice)
            {
                sqlText += "AND enterprise_id = @enterprise_id AND practice_id = @practice_id ";
                paramList.Add(new SmartParam("@enterprise_id", Session.EnterpriseId));
                paramList.Add(new SmartParam("@practice_id", Session.PracticeId));
            }
            // ExecuteNonQuery's count of affected rows becomes the success flag that the public
            // Update uses to decide whether to insert.
            int rowCount = dbClient.ExecuteNonQuery(sqlText, paramList.ToArray());
            return rowCount == 1;
        }
        #endregion
    }
}
