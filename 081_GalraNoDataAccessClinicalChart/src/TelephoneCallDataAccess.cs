/*
 * Reads and writes telephone-call encounters for one patient: a header row in telephone_call_, one
 * child row per call kind (medical question, medication management, outgoing, other) and a log of
 * notes in telephone_contact_. Add creates the header and child rows and, when it created the
 * header, writes view history and template audit rows. The Get*Detail methods load a child row
 * with contact info, earlier notes and pick lists. The public Update* methods snapshot the stored
 * row, write the new values, then log the free-text comment and a generated summary of changes as
 * new notes, with the person taken from the mobile context of Session.
 */
#region NameSpaces

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ServiceModel;
using GalraNo.Contract.ClinicalChart;
using GalraNo.Contract.Mobile.ClinicalChart;
using GalraNo.Core;
using GalraNo.Data;
using static GalraNo.iFX.Cache.ListCache;
using GalraNo.iFX.Core;
using GalraNo.iFX.Data.Entity;
using GalraNo.iFX.Formatter;
using RenvoVo.Server;
using StructureMap;
using ITelephoneCallDataAccess=GalraNo.DataAccess.ClinicalChart.ITelephoneCallDataAccess;

#endregion

namespace GalraNo.DataAccess.ClinicalChart
{
    /// <summary>
    /// Data access service for telephone-call templates. Every public method opens its own
    /// DatabaseClient on the main database, and the private helpers take that client as a parameter
    /// so that one logical operation runs its queries on a single connection. Apart from the two id
    /// fields below, the class keeps no state between calls; the session user, time zone and
    /// patient are read from Session on each call.
    /// </summary>
    [IxlaTra]
    [InProcServiceBehavior]
    public class TelephoneCallDataAccess: InProcServiceBase, ITelephoneCallDataAccess
    {
        /// <summary>
        /// Enterprise id used to filter patient_ rows in GetContactInfo. It is set by either
        /// constructor and overwritten from Session by GetSummary and the four Get*Detail methods,
        /// so GetContactInfo sees the session value whenever it is reached through those methods.
        /// </summary>
        private string m_enterpriseId = String.Empty;
        /// <summary>
        /// Practice id that pairs with m_enterpriseId; it is set and refreshed at the same points
        /// and read by the same query in GetContactInfo.
        /// </summary>
        private string m_practiceId = String.Empty;
        /// <summary>
        /// Selects one medical-question child row by encounter id, with the medquest status from
        /// the telephone_call_ header added through a LEFT OUTER JOIN, so a missing header gives a
        /// null status rather than no row. GetMedicalQuestionDetail and UpdateMedicalQuestion both
        /// read it, which keeps the loaded entity and the pre-update snapshot in the same shape.
        /// </summary>
        private const string SqlMedQuest = "SELECT tc.enc_id, tc.txt_contact_type, tc.txt_call_time, tc.chk_patient, tc.txt_name, tc.txt_relationship, tc.txt_urgency, tc.txt_concern, tc.txt_duration, tc.txt_comment, tc.chk_sched_appt, tc.txt_appt_when, tc.chk_referral, tc.txt_send_ref, tc.chk_new_med, tc.txt_new_med, tc.chk_adjust_med, tc.txt_adjust_med, tc.chk_send_results, tc.txt_test_resul, tc.chk_counsel_pt, tc.txt_counsel_pt, tc.chk_other_action, tc.txt_other, tc.opt_preferred_contact, tc.txt_task_priority, tc.chk_com_appt, tc.chk_com_referral, tc.chk_com_new_med, tc.chk_com_adjust, tc.chk_com_send_res, tc.chk_com_counsel, tc.chk_com_other, tc.txt_call_date, tc.txt_phone_other, tc.txt_phone_other_ext,tc.chk_already_saved, tc.txt_call_takenby, tc.txt_tasked_to, tc.txt_call_takenby_uid, tc.txt_tasked_to_uid,  tc.txt_call_type, telephone_call_.opt_medquest_status FROM telephone_med_quest_ tc LEFT OUTER JOIN telephone_call_ ON telephone_call_.enc_id = tc.enc_id WHERE tc.enc_id = @encId";

        /// <summary>
        /// Selects one medication-management child row by encounter id and widens it with three
        /// LEFT OUTER JOINs: the sig descriptions from telephone_med_prescribe_, the status and
        /// renewal flag from telephone_call_, and the two stored pharmacies of the patient from
        /// patient_ joined on person_id. Each of the six medication slots contributes its name,
        /// strength, comment and seven action flags.
        /// </summary>
        private const string SqlMedMngt = "SELECT tc.txt_contact_type,tc.txt_call_time,tc.chk_patient,tc.txt_name,tc.txt_relationship,tc.txt_urgency,tc.txt_concern,tc.txt_duration,tc.txt_comment,tc.opt_preferred_contact,tc.txt_task_priority,tc.txt_call_date,tc.txt_phone_other,tc.txt_phone_other_ext,tc.txt_call_takenby,tc.txt_tasked_to,tc.txt_call_takenby_uid,tc.txt_tasked_to_uid,tc.txt_call_type,tc.txt_contact_type_hld,tc.txt_relationship_hld,tc.txt_initial_user_name,tc.pre_pharmacy,tc.RxRefill_PharSelect,tc.chk_req_notification,tc.txt_notification,tc.txt_return_call,tc.txt_ext,tc.txt_email,tc.txt_med,tc.txt_med2,tc.txt_med3,tc.txt_med4,tc.txt_med5,tc.txt_med6,tc.opt_med_pop,tc.opt_med_pop1,tc.opt_med_pop2,tc.opt_med_pop3,tc.opt_med_pop4,tc.opt_med_pop5,tc.opt_med_pop6,tc.txt_strength1,tc.txt_strength2,tc.txt_strength3,tc.txt_strength4,tc.txt_strength5,tc.txt_strength6,tc.txt_com_qu_ref1,tc.txt_com_qu_ref2,tc.txt_com_qu_ref3,tc.txt_com_qu_ref4,tc.txt_com_qu_ref5,tc.txt_com_qu_ref6,tc.chk_not_approved,tc.chk_not_approved2,tc.chk_not_approved3,tc.chk_not_approved4,tc.chk_not_approved5,tc.chk_not_approved6,tc.chk_e_rx,tc.chk_e_rx2,tc.chk_e_rx3,tc.chk_e_rx4,tc.chk_e_rx5,tc.chk_e_rx6,tc.chk_printed,tc.chk_printed2,tc.chk_printed3,tc.chk_printed4,tc.chk_printed5,tc.chk_printed6,tc.chk_approved,tc.chk_approved2,tc.chk_approved3,tc.chk_approved4,tc.chk_approved5,tc.chk_approved6,tc.chk_appt_sched,tc.chk_appt_sched2,tc.chk_appt_sched3,tc.chk_appt_sched4,tc.chk_appt_sched5,tc.chk_appt_sched6,tc.chk_call,tc.chk_call2,tc.chk_call3,tc.chk_call4,tc.chk_call5,tc.chk_call6,tc.chk_fax,tc.chk_fax2,tc.chk_fax3,tc.chk_fax4,tc.chk_fax5,tc.chk_fax6, mp.txt_sig_desc1, mp.txt_sig_desc2, mp.txt_sig_desc3, mp.txt_sig_desc5, mp.txt_sig_desc6, mp.txt_sig_desc7,telephone_call_.opt_medmngt_status, telephone_call_.chk_rx_renewal_dp,patient_.pharm_1,patient_.pharm_phone1,patient_.pharm1Fax,patient_.pharm_2,patient_.pharm_phone2,patient_.pharm2Fax  FROM Telephone_med_mngt_ tc LEFT OUTER JOIN telephone_med_prescribe_ mp ON mp.enc_id = tc.enc_id LEFT OUTER JOIN telephone_call_ ON telephone_call_.enc_id = tc.enc_id LEFT OUTER JOIN patient_ ON patient_.person_id = tc.person_id WHERE tc.enc_id = @encId";

        /// <summary>
        /// Selects one outgoing-call child row by encounter id with the outgoing status from
        /// telephone_call_; the six chk_action_n and txt_actions_n pairs are the columns that
        /// UpdateOutgoingCall writes and GetOutgoingCallComments compares.
        /// </summary>
        private const string SqlOutgoingCall = "SELECT tc.enc_id,tc.txt_contact_type, tc.txt_call_time, tc.chk_patient, tc.txt_name, tc.txt_relationship, tc.txt_urgency, tc.txt_comment, tc.chk_action_1, tc.txt_actions_1, tc.chk_action_2, tc.txt_actions_2, tc.chk_action_3, tc.txt_actions_3, tc.chk_action_4, tc.txt_actions_4, tc.chk_action_5, tc.txt_actions_5, tc.chk_action_6, tc.txt_actions_6, tc.opt_preferred_contact, tc.txt_task_priority, tc.txt_call_date, tc.txt_phone_other, tc.txt_phone_other_ext, tc.chk_already_saved, tc.txt_call_takenby, tc.txt_tasked_to, tc.txt_call_takenby_uid, tc.txt_tasked_to_uid, tc.txt_call_type, telephone_call_.opt_outgoingcall_status  FROM telephone_outgoing_ tc LEFT OUTER JOIN telephone_call_ ON telephone_call_.enc_id = tc.enc_id WHERE tc.enc_id = @encId";

        /// <summary>
        /// Selects one other-call child row by encounter id with its status from telephone_call_;
        /// it carries seven action pairs plus seven chk_com_actn completion flags, matching the
        /// columns written by UpdateOtherCall.
        /// </summary>
        private const string SqlOtherCall = "SELECT tc.enc_id, tc.txt_contact_type, tc.txt_call_time, tc.chk_patient, tc.txt_name, tc.txt_relationship, tc.txt_urgency, tc.txt_comment, tc.chk_action_1, tc.txt_actions_1, tc.chk_action_2, tc.txt_actions_2, tc.chk_action_3, tc.txt_actions_3, tc.chk_action_4, tc.txt_actions_4, tc.chk_action_5, tc.txt_actions_5, tc.chk_action_6, tc.txt_actions_6, tc.chk_action_7, tc.txt_actions_7, tc.opt_preferred_contact, tc.txt_task_priority, tc.chk_com_act1, tc.chk_com_act2, tc.chk_com_act3, tc.chk_com_act4, tc.chk_com_act5, tc.chk_com_act6, tc.chk_com_act7, tc.txt_call_date, tc.txt_phone_other, tc.txt_phone_other_ext, tc.chk_already_saved, tc.txt_call_takenby, tc.txt_tasked_to, tc.txt_call_takenby_uid, tc.txt_tasked_to_uid, tc.txt_call_type, telephone_call_.opt_other_status  FROM telephoneother_ tc LEFT OUTER JOIN telephone_call_ ON telephone_call_.enc_id = tc.enc_id WHERE tc.enc_id = @encId";

        #region Inherited Method

        /// <summary>
        /// Parameterless constructor used by the service host; it copies the ids from Session when
        /// one exists and otherwise leaves both fields as empty strings.
        /// </summary>
        [DefaultConstructor]
        public TelephoneCallDataAccess()
        {
            // Session may be null at construction time, so the fields can stay empty here; the
            // public read methods copy them again from Session before they are used.
            if (Session != null)
            {
                m_enterpriseId = Session.EnterpriseId;
                m_practiceId = Session.PracticeId;
            }
        }

        /// <summary>
        /// Constructor with explicit parameters
        /// </summary>
        /// <param name="enterpriseId"></param>
        /// <param name="practiceId"/>
        public TelephoneCallDataAccess(string enterpriseId, string practiceId)
        {
            // Sets the ids directly, with no Session lookup; GetSummary and the Get*Detail methods
            // still replace these values whenever Session is not null.
            m_enterpriseId = enterpriseId;
            m_practiceId = practiceId;
        }

        /// <summary>
        /// Builds the pick lists for the medical-question, outgoing and other-call screens by
        /// running one mstr_lists query seven times on a single connection, once per list type, and
        /// storing each result as a list of item descriptions. If a list type has no active rows,
        /// that property becomes an empty list rather than null.
        /// </summary>
        public TelephoneCallSettings GetTelephoneCallSettings()
        {
            var callSettings = new TelephoneCallSettings();

            using (var dbclient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                // Only rows not deleted and marked to show in the EMR are returned, ordered by
                // list_order and then by description, so items sharing an order value are listed
                // alphabetically.
                string strSql = "SELECT mstr_list_item_desc,list_order FROM mstr_lists WHERE delete_ind ='N' AND show_in_emr_ind ='Y' AND mstr_list_type=@mstrListType ORDER BY list_order,mstr_list_item_desc";
                // The parameter list is cleared and refilled before each following query, so each
                // execution binds exactly one @mstrListType value while the SQL text stays the
                // same.
                var parameters = new List<SmartParam>() { new SmartParam("@mstrListType", "telephone_type") };

                using (var contactTypes = new SmartDataTable(strSql, dbclient, parameters.ToArray()))
                {
                    callSettings.ContactTypes = GetMstrList(contactTypes);
                }
                
                // Clearing first matters: a second @mstrListType parameter in the array would bind
                // the same name twice.
                parameters.Clear();
                parameters.Add(new SmartParam("@mstrListType", "relationship"));
                using (var relationships = new SmartDataTable(strSql, dbclient, parameters.ToArray()))
                {
                    callSettings.Relationships = GetMstrList(relationships);
                }

                parameters.Clear();
                parameters.Add(new SmartParam("@mstrListType", "priority"));
                using (var priorities = new SmartDataTable(strSql, dbclient, parameters.ToArray()))
                {
                    callSettings.Priorities = GetMstrList(priorities);
                }
                parameters.Clear();
                // List type keys are passed verbatim, including spaces and capitals, so they must
                // match the mstr_list_type values exactly as stored.
                parameters.Add(new SmartParam("@mstrListType", "Call urgency"));
                using (var urgency = new SmartDataTable(strSql, dbclient, parameters.ToArray()))
                {
                    callSettings.UrgencyList = GetMstrList(urgency);
                }
                parameters.Clear();
                parameters.Add(new SmartParam("@mstrListType", "Telephone appt"));
                using (var appointmentSchedule = new SmartDataTable(strSql, dbclient, parameters.ToArray()))
                {
                    callSettings.AppointmentScheduleList = GetMstrList(appointmentSchedule);
                }
                parameters.Clear();
                parameters.Add(new SmartParam("@mstrListType", "specialty"));
                using (var referral = new SmartDataTable(strSql, dbclient, parameters.ToArray()))
                {
                    callSettings.ReferralList = GetMstrList(referral);
                }
                parameters.Clear();
                parameters.Add(new SmartParam("@mstrListType", "Call Reason"));
                using (var reason = new SmartDataTable(strSql, dbclient, parameters.ToArray()))
                {
                    callSettings.CallReason = GetMstrList(reason);
                }

            }
            // The connection is disposed before returning; every list has been copied into a
            // List<string>, so nothing returned depends on the open tables.
            return callSettings;
        }

        /// <summary>
        /// Copies the mstr_list_item_desc column of every row, in the order the query returned
        /// them, into a new list; list_order is selected by the callers but not copied.
        /// </summary>
        private IEnumerable<string> GetMstrList(SmartDataTable smartDataTable)
        {
            var output = new List<String>();
            foreach (var smartRow in smartDataTable)
            {
                // ToString on the cell gives the text value for each row; the other column of the
                // row is ignored.
                output.Add(smartRow["mstr_list_item_desc"].ToString());
            }
            return output;
        }

        /// <summary>
        /// Lists the telephone-call encounters of the current mobile patient, newest first, each
        /// carrying the distinct contact reasons logged for it. Encounters with no
        /// telephone_contact_ rows are removed from the result, so a call that was added but never
        /// saved with a note does not appear.
        /// </summary>
        public IEnumerable<TelephoneCallListing> GetSummary()
        {
            // Stays null only if the query throws; otherwise it is replaced by the mapped list,
            // which may be empty.
            List<TelephoneCallListing> telephoneCallSummaryListings = null;
            Guid personId = Guid.Empty;

            // Without a Session, personId stays Guid.Empty and the ids keep their constructor
            // values, so the query normally matches no encounters.
            if (Session != null)
            {
                m_enterpriseId = Session.EnterpriseId;
                m_practiceId = Session.PracticeId;
                var mobileContext = Session.GetContext<GalraNo.Contract.Mobile.MobileContext>();
                // The patient comes only from the mobile context; this method has no parameter to
                // choose another person.
                personId = mobileContext.PersonId;
            }

            // The same three values filter the encounter list; @personId is bound again for each
            // reason lookup below.
            var parameters = new List<SmartParam>()
                                 {
                                     new SmartParam("@enterpriseId", m_enterpriseId),
                                     new SmartParam("@practiceId", m_practiceId),
                                     new SmartParam("@personId", personId)
                                 };

            // Joins each telephone_call_ header to its patient_encounter row; because the WHERE
            // clause tests p columns, headers with no matching encounter in this enterprise,
            // practice and person are dropped. Sorting by enc_id after the timestamp gives a
            // stable order for encounters sharing a timestamp.
            using (var dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver,
                                                      Settings.MainDbConnectionString))
            using (
                var table =
                    new SmartDataTable(
                        "SELECT p.enc_timestamp, p.enc_id, p.enc_timestamp_tz, telephone_call_.msg_date, " +
                        "telephone_call_.taken_by, telephone_call_.call_details " +
                        " FROM telephone_call_ LEFT OUTER JOIN patient_encounter p ON telephone_call_.enc_id = p.enc_id " 
                        + " WHERE p.enterprise_id = @enterpriseId AND " 
                        + " p.practice_id = @practiceId AND p.person_id = @personId ORDER BY p.enc_timestamp DESC, p.enc_id DESC ", dbClient,
                        parameters.ToArray()))

