using System;
using System.Linq;
using RenvoVo.Server;
using GalraNo.Contract.ClinicalTasking;
using GalraNo.Core;
using GalraNo.DataAccess.ClinicalTasking;
using GalraNo.DataAccess.UserPreferences;

namespace GalraNo.Engine.ClinicalTasking
{
    /// <summary>
    /// User preferences logic implementation.
    /// </summary>
    [IxlaTra]
    [InProcServiceBehavior]
    public class ClinicalTaskingPreferencesEngine : InProcServiceBase, IClinicalTaskingPreferencesEngine
    {
        /// <summary>
        /// These strings are the keys of the stored user preferences. Renaming one makes values
        /// already saved under the old key unreachable, and reads fall back to their defaults.
        /// </summary>
        internal static string ShowCompletedTasksPref = "Show Completed Tasks";
        internal static string ShowDeletedTasksPref = "Show Deleted Tasks";
        internal static string ShowAssignedToOthersPref = "Show Tasks Assigned To Others";
        internal static string RefreshDisplayPref = "ToDo Auto Refresh";

        /// <summary>
        /// Called by IoC for service disposal.
        /// </summary>
        public void Dispose()
        {
        }

        #region IClinicalTaskingPreferencesEngine Members

        /// <summary>
        /// Check if user has setup show completed tasks preference.
        /// </summary>
        /// <returns>Show completed tasks preference.</returns>
        public bool GetShowCompleted()
        {
            using (IUserPreferencesDataAccess dao = CreateService<IUserPreferencesDataAccess>())
            {
                // Defaults to true when the user has no stored value, so completed tasks are shown
                // unless turned off.
                return dao.GetBool(true, ShowCompletedTasksPref, Session.UserId);
            }
        }

        /// <summary>
        /// Updates show completed tasks preferences.
        /// </summary>
        /// <param name="showCompleted">Indicator of if completed tasks should be shown.</param>
        public void UpdateShowCompleted(bool showCompleted)
        {
            using (IUserPreferencesDataAccess dao = CreateService<IUserPreferencesDataAccess>())
            {
                // Booleans are stored as "1" or "0", and GetBool reads this key back.
                dao.Update(ShowCompletedTasksPref, showCompleted ? "1" : "0", Session.UserId);
            }
        }

        /// <summary>
        /// Check if user has setup show deleted tasks preference.
        /// </summary>
        /// <returns>Show deleted tasks preference.</returns>
        public bool GetShowDeleted()
        {
            using (IUserPreferencesDataAccess dao = CreateService<IUserPreferencesDataAccess>())
            {
                // Defaults to false, unlike the other show flags, so deleted tasks stay hidden
                // until the user opts in.
                return dao.GetBool(false, ShowDeletedTasksPref, Session.UserId);
            }
        }

        /// <summary>
        /// Updates show deleted tasks preferences.
        /// </summary>
        /// <param name="showDeleted">Indicator of if deleted tasks should be shown.</param>
        public void UpdateShowDeleted(bool showDeleted)
        {
            using (IUserPreferencesDataAccess dao = CreateService<IUserPreferencesDataAccess>())
            {
                // Stored as "1" or "0" under the same key GetShowDeleted reads.
                dao.Update(ShowDeletedTasksPref, showDeleted ? "1" : "0", Session.UserId);
            }
        }

        /// <summary>
        /// Check if user has setup show tasks assigned to other tasks preference.
        /// </summary>
        /// <returns>Show tasks assigned to other tasks preference.</returns>
        public bool GetShowAssignedToOthers()
        {
            using (IUserPreferencesDataAccess dao = CreateService<IUserPreferencesDataAccess>())
            {
                // Defaults to true, so tasks assigned to others are shown unless turned off.
                return dao.GetBool(true, ShowAssignedToOthersPref, Session.UserId);
            }
        }

        /// <summary>
        /// Updates show tasks assgined to others tasks preferences.
        /// </summary>
        /// <param name="showAssignedToOthers">Indicator of if tasks assigned to other tasks should be shown.</param>
        public void UpdateShowAssignedToOthers(bool showAssignedToOthers)
        {
            using (IUserPreferencesDataAccess dao = CreateService<IUserPreferencesDataAccess>())
            {
                // Stored as "1" or "0" under the same key GetShowAssignedToOthers reads.
                dao.Update(ShowAssignedToOthersPref, showAssignedToOthers ? "1" : "0", Session.UserId);
            }
        }

        /// <summary>
        /// Check if user has setup refresh open preference and whether or not to refresh on open.
        /// </summary>
        /// <param name="refreshOnOpen">Indicator of if task should refresh on open.</param>
        /// <param name="refreshTimeout">Auto refresh timeout value.</param>
        public void GetRefreshDisplay(ref bool refreshOnOpen, ref int refreshTimeout)
        {
            // These defaults are what callers get when no preference is stored. The ref values
            // passed in are always overwritten.
            refreshOnOpen = true;
            refreshTimeout = 0;

            using (IUserPreferencesDataAccess dao = CreateService<IUserPreferencesDataAccess>())
            {
                string refreshDisplayDataBits = dao.GetString(string.Empty, RefreshDisplayPref, Session.UserId);

                // An empty or missing preference leaves refreshOnOpen true and the timeout 0.
                if (string.IsNullOrEmpty(refreshDisplayDataBits))
                {
                    return;
                }

                // Splits the "timeout;flag" string written by UpdateRefreshDisplay. Element 0
                // always exists after Split, even with no ';' present.
                string[] refreshDisplayDataBitsList = refreshDisplayDataBits.Split(';');

                refreshTimeout = new NGValue(refreshDisplayDataBitsList[0]).ConvertTo<int>();

                // A value holding only a timeout, with no ';', keeps the refreshOnOpen default of
                // true.
                if (refreshDisplayDataBitsList.Count() > 1)
                {
                    refreshOnOpen = new NGValue(refreshDisplayDataBitsList[1]).ConvertTo<bool>();
                }
            }
        }

        /// <summary>
        /// Updates refresh dislpay preferences.
        /// </summary>
        /// <param name="refreshOnOpen">Indicator of if task should refresh on open.</param>
        /// <param name="refreshTimeout">Auto refresh timeout value.</param>
        public void UpdateRefreshDisplay(bool refreshOnOpen, int refreshTimeout)
        {
            using (IUserPreferencesDataAccess dao = CreateService<IUserPreferencesDataAccess>())
            {
                // Stored as "timeout;refreshOnOpen". When refreshOnOpen is true the timeout
                // argument is dropped and "0;1" is written. Otherwise the flag is stored as 0,
                // e.g. refreshTimeout 30 gives "30;0".
                string refreshDisplayDataBits = refreshOnOpen ? "0;1" : refreshTimeout + ";0";

                dao.Update(RefreshDisplayPref, refreshDisplayDataBits, Session.UserId);
            }
        }
        #endregion
    }
}
