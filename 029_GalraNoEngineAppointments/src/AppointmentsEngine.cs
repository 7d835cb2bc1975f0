/*
 * Serves appointment reads and writes for the current session. Get loads appointments through the
 * appointments data access service. It then gives each one a privacy flag from
 * IsPatientRestricted, a display color from the status color map of AppointmentsPreferencesEngine,
 * and a rebuilt start DateTime. Add and Update check their input before saving, and Add also
 * checks the resources and the event and fills in derived date fields. Delete returns a failed
 * Result when AllowUnlinkDeleteAppt finds linked tasks, encounters or notes; otherwise it frees
 * the slot and removes the appointment. Every service is created inside the call that uses it and
 * disposed by a using block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalraNo.Contract.Appointments;
using GalraNo.DataAccess.Appointments;
using GalraNo.iFX.Cache;
using Resource = GalraNo.Contract.Appointments.Resource;
using GalraNo.iFX.Contract;
using RenvoVo.Server;

namespace GalraNo.Engine.Appointments
{
    [InProcServiceBehavior]
    [IxlaTra]
    public class AppointmentsEngine : InProcServiceBase, IAppointmentsEngine
    {
        /// <summary>
        /// Value written to the appointment's time slot by Delete before the appointment is
        /// removed, so that the time block can be booked again.
        /// </summary>
        private const string SlotFree = "FREE";

        /// <summary>
        /// Upper bound on Room length, checked the same way by Add and Update; a null or empty Room
        /// is always accepted.
        /// </summary>
        public const int ApptRoomMaxLength = 32;
        public const int ApptStatusMaxLength = 32;

        public void Dispose()
        {
            // nothing to do here for now
        }

        /// <summary>
        /// Chooses between a single-day query and a range query, loads the status color map only
        /// when there are results, and then changes each returned appointment in place before
        /// returning the list.
        /// </summary>
        public IEnumerable<Appointment> Get(IEnumerable<Guid> resources, DateTime startDate, DateTime stopDate, bool showCancelled)
        {
            // SingleOrDefault throws if more than one practice preference group matches
            // Session.PracticeId.
            var preference = PreferenceCache.Groups.Practice.SingleOrDefault(p => p.PracticeId == Session.PracticeId);
            var stopEncounterAtCheckOut = preference.Preference<bool>(PracticePreferenceKey.WF_APPT_STOP_AT_CHECK_OUT);

            List<Appointment> appointments;
            using (IAppointmentsDataAccess apptDa = CreateService<IAppointmentsDataAccess>())
            {
                // Both dates are reduced to short date strings. When the strings are equal, the
                // single-day query runs and stopDate is not passed on, so the time parts of the
                // two dates do not matter.
                var startDateShort = ApptsDAConverter.ToShortDateString(startDate);
                var stopDateShort = ApptsDAConverter.ToShortDateString(stopDate);

                // different methods for single day and multiple days
                if (startDateShort == stopDateShort)
                    appointments = apptDa.GetAppointments(resources, startDate, stopEncounterAtCheckOut, showCancelled).ToList();
                else
                    appointments = apptDa.GetAppointmentsInRange(resources, startDate, stopDate, stopEncounterAtCheckOut, showCancelled).ToList();
            }

            // appointments colors mapping
            IEnumerable<StatusColor> coloMap = null;
            // With no appointments the preferences engine is never created; coloMap stays null and
            // the color step below is skipped.
            if (appointments.Count > 0)
            {
                // get appointments status and color list
                using (var apptPref = CreateService<IAppointmentsPreferencesEngine>())
                {
                    coloMap = apptPref.GetStatusColors();
                }
            }

            foreach (Appointment appt in appointments)
            {
                // indicate if the user has privacy lock for the patient associated with each appointment
                appt.Restricted = IsPatientRestricted(appt.PrivacyLevel, appt.IncludeInd, appt.ExcludeInd);
                
                // apply color from config table
                if (appt.Status != null && coloMap != null)
                {
                    // Statuses are compared after ToUpper on both sides, so "arrived" matches
                    // "ARRIVED". The first matching entry wins, and an appointment whose status
                    // has no entry keeps its current DisplayColorString.
                    StatusColor apptColor = coloMap.FirstOrDefault(sc => sc.Status.ToUpper() == appt.Status.ToUpper());
                    if (apptColor != null)
                    {
                        appt.DisplayColorString = apptColor.Color;
                    }
                }

                // hd 101342  - POS application does not return Appt Time, just date
                // iOS app needs Appt Time - generate DateTime again (maybe can be set up in GetAppointments)
                if (appt.ApptDateShort != null && appt.ApptDateShort.Trim().Length == 8 && appt.BeginTime !=null && appt.BeginTime.Trim().Length == 4)
                {
                    // Rebuilds the start time from ApptDateShort in yyyyMMdd form and BeginTime in
                    // HHmm form. For example, BeginTime "0930" gives hour 9, minute 30 and second
                    // 0. The rebuild runs only when the trimmed lengths are exactly 8 and 4.
                    appt.ApptDate = new DateTime(int.Parse(appt.ApptDateShort.Substring(0, 4)), int.Parse(appt.ApptDateShort.Substring(4, 2)), int.Parse(appt.ApptDateShort.Substring(6, 2)), int.Parse(appt.BeginTime.Substring(0, 2)), int.Parse(appt.BeginTime.Substring(2, 2)), 0);
                }
            }

            return appointments;
        }

        /// <summary>
        /// Validates in a fixed order and throws on the first failure. It then checks every
        /// resource id against the resource list and the event id against the events service. It
        /// sets the derived fields, saves, and returns the same instance it was given.
        /// </summary>
        public Appointment Add(Appointment appt, IEnumerable<Guid> resourceIds)
        {
            var activity = Resources.AddingApptError;

            if(appt == null)
                throw new NullReferenceException(Resources.ApptIsNull + activity);
            // DateTime.MinValue is the default of an unset DateTime, so this check rejects a date
            // that was never assigned.
            if(appt.ApptDate == DateTime.MinValue || appt.ApptDate == DateTime.MaxValue)
                throw new ArgumentException(Resources.ApptDateRequired + activity);
            if(appt.Duration <= 0 )
                throw new ArgumentException(Resources.ApptDurationRequired + activity);
            if(appt.EventId == Guid.Empty)
                throw new ArgumentException(Resources.ApptEventIdRequired + activity);
            if(appt.PersonId == Guid.Empty)
                throw new ArgumentException(Resources.ApptPersonIdRequired + activity);
            if(appt.LocationId == Guid.Empty)
                throw new ArgumentException(Resources.ApptLocationIdRequired + activity);
            if(!string.IsNullOrEmpty(appt.Room) && appt.Room.Length > ApptRoomMaxLength)
                throw new ArgumentException(Resources.ApptRoomTooLong + activity);
            if(!string.IsNullOrEmpty(appt.Status) && appt.Status.Length > ApptStatusMaxLength)
                throw new ArgumentException(Resources.ApptStatusTooLong + activity);
            // resourceIds is enumerated several times: here, in the loop below and by
            // AddAppointment.
            if(resourceIds == null || !resourceIds.Any())
                throw new ArgumentException(Resources.ApptResourcesRequired + activity);

            // validate resourceIds
            IEnumerable<Resource> resources;
            using (var resrcDa = CreateService<IResourcesDataAccess>())
            {
                // The resource list is loaded once. Each requested id is then found by a linear
                // search through it, and the error message names the first id that does not match.
                resources = resrcDa.GetResources(false);
            }
            foreach (var resourceId in resourceIds)
            {
                if (!resources.Any(r => r.ResourceId == resourceId))
                    throw new ArgumentException(string.Format(Resources.ValidResourcesRequired, resourceId, activity));
            }
            
            // validate eventId
            using (var eventDa = CreateService<IEventsDataAccess>())
            {
                Event evt = eventDa.Get(appt.EventId);
                if (evt == null)
                    throw new ArgumentException(string.Format(Resources.ValidEventIdRequired, appt.EventId, activity));
            }
            
            // A new id is always generated, so any UniqueId the caller set is overwritten.
            appt.UniqueId = Guid.NewGuid();
            appt.ApptDateShort = appt.ApptDate.ToString("yyyyMMdd");
            appt.BeginTime = appt.ApptDate.ToString("HHmm");
            // EndTime is the start plus Duration minutes in HHmm form. For example, 09:30 plus 45
            // gives "1015"; 23:30 plus 60 gives "0030", because only the time part is kept.
            appt.EndTime = appt.ApptDate.AddMinutes(appt.Duration).ToString("HHmm");
            // A new appointment is always stored as not cancelled, whatever the caller sent.
            appt.Cancelled = false;

            // add to database
            using (var apptDa = CreateService<IAppointmentsDataAccess>())
            {
                apptDa.AddAppointment(appt, resourceIds);
            }

            return appt;
        }

        /// <summary>
        /// Requires only UniqueId and the same length limits as Add. The derived date and time
        /// strings are not recomputed here, so the caller must keep them consistent with ApptDate.
        /// </summary>
        public void Update(Appointment appt)
        {
            var activity = Resources.UpdatingApptError;

            if(appt == null)
                throw new NullReferenceException(Resources.ApptIsNull + activity);
            if(appt.UniqueId == Guid.Empty)
                throw new ArgumentException(Resources.ApptUniqueIdRequired + activity);
            if(!string.IsNullOrEmpty(appt.Room) && appt.Room.Length > ApptRoomMaxLength)
                throw new ArgumentException(Resources.ApptRoomTooLong + activity);
            if(!string.IsNullOrEmpty(appt.Status) && appt.Status.Length > ApptStatusMaxLength)
                throw new ArgumentException(Resources.ApptStatusTooLong + activity);

            using (var apptDa = CreateService<IAppointmentsDataAccess>())
            {
                apptDa.UpdateAppointment(appt);
            }
        }

        /// <summary>
        /// An empty id or an unknown appointment throws, while linked tasks, encounters or notes
        /// give Succeeded false with the explanation in ErrorMessage. The result starts as a
        /// success, and the same instance is returned on either path.
        /// </summary>
        public Result Delete(Guid apptId)
        {
            var activity = Resources.DeletingApptError;

            if(apptId == Guid.Empty)
                throw new ArgumentException(Resources.ApptUniqueIdRequired + activity);

            //Stop at check out
            var preference = PreferenceCache.Groups.Practice.SingleOrDefault(p => p.PracticeId == Session.PracticeId);
            var stopEncounterAtCheckOut = preference.Preference<bool>(PracticePreferenceKey.WF_APPT_STOP_AT_CHECK_OUT);
 
            Result result = new Result() { Succeeded = true, ErrorMessage = string.Empty };

            using (var apptDa = CreateService<IAppointmentsDataAccess>())
            {
                // The same practice preference that Get uses is passed into the lookup.
                Appointment appt = apptDa.GetAppointment(apptId, stopEncounterAtCheckOut);
                if (appt == null)
                    throw new ArgumentException(string.Format(Resources.ValidApptIdRequired, apptId, activity));

                // return an error if the appt is still associated with an encounter or task or note
                string errMsg = AllowUnlinkDeleteAppt(apptId, appt.PersonId, true);
                if (!String.IsNullOrEmpty(errMsg))
                {
                    // Returns before the slot is freed or anything is deleted, so a refused delete
                    // changes nothing.
                    result.Succeeded = false;
			        result.ErrorMessage = errMsg;
			        return result; 
                }

                // free the time block to allow others to book
                apptDa.UpdateSlotFromAppt(apptId, SlotFree);

                // delete appointment from database
                apptDa.DeleteAppointment(apptId);
            }

            return result;
            
        }

        /// <summary>
        /// Returns true as soon as the patient's privacy level is higher than the current user's
        /// level. After that, the user's patient share type decides. For example, with
        /// SelfOrExcludedSelf the patient is restricted when excludeInd is "Y" or includeInd is
        /// anything but "Y". With None or any share type not listed in the switch, the result is
        /// false.
        /// </summary>
        public bool IsPatientRestricted(int privacyLevel, string includeInd, string excludeInd)
        {
            var user = ListCache.Lists.Users.SingleOrDefault(u => u.UserId == Session.UserId); //get current logged in user
            var userPrivacyLevel = user.PrivacyLevel;
            if (privacyLevel > userPrivacyLevel)
                return true;

            // Only the exact string "Y" counts as excluded; "y", null or an empty string do not.
            var pseudoPrivacyEnabled = excludeInd == "Y";

            var patientShareType = UserFilterHelper.GetPatientShareType(Session.EnterpriseId, Session.PracticeId, Session.UserId);
            if (patientShareType != PatientShareType.None)
            {
                switch (patientShareType)
                {
                    case PatientShareType.SelfOrExcludedSelf:
                    case PatientShareType.SelfAndExcludedSelf:
                        {
                            return pseudoPrivacyEnabled || includeInd != "Y";
                        }
                    // Under this share type, includeInd plays no part and only the exclusion flag
                    // restricts access.
                    case PatientShareType.OrganizationShareExceptPseudoPrivacy:
                        {
                            //same as the webclient, epm breaks glass only when the patient has been marked excluded
                            return pseudoPrivacyEnabled;
                        }
                }
            }
            return false; 
        }

        //Appt Description - Deleting an appt 
        //"You are not allowed to UNLINK appointments is any of the following situations:
        //- It is associated with any tasks.  Delete the associated tasks first.
        //- It has an attached encounter.  Delete the attached encounter first.
        //- It has associated notes.  Delete the associated notes first."
        private string AllowUnlinkDeleteAppt(Guid apptId, Guid personId, bool delete)
        {
            // Returns an empty string when deletion is allowed. Otherwise it returns a heading, a
            // blank line and one line for each kind of link found. For example, tasks and notes
            // but no encounter give the heading followed by the task line and the notes line.
            var errMsg = String.Empty;

            // With no patient attached, none of the three counts are queried.
            if (personId == Guid.Empty) { return errMsg; }  //bypass the check if no patient associated with this appt 

            using (var apptDa = CreateService<IAppointmentsDataAccess>())
            {
	            //1.Count task associated with the appt
                var tasksCnt = apptDa.GetAssociatedTasksCount(apptId, personId);
                if (tasksCnt > 0)
                {
                	errMsg = errMsg + "   - It has associated tasks.  Delete the associated tasks first." + Environment.NewLine;
                }

                //2. Count encounter attached to the appt
                var encountersCnt = apptDa.GetLinkedEncountersCount(apptId);        
		        if (encountersCnt > 0)
                {
        		    errMsg = errMsg + "   - It has an attached encounter.  Delete the attached encounter first." + Environment.NewLine;
                }

                //3. Count notes associated with the appt
                var notesCnt = apptDa.GetAssociatedNotesCount(apptId);      
		        if (notesCnt > 0)
                {
			        errMsg = errMsg + "   - It has associated notes.  Delete the associated notes first." + Environment.NewLine;
                }
            }

            if (!String.IsNullOrEmpty(errMsg))
            {
                // The delete flag only picks the heading, delete or unlink; the checks themselves
                // are the same either way.
                var errMsg2 = delete ? Resources.CannotDeleteAppt : Resources.CannotUnlinkAppt;
	            return errMsg2 + Environment.NewLine + Environment.NewLine + errMsg;
            }
            return errMsg;

        }  //AllowUnlinkDeleteAppt


    }
}