            {
                // Each row becomes one TelephoneCallListing; the reasons are filled in per item by
                // the loop below.
                telephoneCallSummaryListings = new EntityHelper<TelephoneCallListing>(table).ToList();
                var selectParameters = new List<SmartParam>();
                // The list is edited while it is walked, so the loop uses an index and steps back
                // after each removal rather than a foreach.
                for (int i = 0; i < telephoneCallSummaryListings.Count; i++)
                {
                    // One parameter list is reused for every encounter; clearing it first avoids
                    // binding @encId twice.
                    selectParameters.Clear();
                    selectParameters.Add(new SmartParam("@personId", personId));
                    selectParameters.Add(new SmartParam("@encId", telephoneCallSummaryListings[i].EncounterId));


                    // DISTINCT collapses repeated reasons, so an encounter with five notes all
                    // logged as Outgoing yields the single reason Outgoing.
                    using (
                        var rsCall =
                            new SmartDataTable(
                                "SELECT DISTINCT ex.txt_reason FROM telephone_contact_ ex" +
                                " WHERE ex.enc_id = @encId AND ex.person_id = @personId",
                                dbClient, selectParameters.ToArray()))
                    {
                        // No contact rows means the encounter has never had a note logged, and it
                        // is dropped from the listing.
                        if (rsCall.Count == 0)
                        {
                            telephoneCallSummaryListings.RemoveAt(i);
                            // Example with listings A, B, C where B has no notes: at i = 1 B is
                            // removed, i goes back to 0, the loop increments it to 1, and C, now
                            // at index 1, is checked next.
                            i--;
                            continue;
                        }

                        var reasonList = new List<string>();
                        foreach (SmartRow dr in rsCall)
                        {
                            reasonList.Add(dr["txt_reason"].ToString());
                        }
                        // The reasons replace whatever the mapping put in Reason, in the order the
                        // database returned them.
                        telephoneCallSummaryListings[i].Reason = reasonList;
                    }
                }
            }
            // Returns the filtered list, which is empty when the patient has no telephone
            // encounters with notes.
            return telephoneCallSummaryListings;
        }

