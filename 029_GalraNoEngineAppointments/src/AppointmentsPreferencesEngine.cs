/*
 * Reads and writes appointment-screen preferences through the user preferences data access
 * service. Flags and the refresh interval are single values stored under the current user. The
 * status color map and the resource list are stored as numbered entries that share a name prefix.
 * Their Update methods delete the whole set first and then add a new one, and their Get methods
 * read the set back by prefix and parse each value. Each method opens and disposes its own data
 * access service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalraNo.Contract.Appointments;
using GalraNo.DataAccess.UserPreferences;
using GalraNo.iFX.Contract;
using RenvoVo.Server;

namespace GalraNo.Engine.Appointments
{
    [IxlaTra]
    [InProcServiceBehavior]
    public class AppointmentsPreferencesEngine : InProcServiceBase, IAppointmentsPreferencesEngine
    {
        /// <summary>
        /// Preference names used as keys in the user preferences store; renaming one orphans values
        /// already saved under the old name.
        /// </summary>
        internal static string ShowCancelledAppointmentsPref = "Show Cancelled Appts";
        internal static string AppointmentsAutoRefreshPref = "Appts Auto Refresh";
        internal static string OpenTemplatePref = "WorkFlow Appts: Open Template";
        internal static string AppointmentStatusColorMapPref = "ApptColorMap";
        internal static string AppointmentResourcesPref = "ApptResources";

        public void Dispose()
        {
            // nothing to do here for now
        }

        public bool GetShowCancelled()
        {
            using (var prefDa = CreateService<IUserPreferencesDataAccess>() )
            {
                // Returns the stored flag for this user. The trailing false must match the one
                // passed by UpdateShowCancelled so both calls address the same record.
                return prefDa.GetBool(true, ShowCancelledAppointmentsPref, Session.UserId, false);
            }
        }

        public void UpdateShowCancelled(bool showCancelled)
        {
            using (var prefDa = CreateService<IUserPreferencesDataAccess>())
            {
                // Booleans are stored as "1" or "0".
                prefDa.Update(ShowCancelledAppointmentsPref, showCancelled ? "1" : "0", Session.UserId, false);
            }
        }

        public int GetRefreshInterval()
        {
            using (var prefDa = CreateService<IUserPreferencesDataAccess>())
            {
                return prefDa.GetInt(0, AppointmentsAutoRefreshPref, Session.UserId, false);
            }
        }

        public void UpdateRefreshInterval(int interval)
        {
            using (var prefDa = CreateService<IUserPreferencesDataAccess>())
            {
                prefDa.Update(AppointmentsAutoRefreshPref, interval.ToString(), Session.UserId, false);
            }
        }

        public bool GetOpenTemplate()
        {
            using (var prefDa = CreateService<IUserPreferencesDataAccess>())
            {
                // This preference passes true as the trailing flag in both the Get and the Update
                // call, unlike ShowCancelled and the refresh interval.
                return prefDa.GetBool(false, OpenTemplatePref, Session.UserId, true);
            }
        }

        public void UpdateOpenTemplate(bool openTemplate)
        {
            using ( var prefDa = CreateService<IUserPreferencesDataAccess>() )
            {
                prefDa.Update(OpenTemplatePref, openTemplate ? "1" : "0", Session.UserId, true);
            }
        }

        /// <summary>
        /// Each stored value has the form "status|color". Values that are empty, have no "|", or
        /// have an empty part on either side of it are skipped, and both parts are trimmed. The map
        /// is read with -1 where the per-user preferences pass Session.UserId.
        /// </summary>
        public IEnumerable<StatusColor> GetStatusColors()
        {
            IEnumerable<string> prefVals = null;
            using (var prefDa = CreateService<IUserPreferencesDataAccess>())
            {
                prefVals = prefDa.GetValues(AppointmentStatusColorMapPref, -1, true);
            }

            var result = new List<StatusColor>();
            foreach (string prefVal in prefVals)
            {
                if (!String.IsNullOrEmpty(prefVal))
                {
                    var parts = prefVal.Split('|');
                    if (parts.Length > 1 && !String.IsNullOrEmpty(parts[0]) && !String.IsNullOrEmpty(parts[1]))
                    {
                        result.Add(new StatusColor() { Status = parts[0].Trim(), Color = parts[1].Trim() });
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Deletes the prefix with % appended, then adds one numbered entry for each color that
        /// splits into at least three comma-separated parts, such as "255,0,0". Entries that fail
        /// this check are dropped without a gap in the numbering.
        /// </summary>
        public void UpdateStatusColors(IEnumerable<StatusColor> statusColors)
        {
            using (var prefDa = CreateService<IUserPreferencesDataAccess>())
            {
                // first delete the set of mappings
                prefDa.Delete(AppointmentStatusColorMapPref + "%", -1, true);

                // now insert the new set - no reason to try to individually update
                var recCount = 0;
                foreach (var statusColor in statusColors)
                {
                    // need valid color to add
                    var parts = statusColor.Color.Split(',');
                    if (parts.Length >= 3)
                    {
                        recCount++;

                        // pref name beginning is the same for every entry + add incrementing count so they will be unique
                        var prefName = string.Format("{0}{1}", AppointmentStatusColorMapPref, recCount.ToString("D3"));
                        // "status |status color string"
                        var prefValue = string.Format("{0}|{1}", statusColor.Status.PadRight(32), statusColor.Color);

                        prefDa.Add(prefName, prefValue, -1, true);
                    }
                }
            }
        }

        /// <summary>
        /// Each stored value is a space-separated list of GUIDs. Empty pieces are skipped, and each
        /// remaining piece is parsed with new Guid, which throws on malformed text.
        /// </summary>
        public IEnumerable<Guid> GetUserResources()
        {
            IEnumerable<string> prefVals = null;
            using (var prefDa = CreateService<IUserPreferencesDataAccess>())
            {
                prefVals = prefDa.GetValues(AppointmentResourcesPref, Session.UserId, true);
            }

            var result = new List<Guid>();
            foreach (string prefVal in prefVals)
            {
                result.AddRange(prefVal.Split(' ').Where(line => !String.IsNullOrEmpty(line) && line.Length > 1).Select(line => new Guid(line)));
            }

            return result;
        }

        /// <summary>
        /// Packs GUIDs into values of at most 255 characters under numbered names. Each GUID takes
        /// 36 characters plus a space, so six fit (222), and the seventh would reach 259, which
        /// starts a new entry. The last batch is always written, so an empty list still stores one
        /// empty value, which GetUserResources reads back as no resources.
        /// </summary>
        public void UpdateUserResources(IEnumerable<Guid> resources)
        {
            using (var prefDa = CreateService<IUserPreferencesDataAccess>())
            {
                // first delete the user resources 
                prefDa.Delete(AppointmentResourcesPref + "%", Session.UserId, true);

                // now insert the new set. 
                var prefName = string.Empty;
                var prefValue = string.Empty;
                var recCount = 0;
                foreach (Guid resource in resources)
                {
                    var guidStr = resource.ToString() + " ";

                    // to be safe, limit each value to 255 characters
                    if (prefValue.Length + guidStr.Length > 255)
                    {
                        recCount++;

                        // pref name beginning is the same for every entry + add incrementing count so they will be unique
                        prefName = string.Format("{0}{1}", AppointmentResourcesPref, recCount.ToString("D3"));

                        // The trailing space is trimmed before saving, so six GUIDs are stored as
                        // 221 characters.
                        prefDa.Add(prefName, prefValue.TrimEnd(), Session.UserId, true);

                        prefValue = string.Empty;
                    }

                    prefValue += guidStr;

                }
                recCount++;

                // pref name beginning is the same for every entry + add incrementing count so they will be unique
                prefName = string.Format("{0}{1}", AppointmentResourcesPref, recCount.ToString("D3"));

                prefDa.Add(prefName, prefValue.TrimEnd(), Session.UserId, true);

            }
        }
    }
}