        /// <summary>
        /// Reports whether the telephone templates are installed by asking the SQL Server catalog
        /// view sysobjects how many user tables (xtype 'U') are named telephone_med_quest_. Only
        /// that table is checked; the other child tables are assumed to come with it.
        /// </summary>
        public bool ViewTelephoneCallsAllowed()
        {
            List<SmartParam> lstSmartParms = new List<SmartParam>();
            lstSmartParms.Add(new SmartParam("@tableName", "telephone_med_quest_", ParameterDirection.Input));
            using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                // COUNT(*) always returns one row, so the Count check below only guards against an
                // empty result from the client.
                using (SmartDataTable dtcount = new SmartDataTable("SELECT COUNT(*) FROM sysobjects WHERE xtype = 'U' AND name = @tableName", dbClient, lstSmartParms.ToArray()))
                {
                    if (dtcount.Count > 0)
                    {
                        // Reads the count as a 16-bit value; only a count of exactly 1 allows
                        // telephone calls, and 0 or any other value falls through to false.
                        short count = dtcount[0][0].GetInt16();
                        if (count == 1)
                        {
                            return true;
                        }
                    }
                }
            }
            // Also reached when the query returned no rows at all.
            return false;
        }

        /// <summary>
        /// Loads one medical-question record for the encounter and adds the patient contact info,
        /// the notes logged under the reason Medical Question, and the pick lists. If the child row
        /// does not exist, the result is a MedicalQuestion holding only the encounter id plus those
        /// three attachments.
        /// </summary>
        public MedicalQuestion GetMedicalQuestionDetail(Guid encounterId)
        {
            // The ids are refreshed here because GetContactInfo, called below, filters on them.
            if (Session != null)
            {
                m_enterpriseId = Session.EnterpriseId;
                m_practiceId = Session.PracticeId;
            }

            // Default result kept when the query returns no row, so callers always get an object
            // with EncounterId set.
            var medicalQuestion = new MedicalQuestion { EncounterId = encounterId };

            using (var dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                var parameters = new List<SmartParam>();
                parameters.Add(new SmartParam("@encId", encounterId));

                using (var table = new SmartDataTable(SqlMedQuest, dbClient, parameters.ToArray()))
                {
                    // FirstOrDefault takes the first row only; enc_id is expected to identify at
                    // most one child row.
                    medicalQuestion = new EntityHelper<MedicalQuestion>(table).FirstOrDefault() ?? medicalQuestion;
                }
                // Contact info is looked up by the session patient, not by the encounter; it is
                // null when the patient has no patient_ row in the current enterprise and
                // practice.
                medicalQuestion.ContactInfo = GetContactInfo(dbClient);
                // The reason string must equal the txt_reason written by UpdateMedicalQuestion, or
                // the earlier notes will not be found.
                medicalQuestion.ContactDetails = GetContactDetails(encounterId, "Medical Question", dbClient);
            }
            // Called after the using block closes, so the pick lists are read on a second
            // connection.
            medicalQuestion.Settings = GetTelephoneCallSettings();
            return medicalQuestion;
        }
       
        /// <summary>
        /// Builds the pick lists for the medication-management screen with the same mstr_lists
        /// query as GetTelephoneCallSettings, but for five list types: contact types,
        /// relationships, urgency, patient notification and priorities.
        /// </summary>
        public MedicationManagementSettings GetMedicationManagementSettings()
        {
            var medMngtSettings= new MedicationManagementSettings();

            using (var dbclient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                string strSql = "SELECT mstr_list_item_desc,list_order FROM mstr_lists WHERE delete_ind ='N' AND show_in_emr_ind ='Y' AND mstr_list_type=@mstrListType ORDER BY list_order,mstr_list_item_desc";
                var parameters = new List<SmartParam>() { new SmartParam("@mstrListType", "telephone_type") };

                using (SmartDataTable contactTypes= new SmartDataTable(strSql, dbclient, parameters.ToArray()))
                {
                    medMngtSettings.ContactTypes = GetMstrList(contactTypes);
                }

                parameters.Clear();
                parameters.Add(new SmartParam("@mstrListType", "relationship"));

                using (SmartDataTable relationships = new SmartDataTable(strSql, dbclient, parameters.ToArray()))
                {
                    medMngtSettings.Relationships = GetMstrList(relationships);
                }

                parameters.Clear();
                parameters.Add(new SmartParam("@mstrListType", "Call urgency"));

                using (SmartDataTable urgency = new SmartDataTable(strSql, dbclient, parameters.ToArray()))
                {
                    medMngtSettings.UrgencyList = GetMstrList(urgency);
                }

                parameters.Clear();
                // This list type exists only for medication management and feeds NotificationList.
                parameters.Add(new SmartParam("@mstrListType", "Patient_notification"));

                using (SmartDataTable notification = new SmartDataTable(strSql, dbclient, parameters.ToArray()))
                {
                    medMngtSettings.NotificationList = GetMstrList(notification);
                }

                parameters.Clear();
                parameters.Add(new SmartParam("@mstrListType", "priority"));

                using (SmartDataTable priorities = new SmartDataTable(strSql, dbclient, parameters.ToArray()))
                {
                    medMngtSettings.Priorities = GetMstrList(priorities);
                }
            }
            // Each property holds a list, empty when the list type has no active rows.
            return medMngtSettings;
        }

        /// <summary>
        /// Loads one medication-management record for the encounter, with contact info, the notes
        /// logged under the reason Medication Management, and the medication-management pick lists.
        /// As with the other detail methods, a missing child row leaves an object holding only the
        /// encounter id.
        /// </summary>
        public MedicationManagement GetMedicationManagementDetail(Guid encounterId)
        {
            if (Session != null)
            {
                m_enterpriseId = Session.EnterpriseId;
                m_practiceId = Session.PracticeId;
            }
            var medicationManagement = new MedicationManagement { EncounterId = encounterId };

            using (var dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                var parameters = new List<SmartParam>();
                parameters.Add(new SmartParam("@encId", encounterId));

                using (var table = new SmartDataTable(SqlMedMngt, dbClient, parameters.ToArray()))
                {
                    // The joined query can return more than one row if telephone_med_prescribe_
                    // holds several rows for the encounter; only the first is used.
                    medicationManagement = new EntityHelper<MedicationManagement>(table).FirstOrDefault() ?? medicationManagement;
                }
                medicationManagement.ContactInfo = GetContactInfo(dbClient);
                // The reason text matches the one written by UpdateMedicationManagement.
                medicationManagement.ContactDetails = GetContactDetails(encounterId, "Medication Management", dbClient);
            }
            // Uses GetMedicationManagementSettings, not GetTelephoneCallSettings, because this
            // screen needs the notification list.
            medicationManagement.Settings = GetMedicationManagementSettings();
            return medicationManagement;
        }

        /// <summary>
        /// Loads one outgoing-call record the same way as the other detail methods: the child row
        /// or a default, then contact info, the notes logged under Outgoing, and the shared
        /// telephone pick lists.
        /// </summary>
        public OutgoingCall GetOutgoingCallDetail(Guid encounterId)
        {
            if (Session != null)
            {
                m_enterpriseId = Session.EnterpriseId;
                m_practiceId = Session.PracticeId;
            }
            var outgoingCall = new OutgoingCall { EncounterId = encounterId };

            using (var dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                var parameters = new List<SmartParam>();
                parameters.Add(new SmartParam("@encId", encounterId));

                using (var table = new SmartDataTable(SqlOutgoingCall, dbClient, parameters.ToArray()))
                {
                    outgoingCall = new EntityHelper<OutgoingCall>(table).FirstOrDefault() ?? outgoingCall;
                }
                outgoingCall.ContactInfo = GetContactInfo(dbClient);
                // Outgoing is the txt_reason that UpdateOutgoingCall writes on its notes.
                outgoingCall.ContactDetails = GetContactDetails(encounterId, "Outgoing", dbClient);
            }
            outgoingCall.Settings = GetTelephoneCallSettings();
            return outgoingCall;
        }

        /// <summary>
        /// Loads one other-call record: the child row or a default, contact info, the notes logged
        /// under Other, and the shared telephone pick lists.
        /// </summary>
        public OtherCall GetOtherCallDetail(Guid encounterId)
        {
            if (Session != null)
            {
                m_enterpriseId = Session.EnterpriseId;
                m_practiceId = Session.PracticeId;
            }
            var otherCall = new OtherCall { EncounterId = encounterId };

            using (var dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                var parameters = new List<SmartParam>();
                parameters.Add(new SmartParam("@encId", encounterId));

                using (var table = new SmartDataTable(SqlOtherCall, dbClient, parameters.ToArray()))
                {
                    otherCall = new EntityHelper<OtherCall>(table).FirstOrDefault() ?? otherCall;
                }

                otherCall.ContactInfo = GetContactInfo(dbClient);
                // Other is the txt_reason written by UpdateOtherCall.
                otherCall.ContactDetails = GetContactDetails(encounterId, "Other", dbClient);
            }
            otherCall.Settings = GetTelephoneCallSettings();
            return otherCall;
        }

        /// <summary>
        /// Public wrapper that opens a connection and delegates to the private overload; strReason
        /// selects which call kind's notes are returned, and the patient comes from the session
        /// mobile context.
        /// </summary>
        public IEnumerable<ContactDetail> GetContactDetails(Guid encounterId, string strReason)
        {
            using (var dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                // Returning inside the using disposes the client only after the private overload
                // has materialised the rows into an array.
                return GetContactDetails(encounterId, strReason,dbClient);
            }
        }

        /// <summary>
        /// Saves an edited medical question and logs it. The stored row is read first as a
        /// snapshot, then the private overload writes the new values and marks the header. On
        /// success up to two notes are added: the free-text comment as entered, and a generated
        /// summary of actions newly checked, completed or changed. The result carries the insert
        /// outcome and the template id; if the update fails, SuccessFlag stays false and no notes
        /// are written.
        /// </summary>
        public TelephoneCallResult UpdateMedicalQuestion(MedicalQuestion medQuest)
        {
            var result = new TelephoneCallResult { SuccessFlag = false };
            using (var dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                var parameters = new List<SmartParam>();
                parameters.Add(new SmartParam("@encId", medQuest.EncounterId));
                MedicalQuestion mq = null;

                // The snapshot must be taken before the update; read afterwards, it would equal
                // the new values and GetMedQuestionComments would find no changes to report.
                using (var table = new SmartDataTable(SqlMedQuest, dbClient, parameters.ToArray()))
                {
                    mq = new EntityHelper<MedicalQuestion>(table).FirstOrDefault();
                }

                // Returns true only when both the child row and the telephone_call_ header were
                // each updated in exactly one row.
                if (UpdateMedicalQuestion(medQuest, dbClient))
                {
                    var contactDetails = new List<ContactDetail>();
                    ContactDetail cd = null;
                    // A comment that is null, empty or only whitespace adds no note.
                    if (!String.IsNullOrWhiteSpace(medQuest.Comments))
                    {
                        cd = new ContactDetail();
                        cd.UniqueId = Guid.NewGuid();
                        cd.Comments = medQuest.Comments;
                        cd.ContactBy = medQuest.Relationship;
                        cd.Reason = "Medical Question";
                        cd.Type = medQuest.ContactType;
                        cd.TaskedTo = medQuest.TaskedTo;
                        contactDetails.Add(cd);
                    }
                    // The snapshot is not null here in practice: the update just changed exactly
                    // one row for this encounter, so the read above found it.
                    var comments = GetMedQuestionComments(medQuest, mq);

                    if (!String.IsNullOrWhiteSpace(comments))
                    {
                        cd = new ContactDetail();
                        cd.UniqueId = Guid.NewGuid();
                        // The summary is trimmed; the user comment above is stored as entered.
                        cd.Comments = comments.Trim();
                        cd.ContactBy = medQuest.Relationship;
                        cd.Reason = "Medical Question";
                        cd.Type = medQuest.ContactType;
                        cd.TaskedTo = medQuest.TaskedTo;
                        contactDetails.Add(cd);
                    }

                    // With no comment and no detected changes, the list is empty and
                    // AddTelephoneContact returns true without writing.
                    result.SuccessFlag = AddTelephoneContact(medQuest.EncounterId, contactDetails, dbClient);
                    // Looked up by the fixed template name, without the trailing underscore of the
                    // table name; TemplateId is an empty string when no such template exists.
                    result.TemplateId = GetTemplateId("telephone_med_quest", dbClient);
                    return result;
                }
            }
            // Reached only when the private update failed; the result still has SuccessFlag false
            // and no TemplateId.
            return result;
        }

        /// <summary>
        /// Saves an edited medication-management record following the same snapshot, update, notes
        /// sequence as UpdateMedicalQuestion. The difference is in the notes: GetMedMngtComments
        /// returns one summary per medication slot, each becoming its own note, and these notes
        /// carry no TaskedTo value.
        /// </summary>
        public TelephoneCallResult UpdateMedicationManagement(MedicationManagement medMngt)
        {
            var result = new TelephoneCallResult { SuccessFlag = false };
            using (var dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                var parameters = new List<SmartParam>();
                parameters.Add(new SmartParam("@encId", medMngt.EncounterId));
                MedicationManagement mm = null;

                using (var table = new SmartDataTable(SqlMedMngt, dbClient, parameters.ToArray()))
                {
                    // Snapshot read before the update so that per-slot comparisons see the old
                    // medication names, flags and comments.
                    mm = new EntityHelper<MedicationManagement>(table).FirstOrDefault();
                }

                if (UpdateMedicationManagement(medMngt, dbClient))
                {
                    var contactDetails = new List<ContactDetail>();
                    ContactDetail cd = null;
                    // Unlike the medical-question and other-call notes, TaskedTo is not set on
                    // medication-management notes, so txt_tasked_to is written as an empty string.
                    if (!String.IsNullOrWhiteSpace(medMngt.Comments))
                    {
                        cd = new ContactDetail();
                        cd.UniqueId = Guid.NewGuid();
                        cd.Comments = medMngt.Comments;
                        cd.ContactBy = medMngt.Relationship;
                        cd.Reason = "Medication Management";
                        cd.Type = medMngt.ContactType;
                        contactDetails.Add(cd);
                    }
                    // Up to six strings, one per slot whose medication text is filled in and has
                    // something new to report.
                    var comments = GetMedMngtComments(medMngt, mm);
                    // Blank entries are skipped, so at most six summary notes plus the free-text
                    // note can be added per save.
                    foreach(String comment in comments)
                    {
                        if (!String.IsNullOrWhiteSpace(comment))
                        {
                            cd = new ContactDetail();
                            cd.UniqueId = Guid.NewGuid();
                            cd.Comments = comment.Trim();
                            cd.ContactBy = medMngt.Relationship;
                            cd.Reason = "Medication Management";
                            cd.Type = medMngt.ContactType;
                            contactDetails.Add(cd);
                        }
                    }

                    // Notes are inserted in list order: the user comment first, then slot 1
                    // through slot 6.
                    result.SuccessFlag = AddTelephoneContact(medMngt.EncounterId, contactDetails, dbClient);
                    // The template name here differs in case from the medical-question one; the
                    // lookup uses it exactly as written.
                    result.TemplateId = GetTemplateId("Telephone_med_mngt", dbClient);
                    return result;
                }
            }
            return result;
        }

        /// <summary>
        /// Saves an edited outgoing call with the same snapshot, update, notes sequence; the
        /// generated summary lists only actions newly checked since the snapshot, and neither note
        /// carries TaskedTo.
        /// </summary>
        public TelephoneCallResult UpdateOutgoingCall(OutgoingCall outgoingCall)
        {
            var result = new TelephoneCallResult { SuccessFlag = false };
            using (var dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                var parameters = new List<SmartParam>();
                parameters.Add(new SmartParam("@encId", outgoingCall.EncounterId));
                OutgoingCall oc = null;

                using (var table = new SmartDataTable(SqlOutgoingCall, dbClient, parameters.ToArray()))
                {
                    oc = new EntityHelper<OutgoingCall>(table).FirstOrDefault();
                }

                if (UpdateOutgoingCall(outgoingCall, dbClient))
                {
                    var contactDetails = new List<ContactDetail>();
                    ContactDetail cd = null;
                    if (!String.IsNullOrWhiteSpace(outgoingCall.Comments))
                    {
                        cd = new ContactDetail();
                        cd.UniqueId = Guid.NewGuid();
                        cd.Comments = outgoingCall.Comments;
                        cd.ContactBy = outgoingCall.Relationship;
                        cd.Reason = "Outgoing";
                        cd.Type = outgoingCall.ContactType;
                        contactDetails.Add(cd);
                    }
                    // The snapshot is used only to see which action checkboxes were already "y";
                    // changed text under an action that was already checked is not reported.
                    var comments = GetOutgoingCallComments(outgoingCall, oc);

                    if (!String.IsNullOrWhiteSpace(comments))
                    {
                        cd = new ContactDetail();
                        cd.UniqueId = Guid.NewGuid();
                        cd.Comments = comments.Trim();
                        cd.ContactBy = outgoingCall.Relationship;
                        cd.Reason = "Outgoing";
                        cd.Type = outgoingCall.ContactType;
                        contactDetails.Add(cd);
                    }

                    result.SuccessFlag = AddTelephoneContact(outgoingCall.EncounterId, contactDetails, dbClient);
                    result.TemplateId = GetTemplateId("telephone_outgoing", dbClient);
                    return result;
                }
            }
            return result;
        }

        /// <summary>
        /// Saves an edited other call with the same snapshot, update, notes sequence as the medical
        /// question, including TaskedTo on both notes.
        /// </summary>
        public TelephoneCallResult UpdateOtherCall(OtherCall otherCall)
        {
            var result = new TelephoneCallResult { SuccessFlag = false };
            using (var dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                var parameters = new List<SmartParam>();
                parameters.Add(new SmartParam("@encId", otherCall.EncounterId));
                OtherCall oc = null;

                using (var table=new SmartDataTable(SqlOtherCall,dbClient, parameters.ToArray()))
                {
                    oc=new EntityHelper<OtherCall>(table).FirstOrDefault();
                }

                if (UpdateOtherCall(otherCall, dbClient))
                {
                    var contactDetails = new List<ContactDetail>();
                    ContactDetail cd = null;
                    if (!String.IsNullOrWhiteSpace(otherCall.Comments))
                    {
                        cd = new ContactDetail();
                        cd.UniqueId = Guid.NewGuid();
                        cd.Comments = otherCall.Comments;
                        cd.ContactBy = otherCall.Relationship;
                        cd.Reason = "Other";
                        cd.Type = otherCall.ContactType;
                        cd.TaskedTo = otherCall.TaskedTo;
                        contactDetails.Add(cd);
                    }
                    // Summary rules match the medical question, except that the counsel-patient
                    // line needs both stored counsel flags to be non-null.
                    var comments = GetOtherCallComments(otherCall, oc);

                    if (!String.IsNullOrWhiteSpace(comments))
                    {
                        cd = new ContactDetail();
                        cd.UniqueId = Guid.NewGuid();
                        cd.Comments = comments.Trim();
                        cd.ContactBy = otherCall.Relationship;
                        cd.Reason = "Other";
                        cd.Type = otherCall.ContactType;
                        cd.TaskedTo = otherCall.TaskedTo;
                        contactDetails.Add(cd);
                    }

                    result.SuccessFlag = AddTelephoneContact(otherCall.EncounterId, contactDetails, dbClient);
                    result.TemplateId = GetTemplateId("telephoneother", dbClient);
                    return result;
                }
            }
            return result;
        }

        /// <summary>
        /// Creates the rows for a new telephone call. If the encounter has no telephone_call_
        /// header, one is inserted first. Then the child table for telephoneCall.Reason receives a
        /// blank row, plus a blank telephone_med_prescribe_ row for medication management. When
        /// this call created the header, a view_history row and a template_audit row are also
        /// written. An existing child row short-circuits to success with nothing written; an
        /// unmatched Reason leaves SuccessFlag false. Session must be set, since its ids and user
        /// are read directly.
        /// </summary>
        public TelephoneCallResult Add(TelephoneCall telephoneCall)
        {
            var result = new TelephoneCallResult { SuccessFlag = false };

            using (var dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver,
                                                      Settings.MainDbConnectionString))
            {
                // Captures the server time in the session time zone once; its ReferenceId is
                // written to every *_tz column of this call, so all rows share one time-zone
                // reference.
                var encounterDate = new ServerDateTime(dbClient.TimeZoneDbHelper, dbClient.TimeZoneDbHelper.ServerNow,
                                                        Session.TimeZone);
                var templateAlreadySaved = false;
                var parameters = new List<SmartParam>();
                parameters.Add(new SmartParam("@encId", telephoneCall.EncounterId, ParameterDirection.Input));
                // Checks for an existing header so a second call kind on the same encounter reuses
                // it instead of inserting a duplicate.
                using (var dtTEnc = new SmartDataTable("SELECT enc_id FROM telephone_call_ WHERE enc_id = @encId", dbClient, parameters.ToArray()))
                {
                    // Only an encounter without a header takes this branch.
                    if (dtTEnc.Count == 0)
                    {
                        parameters.Clear();
                        parameters.Add(new SmartParam("@enterpriseId", Session.EnterpriseId, ParameterDirection.Input));
                        parameters.Add(new SmartParam("@practiceId", Session.PracticeId, ParameterDirection.Input));
                        parameters.Add(new SmartParam("@personId", telephoneCall.PersonId, ParameterDirection.Input));
                        parameters.Add(new SmartParam("@encId", telephoneCall.EncounterId, ParameterDirection.Input));
                        parameters.Add(new SmartParam("@createdBy", Session.UserId, ParameterDirection.Input));
                        parameters.Add(new SmartParam("@modifiedBy", Session.UserId, ParameterDirection.Input));
                        parameters.Add(new SmartParam("@createTimeZone", encounterDate.ReferenceId, ParameterDirection.Input));
                        parameters.Add(new SmartParam("@modifyTimeZone", encounterDate.ReferenceId, ParameterDirection.Input));
                        parameters.Add(new SmartParam("@msgDate", telephoneCall.CallDate, ParameterDirection.Input));
                        parameters.Add(new SmartParam("@masTime", telephoneCall.CallTime, ParameterDirection.Input));
                        parameters.Add(new SmartParam("@takenBy", telephoneCall.TakenBy, ParameterDirection.Input));
                        dbClient.ExecuteNonQuery(
                            "INSERT INTO telephone_call_(enterprise_id, practice_id, person_id, enc_id, msg_date, mas_time, taken_by, created_by, create_timestamp, modified_by, modify_timestamp, create_timestamp_tz, modify_timestamp_tz ) VALUES(@enterpriseId, @practiceId, @personId, @encId, @msgDate, @masTime, @takenBy, @createdBy, { fn NOW() }, @modifiedBy, { fn NOW() }, @createTimeZone, @modifyTimeZone)", parameters.ToArray());
                        // Despite its name, this flag is true exactly when the header was inserted
                        // just now; it later decides whether history and audit rows are written.
                        templateAlreadySaved = true;
                    }
                }
                // Stays empty when Reason matches none of the four template types; the whole child
                // section below is then skipped and SuccessFlag stays false.
                string strTableName = string.Empty;

                if (telephoneCall.Reason == TemplateType.MedicalQuestion)
                {
                    strTableName = "telephone_med_quest_";
                }
                else if (telephoneCall.Reason == TemplateType.MedicationManagement)
                {
                    strTableName = "Telephone_med_mngt_";
                }
                else if (telephoneCall.Reason == TemplateType.Outgoing)
                {
                    strTableName = "telephone_outgoing_";
                }
                else if (telephoneCall.Reason == TemplateType.Other)
                {
                    strTableName = "telephoneother_";
                }

                // Empty only when no template type matched.
                if (!string.IsNullOrWhiteSpace(strTableName))
                {
                    parameters.Clear();
                    parameters.Add(new SmartParam("@encId", telephoneCall.EncounterId, ParameterDirection.Input));
                    // The table name is concatenated into the SQL, so it can only be one of the
                    // four fixed names chosen above.
                    String strSql = "SELECT enc_id FROM "+strTableName+" WHERE enc_id = @encId";
                    using (var dtEnc = new SmartDataTable(strSql, dbClient, parameters.ToArray()))
                    {
                        // An existing child row returns success right away; if the header was
                        // inserted just above, the history and audit rows are not written on this
                        // path.
                        if (dtEnc.Count > 0)
                        {
                            result.EncounterId = telephoneCall.EncounterId;
                            result.SuccessFlag = true;
                            return result;
                        }
                    }

                    parameters.Clear();
                    parameters.Add(new SmartParam("@enterpriseId", Session.EnterpriseId, ParameterDirection.Input));
                    parameters.Add(new SmartParam("@practiceId", Session.PracticeId, ParameterDirection.Input));
                    parameters.Add(new SmartParam("@personId", telephoneCall.PersonId, ParameterDirection.Input));
                    parameters.Add(new SmartParam("@encId", telephoneCall.EncounterId, ParameterDirection.Input));
                    parameters.Add(new SmartParam("@createdBy", Session.UserId, ParameterDirection.Input));
                    parameters.Add(new SmartParam("@modifiedBy", Session.UserId, ParameterDirection.Input));
                    parameters.Add(new SmartParam("@createTimeZone", encounterDate.ReferenceId, ParameterDirection.Input));
                    parameters.Add(new SmartParam("@modifyTimeZone", encounterDate.ReferenceId, ParameterDirection.Input));
                    // Inserts a child row holding only ownership and audit columns; its form
                    // fields are filled by the matching Update* method.
                    dbClient.ExecuteNonQuery("INSERT INTO " + strTableName + " (enterprise_id, practice_id, person_id, enc_id, created_by, create_timestamp, modified_by, modify_timestamp, create_timestamp_tz, modify_timestamp_tz ) VALUES(@enterpriseId, @practiceId, @personId, @encId, @createdBy, { fn NOW() }, @modifiedBy, { fn NOW() }, @createTimeZone, @modifyTimeZone)", parameters.ToArray());

                    // Create a blank prescribe record for med mgt
                    if (telephoneCall.Reason == TemplateType.MedicationManagement)
                    {
                        // UpdateMedicationManagement writes sig descriptions into
                        // telephone_med_prescribe_ and SqlMedMngt joins it, so the row is created
                        // here alongside the child row.
                        parameters.Clear();
                        parameters.Add(new SmartParam("@enterpriseId", Session.EnterpriseId, ParameterDirection.Input));
                        parameters.Add(new SmartParam("@practiceId", Session.PracticeId, ParameterDirection.Input));
                        parameters.Add(new SmartParam("@personId", telephoneCall.PersonId, ParameterDirection.Input));
                        parameters.Add(new SmartParam("@encId", telephoneCall.EncounterId, ParameterDirection.Input));
                        parameters.Add(new SmartParam("@createdBy", Session.UserId, ParameterDirection.Input));
                        parameters.Add(new SmartParam("@modifiedBy", Session.UserId, ParameterDirection.Input));
                        parameters.Add(new SmartParam("@createTimeZone", encounterDate.ReferenceId, ParameterDirection.Input));
                        parameters.Add(new SmartParam("@modifyTimeZone", encounterDate.ReferenceId, ParameterDirection.Input));
                        dbClient.ExecuteNonQuery("INSERT INTO telephone_med_prescribe_ (enterprise_id, practice_id, person_id, enc_id, created_by, create_timestamp, modified_by, modify_timestamp, create_timestamp_tz, modify_timestamp_tz ) VALUES(@enterpriseId, @practiceId, @personId, @encId, @createdBy, { fn NOW() }, @modifiedBy, { fn NOW() }, @createTimeZone, @modifyTimeZone)", parameters.ToArray());
                    }


                    // History and audit are written once per encounter, on the call that created
                    // the header, not once per call kind.
                    if (templateAlreadySaved)
                    {
                        #region Save telephone encounter History

                        // The history and audit rows refer to the default phone template, not to
                        // the call kind chosen above.
                        var templateName = GetDefaultTelephoneTemplate(dbClient);
                        // Empty string when the template name is not found in templates.
                        var templateId = GetTemplateId(templateName, dbClient);
                        Guid sectionId = Guid.Empty;
                        // Get the cat_id of the current template from view_cat_assign_mstr 
                        
                        parameters.Clear();
                        parameters.Add(new SmartParam("@templateId", templateId, ParameterDirection.Input));
                        parameters.Add(new SmartParam("@templateName", templateName, ParameterDirection.Input));
                        // The section assignment may be stored under the template id or the
                        // template name, so both are matched and the newest assignment wins.
                        using (var dt = new SmartDataTable("SELECT cat_id FROM view_cat_assign_mstr WHERE object_name = @templateId OR object_name = @templateName ORDER BY create_timestamp DESC", dbClient, parameters.ToArray()))
                        {
                            if (dt.Count() > 0)
                            {
                                // sectionId stays Guid.Empty when no assignment exists; the cat_id
                                // text must parse as a Guid or the constructor throws.
                                sectionId = new Guid(dt[0]["cat_id"].ToString());
                            }
                        }

                        parameters.Clear();
                        // Each history row gets a fresh id; it records the template against the
                        // encounter timestamp supplied by the caller, not the server time.
                        parameters.Add(new SmartParam("@historyId", Guid.NewGuid(), ParameterDirection.Input));
                        parameters.Add(new SmartParam("@personId", telephoneCall.PersonId, ParameterDirection.Input));
                        parameters.Add(new SmartParam("@encId", telephoneCall.EncounterId, ParameterDirection.Input));
                        parameters.Add(new SmartParam("@catId", sectionId, ParameterDirection.Input));
                        parameters.Add(new SmartParam("@objectType", "T", ParameterDirection.Input));
                        parameters.Add(new SmartParam("@objectId", templateId, ParameterDirection.Input));
                        parameters.Add(new SmartParam("@encTimestamp", telephoneCall.EncounterTimestamp, ParameterDirection.Input));
                        parameters.Add(new SmartParam("@enterpriseId", Session.EnterpriseId, ParameterDirection.Input));
                        parameters.Add(new SmartParam("@practiceId", Session.PracticeId, ParameterDirection.Input));
                        parameters.Add(new SmartParam("@encounterTimeZone", encounterDate.ReferenceId, ParameterDirection.Input));
                        dbClient.ExecuteNonQuery("INSERT INTO view_history (view_history_id, person_id, enc_id, cat_id,object_type,object_id,enc_timestamp,enterprise_id,practice_id,enc_timestamp_tz ) VALUES(@historyId, @personId, @encId, @catId, @objectType, @objectId, @encTimestamp, @enterpriseId, @practiceId, @encounterTimeZone)", parameters.ToArray());

                        #endregion

                        #region Save Template audit

                        // template_audit needs a number: an empty id becomes 0, any other text
                        // must be numeric for Convert.ToInt32 to succeed.
                        var templateIdValue = (templateId.IsNullOrEmpty()) ? 0 : Convert.ToInt32(templateId);

                        // Unlike the other inserts, these parameters carry explicit database
                        // types. The timestamps come from DateTime.Now on the application server
                        // rather than { fn NOW() } on the database server, and no time-zone
                        // columns are written.
                        List<SmartParam> templateAuditSqlParameters = new List<SmartParam>
                                                                         {
                                                                             new SmartParam("@enterprise_id",
                                                                                            Session.EnterpriseId,
                                                                                            DBCommand.DbDataTypes.Int32,
                                                                                            ParameterDirection.Input),
                                                                             new SmartParam("@practice_id",
                                                                                            Session.PracticeId,
                                                                                            DBCommand.DbDataTypes.Int32,
                                                                                            ParameterDirection.Input),
                                                                             new SmartParam("@person_id",
                                                                                            telephoneCall.PersonId,
                                                                                            DBCommand.DbDataTypes.String,
                                                                                            ParameterDirection.Input),
                                                                             new SmartParam("@enc_id",
                                                                                            telephoneCall.EncounterId,
                                                                                            DBCommand.DbDataTypes.String,
                                                                                            ParameterDirection.Input),
                                                                             new SmartParam("@created_by",
                                                                                            Session.UserId,
                                                                                            DBCommand.DbDataTypes.V10Integer,
                                                                                            ParameterDirection.Input),
                                                                             new SmartParam("@create_timestamp",
                                                                                            DateTime.Now,
                                                                                            DBCommand.DbDataTypes.
                                                                                                Timestamp,
                                                                                            ParameterDirection.Input),
                                                                             new SmartParam("@modified_by",
                                                                                            Session.UserId,
                                                                                            DBCommand.DbDataTypes.V10Integer,
                                                                                            ParameterDirection.Input),
                                                                             new SmartParam("@modify_timestamp",
                                                                                            DateTime.Now,
                                                                                            DBCommand.DbDataTypes.
                                                                                                Timestamp,
                                                                                            ParameterDirection.Input),
                                                                             new SmartParam("@template_id",
                                                                                            templateIdValue,
                                                                                            DBCommand.DbDataTypes.V10Integer,
                                                                                            ParameterDirection.Input),
                                                                             new SmartParam("@parent_template_id", 0,
                                                                                            DBCommand.DbDataTypes.V10Integer,
                                                                                            ParameterDirection.Input),
                                                                             new SmartParam("@template_type",
                                                                                            "medical_records",
                                                                                            DBCommand.DbDataTypes.String,
                                                                                            ParameterDirection.Input)
                                                                         };

                        // The audit row marks the template as top-level with parent_template_id 0
                        // and template_type medical_records.
                        dbClient.ExecuteNonQuery(
                            "INSERT INTO template_audit (enterprise_id, practice_id, person_id, enc_id, created_by, create_timestamp, modified_by, modify_timestamp, template_id, parent_template_id, template_type) VALUES (@enterprise_id, @practice_id, @person_id, @enc_id, @created_by, @create_timestamp, @modified_by, @modify_timestamp, @template_id, @parent_template_id, @template_type)",
                            templateAuditSqlParameters.ToArray());

                        #endregion

                    }
                    
                    // The encounter id is echoed back so the caller can load the detail record
                    // next.
                    result.EncounterId = telephoneCall.EncounterId;
                    result.SuccessFlag = true;
                }
            }
            // SuccessFlag is still false here only when Reason matched no template type.
            return result;
        }
        
        #endregion

        /// <summary>
        /// Inserts one telephone_contact_ note per ContactDetail for the session patient. A null or
        /// empty list counts as success with nothing written. Inserts run in list order and stop at
        /// the first one reporting no affected rows; that returns false, and notes already inserted
        /// by earlier iterations stay in the table.
        /// </summary>
        private bool AddTelephoneContact(Guid encounterId, List<ContactDetail> contactDetails, DatabaseClient dbClient)
        {
            // Callers often pass an empty list when there is no comment and nothing changed, which
            // must not count as a failure.
            if (contactDetails == null || contactDetails.Count == 0)
            {
                return true;
            }

            // One time-zone reference is shared by all notes of this batch.
            var encounterDate = new ServerDateTime(dbClient.TimeZoneDbHelper, dbClient.TimeZoneDbHelper.ServerNow,
                                                        Session.TimeZone);

            // created and modified stamps use the database clock, while contactDate, contactTime
            // and mt come from the application server clock further down.
            var insertSql = "INSERT INTO telephone_contact_ (enterprise_id, practice_id, person_id, enc_id, seq_no, created_by, create_timestamp, modified_by, modify_timestamp, create_timestamp_tz, modify_timestamp_tz, comments, contactDate,contactTime,employee,mt,txt_contact_by,txt_reason,txt_type, txt_tasked_to) " +
                            "VALUES(@enterpriseId, @practiceId, @personId, @encId, @seqNo, @createdBy, { fn NOW() },@modifiedBy, { fn NOW() },@createTimestampTz,@modifyTimestampTz, @comments,@contactDate,@contactTime,@employee,@mt,@contactBy,@txtReason,@type, @tasked_to)";

            // Each note gets a fresh parameter list because the values differ per detail.
            foreach (var contactDetail in contactDetails)
            {
                var parameters = new List<SmartParam>();
                parameters.Add(new SmartParam("@enterpriseId", Session.EnterpriseId, ParameterDirection.Input));
                parameters.Add(new SmartParam("@practiceId", Session.PracticeId, ParameterDirection.Input));
                // The note is filed under the session mobile patient, not under the patient of the
                // encounter row; the two are expected to match.
                parameters.Add(new SmartParam("@personId", Session.GetContext<GalraNo.Contract.Mobile.MobileContext>().PersonId, ParameterDirection.Input));
                parameters.Add(new SmartParam("@encId", encounterId, ParameterDirection.Input));
                parameters.Add(new SmartParam("@createdBy", Session.UserId, ParameterDirection.Input));
                parameters.Add(new SmartParam("@createTimestampTz", encounterDate.ReferenceId, ParameterDirection.Input));
                parameters.Add(new SmartParam("@modifiedBy", Session.UserId, ParameterDirection.Input));
                parameters.Add(new SmartParam("@modifyTimestampTz", encounterDate.ReferenceId, ParameterDirection.Input));
                // The date is written as eight digits, year then month then day, which sorts
                // correctly as text.
                parameters.Add(new SmartParam("@contactDate", DateTime.Now.ToString("yyyyMMdd"), ParameterDirection.Input));
                parameters.Add(new SmartParam("@contactTime", DateTime.Now.ToShortTimeString(), ParameterDirection.Input));

                // The current user must be present in Lists.Users; the name is taken from that
                // cached list, not from the database.
                var user = Lists.Users.FirstOrDefault(usr => usr.UserId == Session.UserId);
                // Formatter builds the display name stored in the employee column from last name,
                // first name and middle initial.
                var employee = Formatter.ToFullName(user.LastName, user.FirstName, user.MiddleInitial);
                parameters.Add(new SmartParam("@employee", employee, ParameterDirection.Input));
                // mt holds the time in 24-hour form: half past two in the afternoon becomes
                // 14:30:00, while contactTime above follows the short time format of the current
                // culture.
                parameters.Add(new SmartParam("@mt", DateTime.Now.ToString("HH:mm:ss"), ParameterDirection.Input));
                // seq_no takes the UniqueId, a new Guid set by the caller; UpdateTelephoneContact
                // later finds the note again by this value.
                parameters.Add(new SmartParam("@seqNo", contactDetail.UniqueId, ParameterDirection.Input));
                parameters.Add(new SmartParam("@comments", contactDetail.Comments, ParameterDirection.Input));
                parameters.Add(new SmartParam("@contactBy", contactDetail.ContactBy ?? "", ParameterDirection.Input));
                parameters.Add(new SmartParam("@txtReason", contactDetail.Reason ?? "", ParameterDirection.Input));
                parameters.Add(new SmartParam("@type", contactDetail.Type ?? "", ParameterDirection.Input));
                // TaskedTo is cut to 50 characters; TruncateToSize returns null for null input,
                // which the ?? turns into an empty string.
                parameters.Add(new SmartParam("@tasked_to", TruncateToSize(contactDetail.TaskedTo, 50) ?? "", ParameterDirection.Input));

                // A return of zero or less means the row was not written; the loop stops there.
                if (dbClient.ExecuteNonQuery(insertSql, parameters.ToArray()) <= 0)
                {
                    return false;
                }
            }
            // Every note was inserted.
            return true;
        }

        /// <summary>
        /// Gets the contact info.
        /// </summary>
        /// <param name="dbClient">The db client.</param>
        /// <returns></returns>
        private ContactInformation GetContactInfo(DatabaseClient dbClient)
        {
            // Reads the phone numbers and email of the session patient from person, plus the cell
            // phone from patient_. Because the WHERE clause tests patient_ columns, the LEFT OUTER
            // JOIN acts as an inner join: with no patient_ row for the current enterprise and
            // practice there is no row, and the method returns null. NOLOCK applies only to
            // person.
            var sql =
                    "SELECT "
                    + "person.home_phone, "
                    + "person.day_phone, "
                    + "person.day_phone_ext, "
                    + "person.alt_phone, "
                    + "person.alt_phone_ext, "
                    + "person.email_address, "
                    + "patient_.cell_phone "
                    + "FROM person (NOLOCK) "
                    + "LEFT OUTER JOIN patient_ on patient_.person_id = person.person_id "
                    + "WHERE person.person_id = @personId "
                    + "AND patient_.enterprise_id = @enterpriseId "
                    + "AND patient_.practice_id = @practiceId";
            var parameters = new List<SmartParam>();
            // These fields must already hold the session ids; the Get*Detail methods refresh them
            // just before calling this helper.
            parameters.Add(new SmartParam("@enterpriseId", m_enterpriseId));
            parameters.Add(new SmartParam("@practiceId", m_practiceId));
            parameters.Add(new SmartParam("@personId", Session.GetContext<GalraNo.Contract.Mobile.MobileContext>().PersonId));

            ContactInformation contactInfo = null;
            using (var table = new SmartDataTable(sql, dbClient, parameters.ToArray()))
            {
                // Only the first row is used, for the case where several rows match.
                contactInfo = new EntityHelper<ContactInformation>(table).FirstOrDefault();
            }
            return contactInfo;
        }


        /// <summary>
        /// Returns the notes of one encounter for the session patient whose txt_reason equals
        /// strReason exactly, most recently modified first. The reason text must match what the
        /// Update* methods wrote, e.g. Medication Management, so a different spelling finds
        /// nothing.
        /// </summary>
        private IEnumerable<ContactDetail> GetContactDetails(Guid encounterId, String strReason, DatabaseClient dbClient)
        {
            // seq_no is selected so that each returned detail carries the UniqueId that
            // UpdateTelephoneContact uses to update the same row.
            var sql =
                        "SELECT ex.seq_no, "
                        + "ex.contactDate, "
                        + "ex.contactTime, "
                        + "ex.txt_reason, "
                        + "ex.txt_type, "
                        + "ex.txt_contact_by, "
                        + "ex.employee, "
                        + "ex.comments, "
                        + "ex.txt_tasked_to "
                        + "FROM telephone_contact_ ex " +
                        "WHERE ex.enc_id = @encId AND " +
                        "ex.person_id = @personId AND (ex.txt_reason=@txtReason) " +
                        "ORDER BY ex.modify_timestamp DESC";

            var parameters = new List<SmartParam>();
            parameters.Add(new SmartParam("@encId", encounterId));
            // The encounter alone is not enough: the person must match as well, so notes filed
            // under another patient are not returned.
            parameters.Add(new SmartParam("@personId", Session.GetContext<GalraNo.Contract.Mobile.MobileContext>().PersonId));
            parameters.Add(new SmartParam("@txtReason", strReason));

            ContactDetail[] contactDetails = null;
            using (var table = new SmartDataTable(sql, dbClient, parameters.ToArray()))
            {
                // ToArray materialises the rows before the table is disposed; an encounter without
                // notes yields an empty array, not null.
                contactDetails = new EntityHelper<ContactDetail>(table).ToArray();
            }
            return contactDetails;
        }

        /// <summary>
        /// Returns the phone template name from the newest patient_info_bar_settings row, falling
        /// back to telephone_call when there is no row or the stored name is null or empty.
        /// </summary>
        private String GetDefaultTelephoneTemplate(DatabaseClient dbClient)
        {
            // Ordering by create_timestamp descending makes the most recently created settings row
            // win when several exist.
            var sql = @"select phone_template_name, alt_phone_template_name from patient_info_bar_settings ORDER BY create_timestamp DESC";
            var templateName = string.Empty;
            using (var resultSet = new SmartDataTable(sql, dbClient))
            {
                if (resultSet.Count > 0)
                {
                    // ToString of a database null gives an empty string, which the fallback at the
                    // return then replaces.
                    templateName = resultSet[0]["phone_template_name"].ToString();
                }
                else
                {
                    templateName = "telephone_call";
                }
            }
            // IsNullOrEmpty does not trim, so a name of spaces only is returned unchanged.
            return templateName.IsNullOrEmpty() ? "telephone_call" : templateName;
        }

        /// <summary>
        /// Looks up the template_id of the template with exactly this name and returns it as a
        /// string, or an empty string when no template matches; with several matches the first
        /// returned row is used.
        /// </summary>
        private String GetTemplateId(String templateName, DatabaseClient dbClient)
        {
            var parameters = new List<SmartParam>();
            parameters.Add(new SmartParam("@templateName", templateName, ParameterDirection.Input));
            var templateId = string.Empty;

            // The name is bound as a parameter, so names with spaces or quotes are matched
            // literally.
            using (var dt = new SmartDataTable("SELECT template_id FROM templates where template_name = @templateName", dbClient, parameters.ToArray()))
            {
                if (dt.Count > 0)
                {
                    templateId = dt[0]["template_id"].ToString();
                }
            }
            // Callers pass the result on unchanged; Add converts it to a number for the audit row.
            return templateId;
        }

        /// <summary>
        /// Writes back edits to existing notes, matched by seq_no. Only details with a non-blank
        /// MilitaryTime are written, so details without it are left alone. A null list returns
        /// true. The result turns false if any written detail matched no row, but the loop still
        /// processes the remaining details.
        /// </summary>
        private bool UpdateTelephoneContact(IEnumerable<ContactDetail> contactDetails, DatabaseClient dbClient)
        {
            // A caller that sent no notes has nothing to update.
            if(contactDetails == null)
            {
                return true;
            }

            // Starts true, so a list whose details all lack MilitaryTime also returns true.
            var dirty = true;
            var encounterDate = new ServerDateTime(dbClient.TimeZoneDbHelper, dbClient.TimeZoneDbHelper.ServerNow,
                                                        Session.TimeZone);

            var parameters = new List<SmartParam>();

            foreach (var contactDetail in contactDetails)
            {
                // MilitaryTime acts as the marker of a detail to save; it is written to the mt
                // column below.
                if (!String.IsNullOrWhiteSpace(contactDetail.MilitaryTime))
                {
                    parameters.Clear();
                    parameters.Add(new SmartParam("@modifiedBy", Session.UserId, ParameterDirection.Input));
                    parameters.Add(new SmartParam("@modifyTimestampTz", encounterDate.ReferenceId, ParameterDirection.Input));
                    parameters.Add(new SmartParam("@seqNo", contactDetail.UniqueId, ParameterDirection.Input));
                    parameters.Add(new SmartParam("@comments", contactDetail.Comments, ParameterDirection.Input));
                    parameters.Add(new SmartParam("@contactDate", contactDetail.ContactDate, ParameterDirection.Input));
                    parameters.Add(new SmartParam("@contactTime", contactDetail.ContactTime, ParameterDirection.Input));
                    parameters.Add(new SmartParam("@militaryTime", contactDetail.MilitaryTime, ParameterDirection.Input));
                    parameters.Add(new SmartParam("@type", contactDetail.Type ?? "", ParameterDirection.Input));
                    parameters.Add(new SmartParam("@contactBy", contactDetail.ContactBy ?? "", ParameterDirection.Input));

                    // Reason and TaskedTo are not in the SET list, so an edit cannot move a note
                    // to another reason or assignee.
                    if (
                        dbClient.ExecuteNonQuery(
                            "UPDATE telephone_contact_ SET comments = @comments, contactDate = @contactDate, contactTime = @contactTime, " +
                            "mt = @militaryTime, txt_type = @type, txt_contact_by = @contactBy, modified_by = @modifiedBy, modify_timestamp = { fn NOW() }, modify_timestamp_tz = @modifyTimestampTz " +
                "WHERE seq_no = @seqNo ", parameters.ToArray()) == 0)
                    {
                        dirty = false;
                    }
                }
            }
            // False means at least one seq_no matched no row; the other updates have still been
            // executed.
            return dirty;
        }

        /// <summary>
        /// Writes a medical question into telephone_med_quest_ and then marks the header. Optional
        /// text fields are written only when not null, so null leaves the stored value; the
        /// checkbox fields are always written. Each action text is written only while its checkbox
        /// is "y", so unchecking keeps the old text. The action checkboxes must be non-null, since
        /// ToLower is called on them. Returns true only when both updates touch exactly one row.
        /// </summary>
        private bool UpdateMedicalQuestion(MedicalQuestion medQuest, DatabaseClient dbClient)
        {
            var encounterDate = new ServerDateTime(dbClient.TimeZoneDbHelper, dbClient.TimeZoneDbHelper.ServerNow,
                                                        Session.TimeZone);

            // Columns written on every save: modifier and time, preferred contact, the seven
            // action checkboxes and their seven completion flags.
            var Sql = " modified_by=@modifiedBy , modify_timestamp={ fn NOW() }, modify_timestamp_tz=@modifyTimestampTz, opt_preferred_contact=@optPreferredContact," +
                          " chk_sched_appt=@chkSchedAppt , chk_referral=@chkReferral, chk_new_med=@chkNewMed, chk_adjust_med=@chkAdjustMed, chk_send_results=@chkSendResults, chk_counsel_pt=@chkCounselPt, chk_other_action=@chkOtherAction, " +
                  "chk_com_appt=@chkComAppt, chk_com_referral=@chkComReferral, chk_com_new_med=@chkComNewMed, chk_com_adjust=@chkComAdjust, chk_com_send_res=@chkComSendRes, chk_com_counsel=@chkComCounsel, chk_com_other=@chkComOther ";
            var parameters = new List<SmartParam>();
            parameters.Add(new SmartParam("@modifiedBy", Session.UserId, ParameterDirection.Input));
            parameters.Add(new SmartParam("@modifyTimestampTz", encounterDate.ReferenceId, ParameterDirection.Input));
            parameters.Add(new SmartParam("@optPreferredContact", medQuest.OptPreferredContact, ParameterDirection.Input));
            // From here each optional field adds a ", column=@param" fragment and its parameter
            // together; the fragment and the parameter must be added or dropped as a pair.
            if (medQuest.ContactType != null)
            {
                Sql = Sql + ", txt_contact_type=@contactType ";
                parameters.Add(new SmartParam("@contactType", medQuest.ContactType, ParameterDirection.Input));
            }
            if (medQuest.CallDate != null)
            {
                Sql = Sql + ", txt_call_Date=@callDate ";
                parameters.Add(new SmartParam("@callDate", medQuest.CallDate, ParameterDirection.Input));
            }
            if (medQuest.CallTime != null)
            {
                Sql = Sql + ", txt_call_time=@callTime ";
                parameters.Add(new SmartParam("@callTime", medQuest.CallTime, ParameterDirection.Input));
            }
            if (medQuest.ChkPatient != null)
            {
                Sql = Sql + ", chk_patient=@chkPatient ";
                parameters.Add(new SmartParam("@chkPatient", medQuest.ChkPatient, ParameterDirection.Input));
            }
            if (medQuest.Name != null)
            {
                Sql = Sql + ", txt_name=@name ";
                parameters.Add(new SmartParam("@name", medQuest.Name, ParameterDirection.Input));
            }
            if (medQuest.Relationship != null)
            {
                Sql = Sql + ", txt_relationship=@relationship ";
                parameters.Add(new SmartParam("@relationship", medQuest.Relationship, ParameterDirection.Input));
            }
            if (medQuest.Urgency != null)
            {
                Sql = Sql + ", txt_urgency=@urgency ";
                parameters.Add(new SmartParam("@urgency", medQuest.Urgency, ParameterDirection.Input));
            }
            if (medQuest.PhoneOther != null)
            {
                Sql = Sql + ", txt_phone_other=@phoneOther ";
                parameters.Add(new SmartParam("@phoneOther", medQuest.PhoneOther, ParameterDirection.Input));
            }
            if (medQuest.PhoneOtherExt != null)
            {
                Sql = Sql + ", txt_phone_other_ext=@extPhoneOther ";
                parameters.Add(new SmartParam("@extPhoneOther", medQuest.PhoneOtherExt, ParameterDirection.Input));
            }
            if (medQuest.TaskPriority != null)
            {
                Sql = Sql + ", txt_task_priority=@taskPriority ";
                parameters.Add(new SmartParam("@taskPriority", medQuest.TaskPriority, ParameterDirection.Input));
            }
            if (medQuest.TaskedTo != null)
            {
                Sql = Sql + ", txt_tasked_to=@taskedTo ";
                // The assignee is cut to 50 characters before it is stored.
                parameters.Add(new SmartParam("@taskedTo", TruncateToSize(medQuest.TaskedTo, 50), ParameterDirection.Input));
            }
            // These checkbox parameters are always bound because the fixed SET text above always
            // refers to them.
            parameters.Add(new SmartParam("@chkSchedAppt", medQuest.ChkSchedAppt, ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkReferral", medQuest.ChkReferral, ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkNewMed", medQuest.ChkNewMed, ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkAdjustMed", medQuest.ChkAdjustMed, ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkSendResults", medQuest.ChkSendResults, ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkCounselPt", medQuest.ChkCounselPt, ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkOtherAction", medQuest.ChkOtherAction, ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkComAppt", medQuest.ChkComAppt, ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkComReferral", medQuest.ChkComReferral, ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkComNewMed", medQuest.ChkComNewMed, ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkComAdjust", medQuest.ChkComAdjust, ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkComSendRes", medQuest.ChkComSendRes, ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkComCounsel", medQuest.ChkComCounsel, ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkComOther", medQuest.ChkComOther, ParameterDirection.Input));

            // The comparison is case-insensitive: "Y" and "y" both count as checked, any other
            // value leaves the text column untouched; a null text is stored as an empty string.
            if (medQuest.ChkSchedAppt.ToLower() == "y")
            {
                Sql = Sql + ", txt_appt_when=@txtApptWhen ";
                parameters.Add(new SmartParam("@txtApptWhen", medQuest.ApptWhen ?? "", ParameterDirection.Input));
            }
            if (medQuest.ChkReferral.ToLower() == "y")
            {
                Sql = Sql + ", txt_send_ref=@txtSendRef ";
                parameters.Add(new SmartParam("@txtSendRef", medQuest.SendRef ?? "", ParameterDirection.Input));
            }
            if (medQuest.ChkNewMed.ToLower() == "y")
            {
                Sql = Sql + ", txt_new_med=@txtNewMed ";
                parameters.Add(new SmartParam("@txtNewMed", medQuest.NewMed ?? "", ParameterDirection.Input));
            }
            if (medQuest.ChkAdjustMed.ToLower() == "y")
            {
                Sql = Sql + ", txt_adjust_med=@txtAdjustMed ";
                parameters.Add(new SmartParam("@txtAdjustMed", medQuest.AdjustMed ?? "", ParameterDirection.Input));
            }
            if (medQuest.ChkSendResults.ToLower() == "y")
            {
                Sql = Sql + ", txt_test_resul=@txtTestResul ";
                parameters.Add(new SmartParam("@txtTestResul", medQuest.TestResul ?? "", ParameterDirection.Input));
            }
            if (medQuest.ChkCounselPt.ToLower() == "y")
            {
                Sql = Sql + ", txt_counsel_pt=@txtCounselPt ";
                parameters.Add(new SmartParam("@txtCounselPt", medQuest.CounselPt ?? "", ParameterDirection.Input));
            }
            if (medQuest.ChkOtherAction.ToLower() == "y")
            {
                Sql = Sql + ", txt_other=@txtOther ";
                parameters.Add(new SmartParam("@txtOther", medQuest.OtherAction ?? "", ParameterDirection.Input));
            }

            // The built clause goes between SET and WHERE; all fragments start with a comma
            // because the fixed list above is never empty.
            String updateSql = "UPDATE telephone_med_quest_ SET " + Sql + " WHERE enc_id=@encId";
            parameters.Add(new SmartParam("@encId", medQuest.EncounterId, ParameterDirection.Input));
            // Exactly one updated row is required; zero means the child row was never created by
            // Add.
            if (dbClient.ExecuteNonQuery(updateSql, parameters.ToArray()) == 1)
            {
                // Marks the medical-question part of the header as present and stores the status
                // chosen by the user.
                var completeSql = "UPDATE telephone_call_ SET chk_med_quest_dp = 'y', opt_medquest_status = @medquestStatus, modified_by = @modifiedBy, modify_timestamp = { fn NOW() }, modify_timestamp_tz = @modifyTimestampTz "
                                  + " WHERE enc_id = @encId";

                parameters.Clear();
                parameters.Add(new SmartParam("@modifiedBy", Session.UserId, ParameterDirection.Input));
                parameters.Add(new SmartParam("@modifyTimestampTz", encounterDate.ReferenceId, ParameterDirection.Input));
                parameters.Add(new SmartParam("@encId", medQuest.EncounterId, ParameterDirection.Input));
                parameters.Add(new SmartParam("@medquestStatus", medQuest.ChkMedQuestStatus, ParameterDirection.Input));

                if (dbClient.ExecuteNonQuery(completeSql, parameters.ToArray()) == 1)
                {
                    // Existing notes edited on the screen are saved after the header, once both
                    // required updates have succeeded.
                    UpdateTelephoneContact(medQuest.ContactDetails, dbClient);
                    return true;
                }
            }

            // Reached when either update did not touch exactly one row; a child update that
            // already succeeded is not rolled back here.
            return false;
        }

        /// <summary>
        /// Builds the summary note for a medical question by comparing the submitted record with
        /// the snapshot. For each of seven actions, a sentence is added when the action became
        /// checked, its completion flag became checked, or it is checked and its text changed; " -
        /// completed" is appended when the completion flag is "y". The submitted checkboxes must be
        /// non-null; stored ones may be null.
        /// </summary>
        private String GetMedQuestionComments(MedicalQuestion updatedMedQuest, MedicalQuestion medQuest)
        {
            var comments = string.Empty;
            // Example: stored ChkSchedAppt "n", submitted "y" with ApptWhen tomorrow and
            // ChkComAppt "n" gives "Schedule appointment: tomorrow. ". If both flags were already
            // "y" and the text is unchanged, nothing is added for this action.
            if ((updatedMedQuest.ChkSchedAppt.ToLower() == "y" 
                && ((medQuest.ChkSchedAppt == null) || ((medQuest.ChkSchedAppt != null) && (medQuest.ChkSchedAppt.ToLower() != "y"))))
                || ((updatedMedQuest.ChkComAppt.ToLower() == "y") && ((medQuest.ChkComAppt == null) || ((medQuest.ChkComAppt != null) && (medQuest.ChkComAppt.ToLower() != "y"))))
                || ((updatedMedQuest.ChkSchedAppt.ToLower() == "y") && (updatedMedQuest.ApptWhen != medQuest.ApptWhen)))
            {
                // The first action assigns rather than appends, which is equivalent since comments
                // is still empty here.
                comments = "Schedule appointment: " + updatedMedQuest.ApptWhen;
                if (updatedMedQuest.ChkComAppt.ToLower() == "y")
                {
                    comments += " - completed";
                }
                // Each sentence ends with ". " so the next one can follow; the trailing space is
                // removed by the final Trim.
                comments += ". ";
            }
            if ((updatedMedQuest.ChkReferral.ToLower() == "y" 
                && ((medQuest.ChkReferral == null) || ((medQuest.ChkReferral != null)&& (medQuest.ChkReferral.ToLower() != "y"))))
                || ((updatedMedQuest.ChkComReferral.ToLower() == "y") && ((medQuest.ChkComReferral == null) || ((medQuest.ChkComReferral != null) && (medQuest.ChkComReferral.ToLower() != "y"))))
                || ((updatedMedQuest.ChkReferral.ToLower() == "y") && (updatedMedQuest.SendRef != medQuest.SendRef)))
            {
                comments += "Send referral: " + updatedMedQuest.SendRef;
                if (updatedMedQuest.ChkComReferral.ToLower() == "y")
                {
                    comments += " - completed";
                }
                comments += ". ";
            }
            if ((updatedMedQuest.ChkNewMed.ToLower() == "y" 
                && ((medQuest.ChkNewMed == null) || ((medQuest.ChkNewMed != null) && (medQuest.ChkNewMed.ToLower() != "y"))))
                || ((updatedMedQuest.ChkComNewMed.ToLower() == "y") && ((medQuest.ChkComNewMed == null) || ((medQuest.ChkComNewMed != null) && (medQuest.ChkComNewMed.ToLower() != "y"))))
                || ((updatedMedQuest.ChkNewMed.ToLower() == "y") && (updatedMedQuest.NewMed != medQuest.NewMed)))
            {
                comments += "Place new medication order: " + updatedMedQuest.NewMed;
                if (updatedMedQuest.ChkComNewMed.ToLower() == "y")
                {
                    comments += " - completed";
                }
                comments += ". ";
            }
            if ((updatedMedQuest.ChkAdjustMed.ToLower() == "y" 
                && ((medQuest.ChkAdjustMed == null) || ((medQuest.ChkAdjustMed != null) && (medQuest.ChkAdjustMed.ToLower() != "y"))))
                || ((updatedMedQuest.ChkComAdjust.ToLower() == "y") && ((medQuest.ChkComAdjust == null) || ((medQuest.ChkComAdjust != null) && (medQuest.ChkComAdjust.ToLower() != "y"))))
                || ((updatedMedQuest.ChkAdjustMed.ToLower() == "y") && (updatedMedQuest.AdjustMed != medQuest.AdjustMed)))
            {
                comments += "Adjust medication: " + updatedMedQuest.AdjustMed;
                if (updatedMedQuest.ChkComAdjust.ToLower() == "y")
                {
                    comments += " - completed";
                }
                comments += ". ";
            }
            if ((updatedMedQuest.ChkSendResults.ToLower() == "y" 
                && ((medQuest.ChkSendResults == null) || ((medQuest.ChkSendResults != null) && (medQuest.ChkSendResults.ToLower() != "y"))))
                || ((updatedMedQuest.ChkComSendRes.ToLower() == "y") && ((medQuest.ChkComSendRes == null) || ((medQuest.ChkComSendRes != null) && (medQuest.ChkComSendRes.ToLower() != "y"))))
                || ((updatedMedQuest.ChkSendResults.ToLower() == "y") && (updatedMedQuest.TestResul != medQuest.TestResul)))
            {
                comments += "Send test result(s): " + updatedMedQuest.TestResul;
                if (updatedMedQuest.ChkComSendRes.ToLower() == "y")
                {
                    comments += " - completed";
                }
                comments += ". ";
            }
            if ((updatedMedQuest.ChkCounselPt.ToLower() == "y" 
                && ((medQuest.ChkCounselPt == null) || ((medQuest.ChkCounselPt != null) && (medQuest.ChkCounselPt.ToLower() != "y"))))
                || ((updatedMedQuest.ChkComCounsel.ToLower() == "y") && ((medQuest.ChkComCounsel == null) || ((medQuest.ChkComCounsel != null) && (medQuest.ChkComCounsel.ToLower() != "y"))))
                || ((updatedMedQuest.ChkCounselPt.ToLower() == "y") && (updatedMedQuest.CounselPt != medQuest.CounselPt)))
            {
                comments += "Counsel patient: " + updatedMedQuest.CounselPt;
                if (updatedMedQuest.ChkComCounsel.ToLower() == "y")
                {
                    comments += " - completed";
                }
                comments += ". ";
            }
            if ((updatedMedQuest.ChkOtherAction.ToLower() == "y" 
                && ((medQuest.ChkOtherAction == null) || ((medQuest.ChkOtherAction != null) && (medQuest.ChkOtherAction.ToLower() != "y"))))
                || ((updatedMedQuest.ChkComOther.ToLower() == "y") && ((medQuest.ChkComOther == null) || ((medQuest.ChkComOther != null) && (medQuest.ChkComOther.ToLower() != "y"))))
                || ((updatedMedQuest.ChkOtherAction.ToLower() == "y") && (updatedMedQuest.OtherAction != medQuest.OtherAction)))
            {
                comments += "Other: " + updatedMedQuest.OtherAction;
                if (updatedMedQuest.ChkComOther.ToLower() == "y")
                {
                    comments += " - completed";
                }
                comments += ". ";
            }
            // An empty string means nothing changed, and the caller then skips the summary note.
            return comments.Trim();
        }

        /// <summary>
        /// Writes a medication-management record: optional header fields only when not null, then
        /// pharmacy, notification and all six medication slots unconditionally. Medication names
        /// are cut to 80 characters and strengths to 10, and null texts become empty strings. After
        /// the child row updates exactly one row, the sig descriptions go to
        /// telephone_med_prescribe_ and the header is marked; true needs the header update to touch
        /// exactly one row as well.
        /// </summary>
        private bool UpdateMedicationManagement(MedicationManagement medMngt, DatabaseClient dbClient)
        {
            var encounterDate = new ServerDateTime(dbClient.TimeZoneDbHelper, dbClient.TimeZoneDbHelper.ServerNow,
                                                        Session.TimeZone);

            // Unlike the other call kinds, no preferred-contact or action-checkbox columns are
            // always written here; the fixed part covers only the modify stamps.
            var Sql = " modified_by=@modifiedBy , modify_timestamp={ fn NOW() }, modify_timestamp_tz=@modifyTimestampTz ";
            var parameters = new List<SmartParam>();
            parameters.Add(new SmartParam("@modifiedBy", Session.UserId, ParameterDirection.Input));
            parameters.Add(new SmartParam("@modifyTimestampTz", encounterDate.ReferenceId, ParameterDirection.Input));
            if (medMngt.ContactType != null)
            {
                Sql = Sql + ", txt_contact_type=@contactType ";
                parameters.Add(new SmartParam("@contactType", medMngt.ContactType, ParameterDirection.Input));
            }
            if (medMngt.CallDate != null)
            {
                Sql = Sql + ", txt_call_Date=@callDate ";
                parameters.Add(new SmartParam("@callDate", medMngt.CallDate, ParameterDirection.Input));
            }
            if (medMngt.CallTime != null)
            {
                Sql = Sql + ", txt_call_time=@callTime ";
                parameters.Add(new SmartParam("@callTime", medMngt.CallTime, ParameterDirection.Input));
            }
            if (medMngt.ChkPatient != null)
            {
                Sql = Sql + ", chk_patient=@chkPatient ";
                parameters.Add(new SmartParam("@chkPatient", medMngt.ChkPatient, ParameterDirection.Input));
            }
            if (medMngt.Name != null)
            {
                Sql = Sql + ", txt_name=@name ";
                parameters.Add(new SmartParam("@name", medMngt.Name, ParameterDirection.Input));
            }
            if (medMngt.Relationship != null)
            {
                Sql = Sql + ", txt_relationship=@relationship ";
                parameters.Add(new SmartParam("@relationship", medMngt.Relationship, ParameterDirection.Input));
            }
            if (medMngt.Urgency != null)
            {
                Sql = Sql + ", txt_urgency=@urgency ";
                parameters.Add(new SmartParam("@urgency", medMngt.Urgency, ParameterDirection.Input));
            }
            if (medMngt.TaskPriority != null)
            {
                Sql = Sql + ", txt_task_priority=@taskPriority ";
                parameters.Add(new SmartParam("@taskPriority", medMngt.TaskPriority, ParameterDirection.Input));
            }
            if (medMngt.TaskedTo != null)
            {
                Sql = Sql + ", txt_tasked_to=@taskedTo ";
                parameters.Add(new SmartParam("@taskedTo", TruncateToSize(medMngt.TaskedTo, 50), ParameterDirection.Input));
            }

            // Pharmacy and notification fields are always written, so clearing one on the screen
            // clears it in the database.
            Sql = Sql + ", RxRefill_PharSelect=@selectedPharmacy, chk_req_notification=@chkRequestNotification, txt_notification=@notification, txt_return_call=@returnCall, txt_ext=@extReturnCall, txt_email=@email ";
            parameters.Add(new SmartParam("@selectedPharmacy", medMngt.SelectedPharmacy, ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkRequestNotification", medMngt.ChkRequestNotification, ParameterDirection.Input));
            parameters.Add(new SmartParam("@notification", medMngt.Notification ?? "", ParameterDirection.Input));
            parameters.Add(new SmartParam("@returnCall", medMngt.ReturnCall ?? "", ParameterDirection.Input));
            parameters.Add(new SmartParam("@extReturnCall", medMngt.ReturnCallExt ?? "", ParameterDirection.Input));
            parameters.Add(new SmartParam("@email", medMngt.Email ?? "", ParameterDirection.Input));

            // Each slot writes ten columns: name, strength, comment and seven action flags. Slots
            // 2 to 6 repeat this pattern with the slot number appended to the column names.
            Sql = Sql + ", txt_med=@medication1, txt_strength1=@med1Strength, txt_com_qu_ref1=@med1Comments,chk_approved=@chkMed1Approved,chk_not_approved=@chkMed1NotApproved, chk_appt_sched=@chkMed1ApptSched, chk_call=@chkMed1Called, chk_e_rx=@chkMed1eRx, chk_fax=@chkMed1Faxed, chk_printed=@chkMed1Printed ";
            // Example: a 95-character medication name is stored as its first 80 characters; a null
            // name becomes an empty string.
            parameters.Add(new SmartParam("@medication1", TruncateToSize(medMngt.Medication1, 80) ?? "", ParameterDirection.Input));
            parameters.Add(new SmartParam("@med1Strength", TruncateToSize(medMngt.Med1Strength, 10) ?? "", ParameterDirection.Input));
            parameters.Add(new SmartParam("@med1Comments", medMngt.Med1Comments ?? "", ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkMed1Approved", medMngt.ChkMed1Approved, ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkMed1NotApproved", medMngt.ChkMed1NotApproved, ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkMed1ApptSched", medMngt.ChkMed1ApptSched, ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkMed1Called", medMngt.ChkMed1Called, ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkMed1eRx", medMngt.ChkMed1eRx, ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkMed1Faxed", medMngt.ChkMed1Faxed, ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkMed1Printed", medMngt.ChkMed1Printed, ParameterDirection.Input));

            Sql = Sql
                  + ", txt_med2=@medication2, txt_strength2=@med2Strength, txt_com_qu_ref2=@med2Comments,chk_approved2=@chkMed2Approved,chk_not_approved2=@chkMed2NotApproved, chk_appt_sched2=@chkMed2ApptSched, chk_call2=@chkMed2Called, chk_e_rx2=@chkMed2eRx, chk_fax2=@chkMed2Faxed,chk_printed2=@chkMed2Printed ";
            parameters.Add(new SmartParam("@medication2", TruncateToSize(medMngt.Medication2, 80) ?? "", ParameterDirection.Input));
            parameters.Add(new SmartParam("@med2Strength", TruncateToSize(medMngt.Med2Strength, 10) ?? "", ParameterDirection.Input));
            parameters.Add(new SmartParam("@med2Comments", medMngt.Med2Comments ?? "", ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkMed2Approved", medMngt.ChkMed2Approved, ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkMed2NotApproved", medMngt.ChkMed2NotApproved, ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkMed2ApptSched", medMngt.ChkMed2ApptSched, ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkMed2Called", medMngt.ChkMed2Called, ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkMed2eRx", medMngt.ChkMed2eRx, ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkMed2Faxed", medMngt.ChkMed2Faxed, ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkMed2Printed", medMngt.ChkMed2Printed, ParameterDirection.Input));

            Sql = Sql
                  + ", txt_med3=@medication3, txt_strength3=@med3Strength, txt_com_qu_ref3=@med3Comments,chk_approved3=@chkMed3Approved,chk_not_approved3=@chkMed3NotApproved, chk_appt_sched3=@chkMed3ApptSched, chk_call3=@chkMed3Called, chk_e_rx3=@chkMed3eRx, chk_fax3=@chkMed3Faxed,chk_printed3=@chkMed3Printed ";
            parameters.Add(new SmartParam("@medication3", TruncateToSize(medMngt.Medication3, 80) ?? "", ParameterDirection.Input));
            parameters.Add(new SmartParam("@med3Strength", TruncateToSize(medMngt.Med3Strength, 10) ?? "", ParameterDirection.Input));
            parameters.Add(new SmartParam("@med3Comments", medMngt.Med3Comments ?? "", ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkMed3Approved", medMngt.ChkMed3Approved, ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkMed3NotApproved", medMngt.ChkMed3NotApproved, ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkMed3ApptSched", medMngt.ChkMed3ApptSched, ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkMed3Called", medMngt.ChkMed3Called, ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkMed3eRx", medMngt.ChkMed3eRx, ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkMed3Faxed", medMngt.ChkMed3Faxed, ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkMed3Printed", medMngt.ChkMed3Printed, ParameterDirection.Input));

            Sql = Sql
                  +
                ", txt_med4=@medication4, txt_strength4=@med4Strength, txt_com_qu_ref4=@med4Comments,chk_approved4=@chkMed4Approved,chk_not_approved4=@chkMed4NotApproved, chk_appt_sched4=@chkMed4ApptSched, chk_call4=@chkMed4Called, chk_e_rx4=@chkMed4eRx, chk_fax4=@chkMed4Faxed,chk_printed4=@chkMed4Printed ";
            parameters.Add(new SmartParam("@medication4", TruncateToSize(medMngt.Medication4, 80) ?? "", ParameterDirection.Input));
            parameters.Add(new SmartParam("@med4Strength", TruncateToSize(medMngt.Med4Strength, 10) ?? "", ParameterDirection.Input));
            parameters.Add(new SmartParam("@med4Comments", medMngt.Med4Comments ?? "", ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkMed4Approved", medMngt.ChkMed4Approved, ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkMed4NotApproved", medMngt.ChkMed4NotApproved, ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkMed4ApptSched", medMngt.ChkMed4ApptSched, ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkMed4Called", medMngt.ChkMed4Called, ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkMed4eRx", medMngt.ChkMed4eRx, ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkMed4Faxed", medMngt.ChkMed4Faxed, ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkMed4Printed", medMngt.ChkMed4Printed, ParameterDirection.Input));


            Sql = Sql
                  +
                ", txt_med5=@medication5, txt_strength5=@med5Strength, txt_com_qu_ref5=@med5Comments,chk_approved5=@chkMed5Approved,chk_not_approved5=@chkMed5NotApproved, chk_appt_sched5=@chkMed5ApptSched, chk_call5=@chkMed5Called, chk_e_rx5=@chkMed5eRx, chk_fax5=@chkMed5Faxed,chk_printed5=@chkMed5Printed ";
            parameters.Add(new SmartParam("@medication5", TruncateToSize(medMngt.Medication5, 80) ?? "", ParameterDirection.Input));
            parameters.Add(new SmartParam("@med5Strength", TruncateToSize(medMngt.Med5Strength, 10) ?? "", ParameterDirection.Input));
            parameters.Add(new SmartParam("@med5Comments", medMngt.Med5Comments ?? "", ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkMed5Approved", medMngt.ChkMed5Approved, ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkMed5NotApproved", medMngt.ChkMed5NotApproved, ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkMed5ApptSched", medMngt.ChkMed5ApptSched, ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkMed5Called", medMngt.ChkMed5Called, ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkMed5eRx", medMngt.ChkMed5eRx, ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkMed5Faxed", medMngt.ChkMed5Faxed, ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkMed5Printed", medMngt.ChkMed5Printed, ParameterDirection.Input));


            Sql = Sql
                  +
                ", txt_med6=@medication6, txt_strength6=@med6Strength, txt_com_qu_ref6=@med6Comments,chk_approved6=@chkMed6Approved,chk_not_approved6=@chkMed6NotApproved, chk_appt_sched6=@chkMed6ApptSched, chk_call6=@chkMed6Called, chk_e_rx6=@chkMed6eRx, chk_fax6=@chkMed6Faxed,chk_printed6=@chkMed6Printed ";
            parameters.Add(new SmartParam("@medication6", TruncateToSize(medMngt.Medication6, 80) ?? "", ParameterDirection.Input));
            parameters.Add(new SmartParam("@med6Strength", TruncateToSize(medMngt.Med6Strength, 10) ?? "", ParameterDirection.Input));
            parameters.Add(new SmartParam("@med6Comments", medMngt.Med6Comments ?? "", ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkMed6Approved", medMngt.ChkMed6Approved, ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkMed6NotApproved", medMngt.ChkMed6NotApproved, ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkMed6ApptSched", medMngt.ChkMed6ApptSched, ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkMed6Called", medMngt.ChkMed6Called, ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkMed6eRx", medMngt.ChkMed6eRx, ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkMed6Faxed", medMngt.ChkMed6Faxed, ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkMed6Printed", medMngt.ChkMed6Printed, ParameterDirection.Input));

            // Example of the built statement: UPDATE Telephone_med_mngt_ SET modify stamps, any
            // optional fields, pharmacy and notification, then the six slot groups, WHERE enc_id =
            // @encId.
            String updateSql = "UPDATE Telephone_med_mngt_ SET " + Sql + " WHERE enc_id=@encId";
            parameters.Add(new SmartParam("@encId", medMngt.EncounterId, ParameterDirection.Input));

            // The child row must exist; it is created by Add for this call kind.
            if (dbClient.ExecuteNonQuery(updateSql, parameters.ToArray()) == 1)
            {
                parameters.Clear();
                parameters.Add(new SmartParam("@modifiedBy", Session.UserId, ParameterDirection.Input));
                parameters.Add(new SmartParam("@modifyTimestampTz", encounterDate.ReferenceId, ParameterDirection.Input));
                parameters.Add(new SmartParam("@encId", medMngt.EncounterId, ParameterDirection.Input));
                parameters.Add(new SmartParam("@med1SigDesc", medMngt.Med1SigDesc ?? "", ParameterDirection.Input));
                parameters.Add(new SmartParam("@med2SigDesc", medMngt.Med2SigDesc ?? "", ParameterDirection.Input));
                parameters.Add(new SmartParam("@med3SigDesc", medMngt.Med3SigDesc ?? "", ParameterDirection.Input));
                parameters.Add(new SmartParam("@med4SigDesc", medMngt.Med4SigDesc ?? "", ParameterDirection.Input));
                parameters.Add(new SmartParam("@med5SigDesc", medMngt.Med5SigDesc ?? "", ParameterDirection.Input));
                parameters.Add(new SmartParam("@med6SigDesc", medMngt.Med6SigDesc ?? "", ParameterDirection.Input));

                // The prescribe row was created by Add; its affected-row count does not decide the
                // result of this method.
                dbClient.ExecuteNonQuery("UPDATE telephone_med_prescribe_ " +
                    "SET txt_sig_desc1=@med1SigDesc, txt_sig_desc2=@med2SigDesc, txt_sig_desc3=@med3SigDesc, txt_sig_desc5=@med4SigDesc, " +
                    "txt_sig_desc6=@med5SigDesc, txt_sig_desc7=@med6SigDesc, modified_by = @modifiedBy, modify_timestamp = { fn NOW() }, " +
                    "modify_timestamp_tz = @modifyTimestampTz WHERE enc_id=@encId ", parameters.ToArray());

                // chk_rx_renewal_dp marks the medication-management part of the header, and the
                // status is the one chosen on the screen.
                String completeSql = "UPDATE telephone_call_ SET chk_rx_renewal_dp='y', opt_medmngt_status=@medMngtStatus, modified_by = @modifiedBy, modify_timestamp = { fn NOW() }, modify_timestamp_tz = @modifyTimestampTz "
                                  + " WHERE enc_id = @encId";

                parameters.Clear();
                parameters.Add(new SmartParam("@modifiedBy", Session.UserId, ParameterDirection.Input));
                parameters.Add(new SmartParam("@modifyTimestampTz", encounterDate.ReferenceId, ParameterDirection.Input));
                parameters.Add(new SmartParam("@encId", medMngt.EncounterId, ParameterDirection.Input));
                parameters.Add(new SmartParam("@medMngtStatus", medMngt.ChkMedMngtStatus, ParameterDirection.Input));

                if (dbClient.ExecuteNonQuery(completeSql, parameters.ToArray()) == 1)
                {
                    // Existing notes are written only after the header update has succeeded.
                    UpdateTelephoneContact(medMngt.ContactDetails, dbClient);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Builds one summary per medication slot, compared with the snapshot. When the medication
        /// name changed, the summary lists every flag set to 1 and always appears. When the name is
        /// unchanged, it lists only flags that became 1 and appears only if a flag or the comment
        /// changed. A comment part is added whenever any flag is listed or the comment text
        /// differs. The snapshot must not be null.
        /// </summary>
        private List<String> GetMedMngtComments(MedicationManagement updatedMedMngt, MedicationManagement medMngt)
        {
            var comments = new List<String>();
            // Example: slot 1 changes to X with strength 10 mg, sig daily, comment ok and approved
            // set: the result is "Medication request: X 10 mg daily -comment: ok -approved".
            if (!string.IsNullOrWhiteSpace(updatedMedMngt.Medication1) && (updatedMedMngt.Medication1 != medMngt.Medication1))
            {
                var commentStr = String.Empty;
                if (updatedMedMngt.ChkMed1Approved == 1)
                {
                    commentStr += " -approved";
                }
                if (updatedMedMngt.ChkMed1NotApproved == 1)
                {
                    commentStr += " -not approved";
                }
                if (updatedMedMngt.ChkMed1ApptSched == 1)
                {
                    commentStr += " -schedule appointment";
                }
                if (updatedMedMngt.ChkMed1Called == 1)
                {
                    commentStr += " -called";
                }
                if (updatedMedMngt.ChkMed1eRx == 1)
                {
                    commentStr += " - E-RX";
                }
                if (updatedMedMngt.ChkMed1Faxed == 1)
                {
                    commentStr += " -faxed";
                }
                if (updatedMedMngt.ChkMed1Printed == 1)
                {
                    commentStr += " -printed";
                }
                // The comment goes before the flag list, so flags always follow " -comment: "
                // followed by the comment, even when the comment is empty.
                if (!String.IsNullOrWhiteSpace(commentStr) || updatedMedMngt.Med1Comments != medMngt.Med1Comments)
                {
                    commentStr = " -comment: " + updatedMedMngt.Med1Comments + commentStr;
                }
                // In the changed-name branch the header is added unconditionally, so the string is
                // never blank and the check below always passes.
                commentStr = "Medication request: " + updatedMedMngt.Medication1 + " " + updatedMedMngt.Med1Strength + " " + updatedMedMngt.Med1SigDesc + commentStr;
                if (!String.IsNullOrWhiteSpace(commentStr))
                {
                    comments.Add(commentStr.Trim());
                }
            }
            else if (!string.IsNullOrWhiteSpace(updatedMedMngt.Medication1))
            {
                // Unchanged name: flags are reported only when they became 1 since the snapshot,
                // so a save that changes nothing for this slot produces no summary.
                var commentStr = String.Empty;
                // A flag already 1 in the snapshot is not reported again; one that went from 1
                // back to 0 is not reported either.
                if (updatedMedMngt.ChkMed1Approved == 1 && medMngt.ChkMed1Approved != 1)
                {
                    commentStr += " -approved";
                }
                if (updatedMedMngt.ChkMed1NotApproved == 1 && medMngt.ChkMed1NotApproved != 1)
                {
                    commentStr += " -not approved";
                }
                if (updatedMedMngt.ChkMed1ApptSched == 1 && medMngt.ChkMed1ApptSched != 1)
                {
                    commentStr += " -schedule appointment";
                }
                if (updatedMedMngt.ChkMed1Called == 1 && medMngt.ChkMed1Called != 1)
                {
                    commentStr += " -called";
                }
                if (updatedMedMngt.ChkMed1eRx == 1 && medMngt.ChkMed1eRx != 1)
                {
                    commentStr += " - E-RX";
                }
                if (updatedMedMngt.ChkMed1Faxed == 1 && medMngt.ChkMed1Faxed != 1)
                {
                    commentStr += " -faxed";
                }
                if (updatedMedMngt.ChkMed1Printed == 1 && medMngt.ChkMed1Printed != 1)
                {
                    commentStr += " -printed";
                }
                if (!String.IsNullOrWhiteSpace(commentStr) || updatedMedMngt.Med1Comments != medMngt.Med1Comments)
                {
                    commentStr = " -comment: " + updatedMedMngt.Med1Comments + commentStr;
                }
                // The header is added only when there is something to report, unlike the
                // changed-name branch.
                if (!String.IsNullOrWhiteSpace(commentStr))
                {
                    commentStr = "Medication request: " + updatedMedMngt.Medication1 + " " + updatedMedMngt.Med1Strength + " " + updatedMedMngt.Med1SigDesc + commentStr;
                }
                if (!String.IsNullOrWhiteSpace(commentStr))
                {
                    comments.Add(commentStr.Trim());
                }                
            }
            // Slot 2 follows exactly the same two-branch rule as slot 1, with the slot-2 fields.
            if (!string.IsNullOrWhiteSpace(updatedMedMngt.Medication2) && (updatedMedMngt.Medication2 != medMngt.Medication2))
            {
                var commentStr = String.Empty;
                if (updatedMedMngt.ChkMed2Approved == 1)
                {
                    commentStr += " -approved";
                }
                if (updatedMedMngt.ChkMed2NotApproved == 1)
                {
                    commentStr += " -not approved";
                }
                if (updatedMedMngt.ChkMed2ApptSched == 1)
                {
                    commentStr += " -schedule appointment";
                }
                if (updatedMedMngt.ChkMed2Called == 1)
                {
                    commentStr += " -called";
                }
                if (updatedMedMngt.ChkMed2eRx == 1)
                {
                    commentStr += " - E-RX";
                }
                if (updatedMedMngt.ChkMed2Faxed == 1)
                {
                    commentStr += " -faxed";
                }
                if (updatedMedMngt.ChkMed2Printed == 1)
                {
                    commentStr += " -printed";
                }
                if (!String.IsNullOrWhiteSpace(commentStr) || updatedMedMngt.Med2Comments != medMngt.Med2Comments)
                {
                    commentStr = " -comment: " + updatedMedMngt.Med2Comments + commentStr;
                }
                commentStr = "Medication request: " + updatedMedMngt.Medication2 + " " + updatedMedMngt.Med2Strength + " " + updatedMedMngt.Med2SigDesc + commentStr;
                if (!String.IsNullOrWhiteSpace(commentStr))
                {
                    comments.Add(commentStr.Trim());
                }
            }
            else if (!string.IsNullOrWhiteSpace(updatedMedMngt.Medication2))
            {
                var commentStr = String.Empty;
                if (updatedMedMngt.ChkMed2Approved == 1 && medMngt.ChkMed2Approved != 1)
                {
                    commentStr += " -approved";
                }
                if (updatedMedMngt.ChkMed2NotApproved == 1 && medMngt.ChkMed2NotApproved != 1)
                {
                    commentStr += " -not approved";
                }
                if (updatedMedMngt.ChkMed2ApptSched == 1 && medMngt.ChkMed2ApptSched != 1)
                {
                    commentStr += " -schedule appointment";
                }
                if (updatedMedMngt.ChkMed2Called == 1 && medMngt.ChkMed2Called != 1)
                {
                    commentStr += " -called";
                }
                if (updatedMedMngt.ChkMed2eRx == 1 && medMngt.ChkMed2eRx != 1)
                {
                    commentStr += " - E-RX";
                }
                if (updatedMedMngt.ChkMed2Faxed == 1 && medMngt.ChkMed2Faxed != 1)
                {
                    commentStr += " -faxed";
                }
                if (updatedMedMngt.ChkMed2Printed == 1 && medMngt.ChkMed2Printed != 1)
                {
                    commentStr += " -printed";
                }
                if (!String.IsNullOrWhiteSpace(commentStr) || updatedMedMngt.Med2Comments != medMngt.Med2Comments)
                {
                    commentStr = " -comment: " + updatedMedMngt.Med2Comments + commentStr;
                }
                if (!String.IsNullOrWhiteSpace(commentStr))
                {
                    commentStr = "Medication request: " + updatedMedMngt.Medication2 + " " + updatedMedMngt.Med2Strength + " " + updatedMedMngt.Med2SigDesc + commentStr;
                }
                if (!String.IsNullOrWhiteSpace(commentStr))
                {
                    comments.Add(commentStr.Trim());
                }
            }
            // Slot 3 repeats the same two-branch rule with the slot-3 fields.
            if (!string.IsNullOrWhiteSpace(updatedMedMngt.Medication3) && (updatedMedMngt.Medication3 != medMngt.Medication3))
            {
                var commentStr = String.Empty;
                if (updatedMedMngt.ChkMed3Approved == 1)
                {
                    commentStr += " -approved";
                }
                if (updatedMedMngt.ChkMed3NotApproved == 1)
                {
                    commentStr += " -not approved";
                }
                if (updatedMedMngt.ChkMed3ApptSched == 1)
                {
                    commentStr += " -schedule appointment";
                }
                if (updatedMedMngt.ChkMed3Called == 1)
                {
                    commentStr += " -called";
                }
                if (updatedMedMngt.ChkMed3eRx == 1)
                {
                    commentStr += " - E-RX";
                }
                if (updatedMedMngt.ChkMed3Faxed == 1)
                {
                    commentStr += " -faxed";
                }
                if (updatedMedMngt.ChkMed3Printed == 1)
                {
                    commentStr += " -printed";
                }
                if (!String.IsNullOrWhiteSpace(commentStr) || updatedMedMngt.Med3Comments != medMngt.Med3Comments)
                {
                    commentStr = " -comment: " + updatedMedMngt.Med3Comments + commentStr;
                }
                commentStr = "Medication request: " + updatedMedMngt.Medication3 + " " + updatedMedMngt.Med3Strength + " " + updatedMedMngt.Med3SigDesc + commentStr;
                if (!String.IsNullOrWhiteSpace(commentStr))
                {
                    comments.Add(commentStr.Trim());
                }
            }
            else if (!string.IsNullOrWhiteSpace(updatedMedMngt.Medication3))
            {
                var commentStr = String.Empty;
                if (updatedMedMngt.ChkMed3Approved == 1 && medMngt.ChkMed3Approved != 1)
                {
                    commentStr += " -approved";
                }
                if (updatedMedMngt.ChkMed3NotApproved == 1 && medMngt.ChkMed3NotApproved != 1)
                {
                    commentStr += " -not approved";
                }
                if (updatedMedMngt.ChkMed3ApptSched == 1 && medMngt.ChkMed3ApptSched != 1)
                {
                    commentStr += " -schedule appointment";
                }
                if (updatedMedMngt.ChkMed3Called == 1 && medMngt.ChkMed3Called != 1)
                {
                    commentStr += " -called";
                }
                if (updatedMedMngt.ChkMed3eRx == 1 && medMngt.ChkMed3eRx != 1)
                {
                    commentStr += " - E-RX";
                }
                if (updatedMedMngt.ChkMed3Faxed == 1 && medMngt.ChkMed3Faxed != 1)
                {
                    commentStr += " -faxed";
                }
                if (updatedMedMngt.ChkMed3Printed == 1 && medMngt.ChkMed3Printed != 1)
                {
                    commentStr += " -printed";
                }
                if (!String.IsNullOrWhiteSpace(commentStr) || updatedMedMngt.Med3Comments != medMngt.Med3Comments)
                {
                    commentStr = " -comment: " + updatedMedMngt.Med3Comments + commentStr;
                }
                if (!String.IsNullOrWhiteSpace(commentStr))
                {
                    commentStr = "Medication request: " + updatedMedMngt.Medication3 + " " + updatedMedMngt.Med3Strength + " " + updatedMedMngt.Med3SigDesc + commentStr;
                }
                if (!String.IsNullOrWhiteSpace(commentStr))
                {
                    comments.Add(commentStr.Trim());
                }
            }
            // Slot 4 repeats the same two-branch rule with the slot-4 fields.
            if (!string.IsNullOrWhiteSpace(updatedMedMngt.Medication4) && (updatedMedMngt.Medication4 != medMngt.Medication4))
            {
                var commentStr = String.Empty;
                if (updatedMedMngt.ChkMed4Approved == 1)
                {
                    commentStr += " -approved";
                }
                if (updatedMedMngt.ChkMed4NotApproved == 1)
                {
                    commentStr += " -not approved";
                }
                if (updatedMedMngt.ChkMed4ApptSched == 1)
                {
                    commentStr += " -schedule appointment";
                }
                if (updatedMedMngt.ChkMed4Called == 1)
                {
                    commentStr += " -called";
                }
                if (updatedMedMngt.ChkMed4eRx == 1)
                {
                    commentStr += " - E-RX";
                }
                if (updatedMedMngt.ChkMed4Faxed == 1)
                {
                    commentStr += " -faxed";
                }
                if (updatedMedMngt.ChkMed4Printed == 1)
                {
                    commentStr += " -printed";
                }
                if (!String.IsNullOrWhiteSpace(commentStr) || updatedMedMngt.Med4Comments != medMngt.Med4Comments)
                {
                    commentStr = " -comment: " + updatedMedMngt.Med4Comments + commentStr;
                }
                commentStr = "Medication request: " + updatedMedMngt.Medication4 + " " + updatedMedMngt.Med4Strength + " " + updatedMedMngt.Med4SigDesc + commentStr;
                if (!String.IsNullOrWhiteSpace(commentStr))
                {
                    comments.Add(commentStr.Trim());
                }
            }
            else if (!string.IsNullOrWhiteSpace(updatedMedMngt.Medication4))
            {
                var commentStr = String.Empty;
                if (updatedMedMngt.ChkMed4Approved == 1 && medMngt.ChkMed4Approved != 1)
                {
                    commentStr += " -approved";
                }
                if (updatedMedMngt.ChkMed4NotApproved == 1 && medMngt.ChkMed4NotApproved != 1)
                {
                    commentStr += " -not approved";
                }
                if (updatedMedMngt.ChkMed4ApptSched == 1 && medMngt.ChkMed4ApptSched != 1)
                {
                    commentStr += " -schedule appointment";
                }
                if (updatedMedMngt.ChkMed4Called == 1 && medMngt.ChkMed4Called != 1)
                {
                    commentStr += " -called";
                }
                if (updatedMedMngt.ChkMed4eRx == 1 && medMngt.ChkMed4eRx != 1)
                {
                    commentStr += " - E-RX";
                }
                if (updatedMedMngt.ChkMed4Faxed == 1 && medMngt.ChkMed4Faxed != 1)
                {
                    commentStr += " -faxed";
                }
                if (updatedMedMngt.ChkMed4Printed == 1 && medMngt.ChkMed4Printed != 1)
                {
                    commentStr += " -printed";
                }
                if (!String.IsNullOrWhiteSpace(commentStr) || updatedMedMngt.Med4Comments != medMngt.Med4Comments)
                {
                    commentStr = " -comment: " + updatedMedMngt.Med4Comments + commentStr;
                }
                if (!String.IsNullOrWhiteSpace(commentStr))
                {
                    commentStr = "Medication request: " + updatedMedMngt.Medication4 + " " + updatedMedMngt.Med4Strength + " " + updatedMedMngt.Med4SigDesc + commentStr;
                }
                if (!String.IsNullOrWhiteSpace(commentStr))
                {
                    comments.Add(commentStr.Trim());
                }
            }
            // Slot 5 repeats the same two-branch rule with the slot-5 fields.
            if (!string.IsNullOrWhiteSpace(updatedMedMngt.Medication5) && (updatedMedMngt.Medication5 != medMngt.Medication5))
            {
                var commentStr = String.Empty;
                if (updatedMedMngt.ChkMed5Approved == 1)
                {
                    commentStr += " -approved";
                }
                if (updatedMedMngt.ChkMed5NotApproved == 1)
                {
                    commentStr += " -not approved";
                }
                if (updatedMedMngt.ChkMed5ApptSched == 1)
                {
                    commentStr += " -schedule appointment";
                }
                if (updatedMedMngt.ChkMed5Called == 1)
                {
                    commentStr += " -called";
                }
                if (updatedMedMngt.ChkMed5eRx == 1)
                {
                    commentStr += " - E-RX";
                }
                if (updatedMedMngt.ChkMed5Faxed == 1)
                {
                    commentStr += " -faxed";
                }
                if (updatedMedMngt.ChkMed5Printed == 1)
                {
                    commentStr += " -printed";
                }
                if (!String.IsNullOrWhiteSpace(commentStr) || updatedMedMngt.Med5Comments != medMngt.Med5Comments)
                {
                    commentStr = " -comment: " + updatedMedMngt.Med5Comments + commentStr;
                }
                commentStr = "Medication request: " + updatedMedMngt.Medication5 + " " + updatedMedMngt.Med5Strength + " " + updatedMedMngt.Med5SigDesc + commentStr;
                if (!String.IsNullOrWhiteSpace(commentStr))
                {
                    comments.Add(commentStr.Trim());
                }
            }
            else if (!string.IsNullOrWhiteSpace(updatedMedMngt.Medication5))
            {
                var commentStr = String.Empty;
                if (updatedMedMngt.ChkMed5Approved == 1 && medMngt.ChkMed5Approved != 1)
                {
                    commentStr += " -approved";
                }
                if (updatedMedMngt.ChkMed5NotApproved == 1 && medMngt.ChkMed5NotApproved != 1)
                {
                    commentStr += " -not approved";
                }
                if (updatedMedMngt.ChkMed5ApptSched == 1 && medMngt.ChkMed5ApptSched != 1)
                {
                    commentStr += " -schedule appointment";
                }
                if (updatedMedMngt.ChkMed5Called == 1 && medMngt.ChkMed5Called != 1)
                {
                    commentStr += " -called";
                }
                if (updatedMedMngt.ChkMed5eRx == 1 && medMngt.ChkMed5eRx != 1)
                {
                    commentStr += " - E-RX";
                }
                if (updatedMedMngt.ChkMed5Faxed == 1 && medMngt.ChkMed5Faxed != 1)
                {
                    commentStr += " -faxed";
                }
                if (updatedMedMngt.ChkMed5Printed == 1 && medMngt.ChkMed5Printed != 1)
                {
                    commentStr += " -printed";
                }
                if (!String.IsNullOrWhiteSpace(commentStr) || updatedMedMngt.Med5Comments != medMngt.Med5Comments)
                {
                    commentStr = " -comment: " + updatedMedMngt.Med5Comments + commentStr;
                }
                if (!String.IsNullOrWhiteSpace(commentStr))
                {
                    commentStr = "Medication request: " + updatedMedMngt.Medication5 + " " + updatedMedMngt.Med5Strength + " " + updatedMedMngt.Med5SigDesc + commentStr;
                }
                if (!String.IsNullOrWhiteSpace(commentStr))
                {
                    comments.Add(commentStr.Trim());
                }
            }
            // Slot 6 repeats the same two-branch rule with the slot-6 fields.
            if (!string.IsNullOrWhiteSpace(updatedMedMngt.Medication6) && (updatedMedMngt.Medication6 != medMngt.Medication6))
            {
                var commentStr = String.Empty;
                if (updatedMedMngt.ChkMed6Approved == 1)
                {
                    commentStr += " -approved";
                }
                if (updatedMedMngt.ChkMed6NotApproved == 1)
                {
                    commentStr += " -not approved";
                }
                if (updatedMedMngt.ChkMed6ApptSched == 1)
                {
                    commentStr += " -schedule appointment";
                }
                if (updatedMedMngt.ChkMed6Called == 1)
                {
                    commentStr += " -called";
                }
                if (updatedMedMngt.ChkMed6eRx == 1)
                {
                    commentStr += " - E-RX";
                }
                if (updatedMedMngt.ChkMed6Faxed == 1)
                {
                    commentStr += " -faxed";
                }
                if (updatedMedMngt.ChkMed6Printed == 1)
                {
                    commentStr += " -printed";
                }
                if (!String.IsNullOrWhiteSpace(commentStr) || updatedMedMngt.Med6Comments != medMngt.Med6Comments)
                {
                    commentStr = " -comment: " + updatedMedMngt.Med6Comments + commentStr;
                }
                commentStr = "Medication request: " + updatedMedMngt.Medication6 + " " + updatedMedMngt.Med6Strength + " " + updatedMedMngt.Med6SigDesc + commentStr;
                if (!String.IsNullOrWhiteSpace(commentStr))
                {
                    comments.Add(commentStr.Trim());
                }
            }
            else if (!string.IsNullOrWhiteSpace(updatedMedMngt.Medication6))
            {
                var commentStr = String.Empty;
                if (updatedMedMngt.ChkMed6Approved == 1 && medMngt.ChkMed6Approved != 1)
                {
                    commentStr += " -approved";
                }
                if (updatedMedMngt.ChkMed6NotApproved == 1 && medMngt.ChkMed6NotApproved != 1)
                {
                    commentStr += " -not approved";
                }
                if (updatedMedMngt.ChkMed6ApptSched == 1 && medMngt.ChkMed6ApptSched != 1)
                {
                    commentStr += " -schedule appointment";
                }
                if (updatedMedMngt.ChkMed6Called == 1 && medMngt.ChkMed6Called != 1)
                {
                    commentStr += " -called";
                }
                if (updatedMedMngt.ChkMed6eRx == 1 && medMngt.ChkMed6eRx != 1)
                {
                    commentStr += " - E-RX";
                }
                if (updatedMedMngt.ChkMed6Faxed == 1 && medMngt.ChkMed6Faxed != 1)
                {
                    commentStr += " -faxed";
                }
                if (updatedMedMngt.ChkMed6Printed == 1 && medMngt.ChkMed6Printed != 1)
                {
                    commentStr += " -printed";
                }
                if (!String.IsNullOrWhiteSpace(commentStr) || updatedMedMngt.Med6Comments != medMngt.Med6Comments)
                {
                    commentStr = " -comment: " + updatedMedMngt.Med6Comments + commentStr;
                }
                if (!String.IsNullOrWhiteSpace(commentStr))
                {
                    commentStr = "Medication request: " + updatedMedMngt.Medication6 + " " + updatedMedMngt.Med6Strength + " " + updatedMedMngt.Med6SigDesc + commentStr;
                }
                if (!String.IsNullOrWhiteSpace(commentStr))
                {
                    comments.Add(commentStr.Trim());
                }
            }
            // Entries appear in slot order 1 to 6; slots with a blank medication name never
            // contribute.
            return comments;
        }

        /// <summary>
        /// Writes an outgoing call with the same pattern as the medical question: fixed columns,
        /// optional fields only when not null, and each action text only while its checkbox is "y".
        /// The six action checkboxes must be non-null. The header is then marked, and true requires
        /// both updates to touch exactly one row.
        /// </summary>
        private bool UpdateOutgoingCall(OutgoingCall outgoingCall, DatabaseClient dbClient)
        {
            var encounterDate = new ServerDateTime(dbClient.TimeZoneDbHelper, dbClient.TimeZoneDbHelper.ServerNow,
                                                        Session.TimeZone);

            // The six action checkboxes map in order to chk_action_1 through chk_action_6: patient
            // contacted, appointment scheduled, left message, test results, guardian contacted,
            // other.
            var Sql = " modified_by=@modifiedBy , modify_timestamp={ fn NOW() }, modify_timestamp_tz=@modifyTimestampTz, opt_preferred_contact=@optPreferredContact, " +
            " chk_action_1=@chkPatContacted, chk_action_2=@chkApptScheduled, chk_action_3=@chkLeftMessage, chk_action_4=@chkTestResults, chk_action_5=@chkGuardianContacted, chk_action_6=@chkOtherAction ";

            var parameters = new List<SmartParam>();
            parameters.Add(new SmartParam("@modifiedBy", Session.UserId, ParameterDirection.Input));
            parameters.Add(new SmartParam("@modifyTimestampTz", encounterDate.ReferenceId, ParameterDirection.Input));
            parameters.Add(new SmartParam("@optPreferredContact", outgoingCall.OptPreferredContact, ParameterDirection.Input));
            if (outgoingCall.ContactType != null)
            {
                Sql = Sql + ", txt_contact_type=@contactType ";
                parameters.Add(new SmartParam("@contactType", outgoingCall.ContactType, ParameterDirection.Input));
            }
            if (outgoingCall.CallDate != null)
            {
                Sql = Sql + ", txt_call_Date=@callDate ";
                parameters.Add(new SmartParam("@callDate", outgoingCall.CallDate, ParameterDirection.Input));
            }
            if (outgoingCall.CallTime != null)
            {
                Sql = Sql + ", txt_call_time=@callTime ";
                parameters.Add(new SmartParam("@callTime", outgoingCall.CallTime, ParameterDirection.Input));
            }
            if (outgoingCall.ChkPatient != null)
            {
                Sql = Sql + ", chk_patient=@chkPatient ";
                parameters.Add(new SmartParam("@chkPatient", outgoingCall.ChkPatient, ParameterDirection.Input));
            }
            if (outgoingCall.Name != null)
            {
                Sql = Sql + ", txt_name=@name ";
                parameters.Add(new SmartParam("@name", outgoingCall.Name, ParameterDirection.Input));
            }
            if (outgoingCall.Relationship != null)
            {
                Sql = Sql + ", txt_relationship=@relationship ";
                parameters.Add(new SmartParam("@relationship", outgoingCall.Relationship, ParameterDirection.Input));
            }
            if (outgoingCall.Urgency != null)
            {
                Sql = Sql + ", txt_urgency=@urgency ";
                parameters.Add(new SmartParam("@urgency", outgoingCall.Urgency, ParameterDirection.Input));
            }
            if (outgoingCall.PhoneOther != null)
            {
                Sql = Sql + ", txt_phone_other=@phoneOther ";
                parameters.Add(new SmartParam("@phoneOther", outgoingCall.PhoneOther, ParameterDirection.Input));
            }
            if (outgoingCall.PhoneOtherExt != null)
            {
                Sql = Sql + ", txt_phone_other_ext=@extPhoneOther ";
                parameters.Add(new SmartParam("@extPhoneOther", outgoingCall.PhoneOtherExt, ParameterDirection.Input));
            }
            if (outgoingCall.TaskPriority != null)
            {
                Sql = Sql + ", txt_task_priority=@taskPriority ";
                parameters.Add(new SmartParam("@taskPriority", outgoingCall.TaskPriority, ParameterDirection.Input));
            }
            if (outgoingCall.TaskedTo != null)
            {
                Sql = Sql + ", txt_tasked_to=@taskedTo ";
                parameters.Add(new SmartParam("@taskedTo", TruncateToSize(outgoingCall.TaskedTo, 50), ParameterDirection.Input));
            }
            parameters.Add(new SmartParam("@chkPatContacted", outgoingCall.ChkPatientContacted, ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkApptScheduled", outgoingCall.ChkApptScheduled, ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkLeftMessage", outgoingCall.ChkLeftMessage, ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkTestResults", outgoingCall.ChkTestResults, ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkGuardianContacted", outgoingCall.ChkGuardianContacted, ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkOtherAction", outgoingCall.ChkOtherAction, ParameterDirection.Input));
            // Each checked action writes its text to the txt_actions_n column of the same number;
            // unchecked actions keep their stored text.
            if (outgoingCall.ChkPatientContacted.ToLower() == "y")
            {
                Sql = Sql + ", txt_actions_1=@txtPatContacted ";
                parameters.Add(new SmartParam("@txtPatContacted", outgoingCall.PatientContacted ?? "", ParameterDirection.Input));
            }
            if (outgoingCall.ChkApptScheduled.ToLower() == "y")
            {
                Sql = Sql + ", txt_actions_2=@txtApptScheduled ";
                parameters.Add(new SmartParam("@txtApptScheduled", outgoingCall.ApptScheduled ?? "", ParameterDirection.Input));
            }
            if (outgoingCall.ChkLeftMessage.ToLower() == "y")
            {
                Sql = Sql + ", txt_actions_3=@txtLeftMessage ";
                parameters.Add(new SmartParam("@txtLeftMessage", outgoingCall.LeftMessage ?? "", ParameterDirection.Input));
            }
            if (outgoingCall.ChkTestResults.ToLower() == "y")
            {
                Sql = Sql + ", txt_actions_4=@txtTestResults ";
                parameters.Add(new SmartParam("@txtTestResults", outgoingCall.TestResults ?? "", ParameterDirection.Input));
            }
            if (outgoingCall.ChkGuardianContacted.ToLower() == "y")
            {
                Sql = Sql + ", txt_actions_5=@txtGuardianContacted ";
                parameters.Add(new SmartParam("@txtGuardianContacted", outgoingCall.GuardianContacted ?? "", ParameterDirection.Input));
            }
            if (outgoingCall.ChkOtherAction.ToLower() == "y")
            {
                Sql = Sql + ", txt_actions_6=@txtOther ";
                parameters.Add(new SmartParam("@txtOther", outgoingCall.OtherAction ?? "", ParameterDirection.Input));
            }

            String updateSql = "UPDATE telephone_outgoing_ SET " + Sql + " WHERE enc_id=@encId";
            parameters.Add(new SmartParam("@encId", outgoingCall.EncounterId, ParameterDirection.Input));
            // Zero updated rows means Add was never called for this call kind on the encounter.
            if (dbClient.ExecuteNonQuery(updateSql, parameters.ToArray()) == 1)
            {
                // chk_outgoing_call_dp marks the outgoing part of the header; the status comes
                // from the screen.
                var completeSql = "UPDATE telephone_call_ SET chk_outgoing_call_dp='y', opt_outgoingcall_status=@outgoingCallStatus, modified_by = @modifiedBy, modify_timestamp = { fn NOW() }, modify_timestamp_tz = @modifyTimestampTz "
                                  + " WHERE enc_id = @encId";

                parameters.Clear();
                parameters.Add(new SmartParam("@modifiedBy", Session.UserId, ParameterDirection.Input));
                parameters.Add(new SmartParam("@modifyTimestampTz", encounterDate.ReferenceId, ParameterDirection.Input));
                parameters.Add(new SmartParam("@encId", outgoingCall.EncounterId, ParameterDirection.Input));
                parameters.Add(new SmartParam("@outgoingCallStatus", outgoingCall.ChkOutgoingCallStatus, ParameterDirection.Input));

                if (dbClient.ExecuteNonQuery(completeSql, parameters.ToArray()) == 1)
                {
                    UpdateTelephoneContact(outgoingCall.ContactDetails, dbClient);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Builds the outgoing summary: a sentence for each action whose checkbox is "y" now but
        /// was null or not "y" in the snapshot. Changed text under an already checked action adds
        /// nothing. The submitted checkboxes must be non-null.
        /// </summary>
        private String GetOutgoingCallComments(OutgoingCall updatedOutgoingCall, OutgoingCall outgoingCall)
        {
            var comments = string.Empty;
            if (updatedOutgoingCall.ChkPatientContacted.ToLower() == "y")
            {
                // Example: stored ChkLeftMessage null, submitted "y" with text voicemail gives
                // "Left message: voicemail. ".
                if ((outgoingCall.ChkPatientContacted == null) || ((outgoingCall.ChkPatientContacted != null) && (outgoingCall.ChkPatientContacted.ToLower() != "y")))
                {
                    comments += "Patient contacted: " + updatedOutgoingCall.PatientContacted+". ";
                }
            }
            if (updatedOutgoingCall.ChkApptScheduled.ToLower() == "y")
            {
                if ((outgoingCall.ChkApptScheduled == null) || ((outgoingCall.ChkApptScheduled != null) && (outgoingCall.ChkApptScheduled.ToLower() != "y")))
                {
                    comments += "Appointment schedule: " + updatedOutgoingCall.ApptScheduled + ". ";
                }
            }
            if (updatedOutgoingCall.ChkLeftMessage.ToLower() == "y")
            {
                if ((outgoingCall.ChkLeftMessage == null) || ((outgoingCall.ChkLeftMessage != null) && (outgoingCall.ChkLeftMessage.ToLower() != "y")))
                {
                    comments += "Left message: " + updatedOutgoingCall.LeftMessage + ". ";
                }
            }
            if (updatedOutgoingCall.ChkTestResults.ToLower() == "y")
            {
                if ((outgoingCall.ChkTestResults == null) || ((outgoingCall.ChkTestResults != null) && (outgoingCall.ChkTestResults.ToLower() != "y")))
                {
                    comments += "Test results discussed: " + updatedOutgoingCall.TestResults + ". ";
                }
            }
            if (updatedOutgoingCall.ChkGuardianContacted.ToLower() == "y")
            {
                if ((outgoingCall.ChkGuardianContacted == null) || ((outgoingCall.ChkGuardianContacted != null) && (outgoingCall.ChkGuardianContacted.ToLower() != "y")))
                {
                    comments += "Parent/guardian contacted: " + updatedOutgoingCall.GuardianContacted + ". ";
                }
            }
            if (updatedOutgoingCall.ChkOtherAction.ToLower() == "y")
            {
                if ((outgoingCall.ChkOtherAction == null) || ((outgoingCall.ChkOtherAction != null) && (outgoingCall.ChkOtherAction.ToLower() != "y")))
                {
                    comments += "Other: " + updatedOutgoingCall.OtherAction + ". ";
                }
            }
            // Trim removes the trailing space of the last sentence; an empty result means no note
            // is added.
            return comments.Trim();
        }


        /// <summary>
        /// Writes an other call like the medical question, except that the seven actions use the
        /// numbered columns chk_action_n, chk_com_actn and txt_actions_n. Texts are written only
        /// for checked actions, the checkboxes must be non-null, and true requires both the child
        /// and header updates to touch exactly one row.
        /// </summary>
        private bool UpdateOtherCall(OtherCall otherCall, DatabaseClient dbClient)
        {
            var encounterDate = new ServerDateTime(dbClient.TimeZoneDbHelper, dbClient.TimeZoneDbHelper.ServerNow,
                                                        Session.TimeZone);

            // Actions 1 to 7 map in order to appointment, referral, new medication, adjust
            // medication, send results, counsel patient and other, with the completion flags in
            // the same order.
            var Sql = " modified_by=@modifiedBy , modify_timestamp={ fn NOW() }, modify_timestamp_tz=@modifyTimestampTz, opt_preferred_contact=@optPreferredContact, " +
                          " chk_action_1=@chkSchedAppt , chk_action_2=@chkReferral, chk_action_3=@chkNewMed, chk_action_4=@chkAdjustMed, chk_action_5=@chkSendResults, chk_action_6=@chkCounselPt, chk_action_7=@chkOtherAction," +
                  " chk_com_act1=@chkComAppt, chk_com_act2=@chkComReferral, chk_com_act3=@chkComNewMed, chk_com_act4=@chkComAdjust, chk_com_act5=@chkComSendRes, chk_com_act6=@chkComCounsel, chk_com_act7=@chkComOther ";

            var parameters = new List<SmartParam>();
            parameters.Add(new SmartParam("@modifiedBy", Session.UserId, ParameterDirection.Input));
            parameters.Add(new SmartParam("@modifyTimestampTz", encounterDate.ReferenceId, ParameterDirection.Input));
            parameters.Add(new SmartParam("@optPreferredContact", otherCall.OptPreferredContact, ParameterDirection.Input));
            if (otherCall.ContactType != null)
            {
                Sql = Sql + ", txt_contact_type=@contactType ";
                parameters.Add(new SmartParam("@contactType", otherCall.ContactType, ParameterDirection.Input));
            }
            if (otherCall.CallDate != null)
            {
                Sql = Sql + ", txt_call_Date=@callDate ";
                parameters.Add(new SmartParam("@callDate", otherCall.CallDate, ParameterDirection.Input));
            }
            if (otherCall.CallTime != null)
            {
                Sql = Sql + ", txt_call_time=@callTime ";
                parameters.Add(new SmartParam("@callTime", otherCall.CallTime, ParameterDirection.Input));
            }
            if (otherCall.ChkPatient != null)
            {
                Sql = Sql + ", chk_patient=@chkPatient ";
                parameters.Add(new SmartParam("@chkPatient", otherCall.ChkPatient, ParameterDirection.Input));
            }
            if (otherCall.Name != null)
            {
                Sql = Sql + ", txt_name=@name ";
                parameters.Add(new SmartParam("@name", otherCall.Name, ParameterDirection.Input));
            }
            if (otherCall.Relationship != null)
            {
                Sql = Sql + ", txt_relationship=@relationship ";
                parameters.Add(new SmartParam("@relationship", otherCall.Relationship, ParameterDirection.Input));
            }
            if (otherCall.Urgency != null)
            {
                Sql = Sql + ", txt_urgency=@urgency ";
                parameters.Add(new SmartParam("@urgency", otherCall.Urgency, ParameterDirection.Input));
            }
            if (otherCall.PhoneOther != null)
            {
                Sql = Sql + ", txt_phone_other=@phoneOther ";
                parameters.Add(new SmartParam("@phoneOther", otherCall.PhoneOther, ParameterDirection.Input));
            }
            if (otherCall.PhoneOtherExt != null)
            {
                Sql = Sql + ", txt_phone_other_ext=@extPhoneOther ";
                parameters.Add(new SmartParam("@extPhoneOther", otherCall.PhoneOtherExt, ParameterDirection.Input));
            }
            if (otherCall.TaskPriority != null)
            {
                Sql = Sql + ", txt_task_priority=@taskPriority ";
                parameters.Add(new SmartParam("@taskPriority", otherCall.TaskPriority, ParameterDirection.Input));
            }
            if (otherCall.TaskedTo != null)
            {
                Sql = Sql + ", txt_tasked_to=@taskedTo ";
                parameters.Add(new SmartParam("@taskedTo", TruncateToSize(otherCall.TaskedTo, 50), ParameterDirection.Input));
            }
            parameters.Add(new SmartParam("@chkSchedAppt", otherCall.ChkSchedAppt, ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkReferral", otherCall.ChkReferral, ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkNewMed", otherCall.ChkNewMed, ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkAdjustMed", otherCall.ChkAdjustMed, ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkSendResults", otherCall.ChkSendResults, ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkCounselPt", otherCall.ChkCounselPt, ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkOtherAction", otherCall.ChkOtherAction, ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkComAppt", otherCall.ChkComAppt, ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkComReferral", otherCall.ChkComReferral, ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkComNewMed", otherCall.ChkComNewMed, ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkComAdjust", otherCall.ChkComAdjust, ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkComSendRes", otherCall.ChkComSendRes, ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkComCounsel", otherCall.ChkComCounsel, ParameterDirection.Input));
            parameters.Add(new SmartParam("@chkComOther", otherCall.ChkComOther, ParameterDirection.Input));

            // The action text lands in the txt_actions column with the same number as its
            // checkbox, e.g. the referral text in txt_actions_2.
            if (otherCall.ChkSchedAppt.ToLower() == "y")
            {
                Sql = Sql + ", txt_actions_1=@txtApptWhen ";
                parameters.Add(new SmartParam("@txtApptWhen", otherCall.ApptWhen ?? "", ParameterDirection.Input));
            }
            if (otherCall.ChkReferral.ToLower() == "y")
            {
                Sql = Sql + ", txt_actions_2=@txtSendRef ";
                parameters.Add(new SmartParam("@txtSendRef", otherCall.SendRef ?? "", ParameterDirection.Input));
            }
            if (otherCall.ChkNewMed.ToLower() == "y")
            {
                Sql = Sql + ", txt_actions_3=@txtNewMed ";
                parameters.Add(new SmartParam("@txtNewMed", otherCall.NewMed ?? "", ParameterDirection.Input));
            }
            if (otherCall.ChkAdjustMed.ToLower() == "y")
            {
                Sql = Sql + ", txt_actions_4=@txtAdjustMed ";
                parameters.Add(new SmartParam("@txtAdjustMed", otherCall.AdjustMed ?? "", ParameterDirection.Input));
            }
            if (otherCall.ChkSendResults.ToLower() == "y")
            {
                Sql = Sql + ", txt_actions_5=@txtTestResul ";
                parameters.Add(new SmartParam("@txtTestResul", otherCall.TestResul ?? "", ParameterDirection.Input));
            }
            if (otherCall.ChkCounselPt.ToLower() == "y")
            {
                Sql = Sql + ", txt_actions_6=@txtCounselPt ";
                parameters.Add(new SmartParam("@txtCounselPt", otherCall.CounselPt ?? "", ParameterDirection.Input));
            }
            if (otherCall.ChkOtherAction.ToLower() == "y")
            {
                Sql = Sql + ", txt_actions_7=@txtOther ";
                parameters.Add(new SmartParam("@txtOther", otherCall.OtherAction ?? "", ParameterDirection.Input));
            }

            // The child row in telephoneother_ must already exist; Add creates it for the Other
            // reason.
            String updateSql = "UPDATE telephoneother_ SET " + Sql + " WHERE enc_id=@encId";
            parameters.Add(new SmartParam("@encId", otherCall.EncounterId, ParameterDirection.Input));
            if (dbClient.ExecuteNonQuery(updateSql, parameters.ToArray()) == 1)
            {
                // chk_other_dp marks the other-call part of the header; the status is the one
                // chosen by the user.
                var completeSql = "UPDATE telephone_call_ SET chk_other_dp='y', opt_other_status = @otherCallStatus, modified_by = @modifiedBy, modify_timestamp = { fn NOW() }, modify_timestamp_tz = @modifyTimestampTz "
                                  + " WHERE enc_id = @encId";

                parameters.Clear();
                parameters.Add(new SmartParam("@modifiedBy", Session.UserId, ParameterDirection.Input));
                parameters.Add(new SmartParam("@modifyTimestampTz", encounterDate.ReferenceId, ParameterDirection.Input));
                parameters.Add(new SmartParam("@encId", otherCall.EncounterId, ParameterDirection.Input));
                parameters.Add(new SmartParam("@otherCallStatus", otherCall.ChkOtherCallStatus, ParameterDirection.Input));

                if (dbClient.ExecuteNonQuery(completeSql, parameters.ToArray()) == 1)
                {
                    UpdateTelephoneContact(otherCall.ContactDetails, dbClient);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Builds the other-call summary with the same three triggers per action as
        /// GetMedQuestionComments: newly checked, newly completed, or checked with changed text,
        /// appending " - completed" when the completion flag is "y". The submitted checkboxes must
        /// be non-null.
        /// </summary>
        private String GetOtherCallComments(OtherCall updatedOtherCall, OtherCall otherCall)
        {
            var comments = string.Empty;
            if ((updatedOtherCall.ChkSchedAppt.ToLower() == "y" 
                && ((otherCall.ChkSchedAppt == null) || ((otherCall.ChkSchedAppt != null) && (otherCall.ChkSchedAppt.ToLower() != "y"))))
                || ((updatedOtherCall.ChkComAppt.ToLower() == "y") && ((otherCall.ChkComAppt == null) || ((otherCall.ChkComAppt != null) && (otherCall.ChkComAppt.ToLower() != "y"))))
                || ((updatedOtherCall.ChkSchedAppt.ToLower() == "y") && (updatedOtherCall.ApptWhen != otherCall.ApptWhen)))
            {
                comments = "Schedule appointment: " + updatedOtherCall.ApptWhen;
                if (updatedOtherCall.ChkComAppt.ToLower() == "y")
                {
                    comments += " - completed";
                }
                comments += ". ";
            }
            if ((updatedOtherCall.ChkReferral.ToLower() == "y" 
                && ((otherCall.ChkReferral == null) || ((otherCall.ChkReferral != null) && (otherCall.ChkReferral.ToLower() != "y"))))
                || ((updatedOtherCall.ChkComReferral.ToLower() == "y") && ((otherCall.ChkComReferral == null) || ((otherCall.ChkComReferral != null) && (otherCall.ChkComReferral.ToLower() != "y"))))
                || ((updatedOtherCall.ChkReferral.ToLower() == "y") && (updatedOtherCall.SendRef != otherCall.SendRef)))
            {
                comments += "Send referral: " + updatedOtherCall.SendRef;
                if (updatedOtherCall.ChkComReferral.ToLower() == "y")
                {
                    comments += " - completed";
                }
                comments += ". ";
            }
            if ((updatedOtherCall.ChkNewMed.ToLower() == "y" 
                && ((otherCall.ChkNewMed == null) || ((otherCall.ChkNewMed != null) && (otherCall.ChkNewMed.ToLower() != "y"))))
                || ((updatedOtherCall.ChkComNewMed.ToLower() == "y") && ((otherCall.ChkComNewMed == null) || ((otherCall.ChkComNewMed != null) && (otherCall.ChkComNewMed.ToLower() != "y"))))
                || ((updatedOtherCall.ChkNewMed.ToLower() == "y") && (updatedOtherCall.NewMed != otherCall.NewMed)))
            {
                comments += "Place new medication order: " + updatedOtherCall.NewMed;
                if (updatedOtherCall.ChkComNewMed.ToLower() == "y")
                {
                    comments += " - completed";
                }
                comments += ". ";
            }
            if ((updatedOtherCall.ChkAdjustMed.ToLower() == "y" 
                && ((otherCall.ChkAdjustMed == null) || ((otherCall.ChkAdjustMed != null) && (otherCall.ChkAdjustMed.ToLower() != "y"))))
                || ((updatedOtherCall.ChkComAdjust.ToLower() == "y") && ((otherCall.ChkComAdjust == null) || ((otherCall.ChkComAdjust != null) && (otherCall.ChkComAdjust.ToLower() != "y"))))
                || ((updatedOtherCall.ChkAdjustMed.ToLower() == "y") && (updatedOtherCall.AdjustMed != otherCall.AdjustMed)))
            {
                comments += "Adjust medication: " + updatedOtherCall.AdjustMed;
                if (updatedOtherCall.ChkComAdjust.ToLower() == "y")
                {
                    comments += " - completed";
                }
                comments += ". ";
            }
            if ((updatedOtherCall.ChkSendResults.ToLower() == "y" 
                && ((otherCall.ChkSendResults == null) || ((otherCall.ChkSendResults != null) && (otherCall.ChkSendResults.ToLower() != "y"))))
                || ((updatedOtherCall.ChkComSendRes.ToLower() == "y") && ((otherCall.ChkComSendRes == null) || ((otherCall.ChkComSendRes != null) && (otherCall.ChkComSendRes.ToLower() != "y"))))
                || ((updatedOtherCall.ChkSendResults.ToLower() == "y") && (updatedOtherCall.TestResul != otherCall.TestResul)))
            {
                comments += "Send test result(s): " + updatedOtherCall.TestResul;
                if (updatedOtherCall.ChkComSendRes.ToLower() == "y")
                {
                    comments += " - completed";
                }
                comments += ". ";
            }
            // The counsel-patient sentence is considered only when both stored counsel flags are
            // non-null; with either one null in the snapshot, no counsel line is added, even if
            // the action was just checked.
            if (otherCall.ChkCounselPt != null && otherCall.ChkComCounsel != null)
            {
                if ((updatedOtherCall.ChkCounselPt.ToLower() == "y" 
                    && ((otherCall.ChkCounselPt == null) || ((otherCall.ChkCounselPt != null) && (otherCall.ChkCounselPt.ToLower() != "y"))))
                    || ((updatedOtherCall.ChkComCounsel.ToLower() == "y") && ((otherCall.ChkComCounsel == null) || ((otherCall.ChkComCounsel != null) && (otherCall.ChkComCounsel.ToLower() != "y"))))
                    || ((updatedOtherCall.ChkCounselPt.ToLower() == "y") && (updatedOtherCall.CounselPt != otherCall.CounselPt)))
                {
                    comments += "Counsel patient: " + updatedOtherCall.CounselPt;
                    if (updatedOtherCall.ChkComCounsel.ToLower() == "y")
                    {
                        comments += " - completed";
                    }
                    comments += ". ";
                }
            }
            if ((updatedOtherCall.ChkOtherAction.ToLower() == "y" 
                && ((otherCall.ChkOtherAction == null) || ((otherCall.ChkOtherAction != null) && (otherCall.ChkOtherAction.ToLower() != "y"))))
                || ((updatedOtherCall.ChkComOther.ToLower() == "y") && ((otherCall.ChkComOther == null) || ((otherCall.ChkComOther != null) && (otherCall.ChkComOther.ToLower() != "y"))))
                || ((updatedOtherCall.ChkOtherAction.ToLower() == "y") && (updatedOtherCall.OtherAction != otherCall.OtherAction)))
            {
                comments += "Other: " + updatedOtherCall.OtherAction;
                if (updatedOtherCall.ChkComOther.ToLower() == "y")
                {
                    comments += " - completed";
                }
                comments += ". ";
            }
            // Trailing space removed; an empty string means no summary note.
            return comments.Trim();
        }

        /// <summary>
        /// Cuts a string to at most length characters and leaves shorter ones unchanged. Null,
        /// empty and whitespace-only values are returned as they are, so callers add ?? "" where a
        /// non-null value is needed.
        /// </summary>
        private String TruncateToSize(String value, int length)
        {
            // Whitespace-only text is returned untouched, even if longer than length.
            if (String.IsNullOrWhiteSpace(value))
            {
                return value;
            }
            if (value.Length > length)
            {
                // Removing from index length to the end keeps the first length characters:
                // "abcdefgh" with length 5 becomes "abcde".
                return value.Remove(length, value.Length - length);
            }
            return value;
        }
    }
}
