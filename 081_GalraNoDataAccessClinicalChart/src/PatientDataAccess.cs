/*
 * Reads and creates patient rows in the main database for a single person. Get builds a
 * parameterized SELECT on the patient table, filtered by enterprise, optionally by practice, and
 * by person. It runs the query on a new connection or on the client registered for a transaction
 * id, and returns the rows keyed by practice id. Add first runs ValidateBeforeAdd, which rejects
 * bad requests and fills in missing site, enterprise and practice values. It then settles the
 * enterprise-chart flag from cached preferences, stamps a create time zone, maps the request onto
 * the ng_add_patient stored procedure and turns its output parameters into the resulting person
 * id.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using GalraNo.Contract.ClinicalChart;
using GalraNo.Core;
using GalraNo.Core.Logging;
using GalraNo.Data;
using GalraNo.iFX.Cache;
using GalraNo.iFX.Core;
using GalraNo.iFX.Data;
using GalraNo.iFX.Data.Entity;
using RenvoVo.Server;
using StructureMap;

#endregion

namespace GalraNo.DataAccess.ClinicalChart
{
    /// <summary>
    /// In-process service implementation of IPatientDataAccess. Both operations choose their
    /// database client from the transactionId argument: Guid.Empty means a private short-lived
    /// connection, and any other value means the client that SmartTransactionManager holds for that
    /// transaction.
    /// </summary>
    [IxlaTra]
    [InProcServiceBehavior]
    public class PatientDataAccess : InProcServiceBase, IPatientDataAccess
    {
        /// <summary>
        /// Enterprise and practice filters used only by Get. Get overwrites them from the Session
        /// whenever one is present, so after such a call they keep the session values for later
        /// calls on the same instance.
        /// </summary>
        private string m_enterpriseId = string.Empty;
        private string m_practiceId = string.Empty;

        /// <summary>
        /// Leaves both ids empty, so Get depends on a Session to supply real filter values.
        /// </summary>
        [DefaultConstructor]
        public PatientDataAccess()
        {
        }

        /// <summary>
        /// Seeds the filters for callers without a Session. If a Session is present, Get still
        /// replaces these values with the session's ids.
        /// </summary>
        public PatientDataAccess(string enterpriseId, string practiceId)
        {
            m_enterpriseId = enterpriseId;
            m_practiceId = practiceId;
        }

        /// <summary>
        /// Returns the patient rows for one person, keyed by practice id. With enterpriseChart
        /// false the practice filter limits the result to at most the current practice's row. With
        /// true, every practice row for the person in the enterprise is returned. No match yields
        /// an empty dictionary, and two rows with the same practice id make ToDictionary throw. The
        /// operation does not require an ambient transaction; enlistment is decided only by
        /// transactionId.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public Dictionary<string, Patient> Get(Guid personId, bool enterpriseChart, Guid transactionId)
        {
            // Session values win over the constructor arguments. This keeps the filter tied to the
            // caller's current enterprise and practice.
            if (Session != null)
            {
                m_enterpriseId = Session.EnterpriseId;
                m_practiceId = Session.PracticeId;
            }

            // The thread id in the trace pairs this start entry with the matching "done" entry
            // below when calls run concurrently.
            Logger.Trace("Thread " + Thread.CurrentThread.ManagedThreadId + " Patient DB Start");

            // queryParams
            var queryParams = new List<SmartParam>();
            // The WHERE text holds only fixed column names and placeholders, and every value is
            // bound through SmartParam. For enterpriseChart false the final text is "enterprise_id
            // = @enterpriseId AND practice_id = @practiceId AND person_id = @personId".
            var whereSql    = "enterprise_id = @enterpriseId";
            queryParams.Add(new SmartParam("@enterpriseId", m_enterpriseId, ParameterDirection.Input));

            // Skipping the practice condition widens the search to every practice in the
            // enterprise. The @practiceId parameter is added only together with its placeholder,
            // so the parameter list always matches the SQL.
            if (!enterpriseChart)
            {
                whereSql += " AND practice_id = @practiceId";
                queryParams.Add(new SmartParam("@practiceId", m_practiceId, ParameterDirection.Input));
            }

            // The person condition is appended last and is always present, so each query is
            // limited to one person.
            whereSql += " AND person_id = @personId";
            queryParams.Add(new SmartParam("@personId", personId, ParameterDirection.Input));

            // string.Format only splices in the WHERE clause built above. The column list must
            // stay compatible with the Patient entity that EntityHelper maps the rows onto.
            var selectSql = string.Format(@"SELECT enterprise_id, practice_id, person_id, 
                                                first_office_enc_date, last_office_enc_date, next_office_enc_date, 
                                                pharmacy_code_1_id, pharmacy_code_2_id, default_location_id, privacy_level, 
                                                suppress_billing_ind, no_unresolved_allergies_ind, no_active_medications_ind,
                                                no_active_problems, preferred_provider_id, financial_class, 
                                                site_id, med_rec_nbr, guar_id, guar_type, contact_person_id, 
                                                user_defined1, user_defined2, user_defined3, user_defined4, 
                                                user_defined5, user_defined6, user_defined7, user_defined8, 
                                                print_stmt_ind, last_letter_date, rendering_prov_id, co_managed_ind, 
                                                co_managed_prov_id, mrkt_plan_id, mrkt_source_id, mrkt_source_type, mrkt_comments, 
                                                referring_prov_id, last_print_statement_date, privacy_notice_code_id, 
                                                privacy_notice_issued, privacy_notice_received, nxmd_enrollment, 
                                                privacy_notice_notes, head_of_household_id, outsource_exempt_ind, mrkt_details, 
                                                first_office_enc_date, last_office_enc_date, next_office_enc_date, 
                                                pharmacy_code_1_id, pharmacy_code_2_id,pharmacy_code_mo_id, preferred_provider_id, 
                                                created_by, create_timestamp, modified_by, modify_timestamp, 
                                                create_timestamp_tz, modify_timestamp_tz 
                                                FROM patient 
                                                WHERE {0}", whereSql);

            IEnumerable<Patient> patients;

            // query
            if (transactionId == Guid.Empty)
            {
                // No transaction given: open a private connection with the main database settings.
                // Both the connection and the table are disposed when this block ends.
                using (var client = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
                using (var patientTable = new SmartDataTable(selectSql, client, queryParams.ToArray()))
                {
                    // EntityHelper exposes the rows of the SmartDataTable as Patient objects,
                    // which are later turned into the dictionary.
                    patients = new EntityHelper<Patient>(patientTable);
                }
            }
            else
            {
                // Inside a transaction, the client comes from SmartTransactionManager by id and is
                // not disposed here. The read therefore runs on the same client as the caller's
                // other work in that transaction; only the table is released.
                var client = SmartTransactionManager.GetDatabaseClient(transactionId);
                using (var patientTable = new SmartDataTable(selectSql, client, queryParams.ToArray()))
                {
                    patients = new EntityHelper<Patient>(patientTable);
                }
            }

            // PracticeId is the key because one person can have a patient row in several
            // practices. The key is the only thing separating the rows.
            var patientDictionary = patients.ToDictionary(patient => patient.PracticeId);
            Logger.Trace("Thread " + Thread.CurrentThread.ManagedThreadId + " Patient data access done");
            return patientDictionary;
        }

        /// <summary>
        /// Creates a patient, and a person as well unless AddPatientOnlyInd is set, through
        /// ng_add_patient. It returns the person id the procedure reports when po_result_code is 0.
        /// Any other code yields Guid.Empty without an exception, and po_result_message is not
        /// read, so callers must check for Guid.Empty. Invalid requests throw from
        /// ValidateBeforeAdd before any parameter is built.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public Guid Add(PatientAddRequest patientAddRequest, Guid transactionId)
        {
            // Must run first: it can write SiteId, EnterpriseId and PracticeId into the request,
            // and the parameters built below read those updated values.
            ValidateBeforeAdd(patientAddRequest);

            var resultCode = new SmartParam("po_result_code", DBCommand.DbDataTypes.Integer, ParameterDirection.Output);
            var resultMessage = new SmartParam("po_result_message", DBCommand.DbDataTypes.Varchar, ParameterDirection.Output);
            // InputOutput: an empty PersonId is sent as null so the procedure can supply the id,
            // while a set PersonId passes the existing person in. The value coming back is read
            // after the call to produce the return value.
            var personId = new SmartParam("pio_person_id", patientAddRequest.Person.PersonId == Guid.Empty ? null : patientAddRequest.Person.PersonId.ToString(), typeof(string), ParameterDirection.InputOutput);

            // Also InputOutput, so the procedure may change the medical record number. This method
            // does not read the value it returns.
            var medRecNumber = new SmartParam("pio_med_rec_nbr", patientAddRequest.Patient.MedRecNumber, typeof(string), ParameterDirection.InputOutput);
            // A caller-supplied EnterpriseChartInd is left as is. Otherwise the cached enterprise
            // preference group is used, but only when ApEntChtSetINd is true; its ApEntChtThruInd
            // value then becomes the flag. With no matching group, or that setting false, the flag
            // stays null and is sent to the procedure as null. SingleOrDefault throws if two
            // cached groups share the enterprise id.
            if (!patientAddRequest.EnterpriseChartInd.HasValue)
            {
                var ecp = PreferenceCache.Groups.Enterprise.SingleOrDefault(p => p.EnterpriseId == patientAddRequest.Person.EnterpriseId);
                if (ecp != null && ecp.Preference<bool>(EnterprisePreferenceKey.ApEntChtSetINd) == true)
                {
                    patientAddRequest.EnterpriseChartInd = ecp.Preference<bool>(EnterprisePreferenceKey.ApEntChtThruInd);
                }
            }

            //Since Create timestamp should be set for ADD. hence replacing null with current TimeZone
            using (var db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                // Opens a separate connection only to read the database server's current time, and
                // combines it with Session.TimeZone. Only its ReferenceId is kept, as the
                // create-timestamp time zone. Session must therefore be non-null on every Add.
                var serverDateTimeTz = new ServerDateTime(db.TimeZoneDbHelper, db.TimeZoneDbHelper.ServerNow, Session.TimeZone);
                patientAddRequest.Person.CreateTimestampTimeZone = serverDateTimeTz.ReferenceId;
            }

            // The parameter names must match ng_add_patient's parameters. Values follow fixed
            // conventions: an empty Guid becomes a null string and any other Guid becomes its
            // string form, so a missing RaceId is sent as null. A bool becomes "Y" or "N", so
            // SmokerInd true is sent as "Y". Phones, extensions, zips, dates, SSN and email pass
            // through NGValue formatters. A null UserId falls back to Session.UserId.
            var queryParams = new List<SmartParam>
                {
                    resultCode,
                    resultMessage,
                    new SmartParam("pi_enterprise_id", patientAddRequest.Person.EnterpriseId, ParameterDirection.Input),
                    new SmartParam("pi_practice_id", patientAddRequest.Person.PracticeId, ParameterDirection.Input),
                    personId,
                    new SmartParam("pi_last_name", patientAddRequest.Person.LastName, typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_first_name", patientAddRequest.Person.FirstName, typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_user_id", patientAddRequest.UserId ?? Session.UserId, ParameterDirection.Input),
                    new SmartParam("pi_add_patient_only_ind", (patientAddRequest.AddPatientOnlyInd ? "Y" : "N"), ParameterDirection.Input),
                    new SmartParam("pi_create_timestamp_tz", patientAddRequest.Person.CreateTimestampTimeZone, ParameterDirection.Input),

                    new SmartParam("pi_site_id", patientAddRequest.Person.SiteId, typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_middle_name", patientAddRequest.Person.MiddleName, typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_prior_last_name", patientAddRequest.Person.PriorLastName, typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_address_line_1", patientAddRequest.Person.AddressLine1, typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_address_line_2", patientAddRequest.Person.AddressLine2, typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_city", patientAddRequest.Person.City, typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_state", patientAddRequest.Person.State, typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_zip", patientAddRequest.Person.Zip, typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_country_id", (patientAddRequest.Person.CountryId == Guid.Empty ? (string)null : patientAddRequest.Person.CountryId.ToString()), typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_county_id", (patientAddRequest.Person.CountyId == Guid.Empty ? (string)null : patientAddRequest.Person.CountyId.ToString()), typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_country", patientAddRequest.Person.Country, typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_county", patientAddRequest.Person.County, typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_home_phone", new NGValue(patientAddRequest.Person.HomePhone).GetNGPhone(), typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_sec_address_line_1", patientAddRequest.Person.SecondaryAddressLine1, typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_sec_address_line_2", patientAddRequest.Person.SecondaryAddressLine2, typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_sec_city", patientAddRequest.Person.SecondaryCity, typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_sec_state", patientAddRequest.Person.SecondaryState, typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_sec_zip", new NGValue(patientAddRequest.Person.SecondaryZip).GetNGZip(), typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_sec_country_id", (patientAddRequest.Person.SecondaryCountryId == Guid.Empty ? (string)null : patientAddRequest.Person.SecondaryCountryId.ToString()), typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_sec_county_id", (patientAddRequest.Person.SecondaryCountyId == Guid.Empty ? (string)null : patientAddRequest.Person.SecondaryCountyId.ToString()), typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_sec_country", patientAddRequest.Person.SecondaryCountry, typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_sec_county", patientAddRequest.Person.SecondaryCounty, typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_sec_home_phone", new NGValue(patientAddRequest.Person.SecondaryHomePhone).GetNGPhone(), typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_day_phone", new NGValue(patientAddRequest.Person.DayPhone).GetNGPhone(), typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_day_phone_ext", new NGValue(patientAddRequest.Person.DayPhoneExt).GetNGPhoneExt(), typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_alt_phone", new NGValue(patientAddRequest.Person.AltPhone).GetNGPhone(), typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_alt_phone_desc", patientAddRequest.Person.AltPhoneDescription, typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_alt_phone_ext", new NGValue(patientAddRequest.Person.AltPhoneExt).GetNGPhoneExt(), typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_date_of_birth", new NGValue(patientAddRequest.Person.DateOfBirth).GetNGDate(), typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_sex", patientAddRequest.Person.Sex, typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_ssn", new NGValue(patientAddRequest.Person.Ssn).GetNGSSN(), typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_marital_status", patientAddRequest.Person.MaritalStatus, typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_expired_ind", (patientAddRequest.Person.ExpiredInd ? "Y" : "N"), ParameterDirection.Input),
                    new SmartParam("pi_expired_date", new NGValue(patientAddRequest.Person.ExpiredDate).GetNGDate(), typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_smoker_ind", (patientAddRequest.Person.SmokerInd ? "Y" : "N"), ParameterDirection.Input),
                    new SmartParam("pi_veteran_ind", (patientAddRequest.Person.VeteranInd ? "Y" : "N"), ParameterDirection.Input),
                    new SmartParam("pi_race_id", (patientAddRequest.Person.RaceId == Guid.Empty ? (string)null : patientAddRequest.Person.RaceId.ToString()), typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_language_id", (patientAddRequest.Person.LanguageId == Guid.Empty ? (string)null : patientAddRequest.Person.LanguageId.ToString()), typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_religion_id", (patientAddRequest.Person.ReligionId == Guid.Empty ? (string)null : patientAddRequest.Person.ReligionId.ToString()), typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_church_id", (patientAddRequest.Person.ChurchId == Guid.Empty ? (string)null : patientAddRequest.Person.ChurchId.ToString()), typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_race", patientAddRequest.Person.Race, typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_language", patientAddRequest.Person.Language, typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_religion", patientAddRequest.Person.Religion, typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_church", patientAddRequest.Person.Church, typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_student_status", patientAddRequest.Person.StudentStatus, typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_primarycare_prov_id", (patientAddRequest.Person.PrimaryCareProviderId == Guid.Empty ? (string)null : patientAddRequest.Person.PrimaryCareProviderId.ToString()), typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_primarycare_prov_name", patientAddRequest.Person.PrimaryCareProviderName, typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_image_id", (patientAddRequest.Person.ImageId == Guid.Empty ? (string)null : patientAddRequest.Person.ImageId.ToString()), typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_external_id", patientAddRequest.Person.ExternalId, typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_other_id_number", patientAddRequest.Person.OtherIdNumber, typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_email_address", new NGValue(patientAddRequest.Person.Email).GetNGEmail(), typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_int_home_phone", new NGValue(patientAddRequest.Person.InternationalHomePhone).GetNGPhone(), typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_int_work_phone", new NGValue(patientAddRequest.Person.InternationalWorkPhone).GetNGPhone(), typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_int_zip", new NGValue(patientAddRequest.Person.InternationalZip).GetNGZip(), typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_nickname", patientAddRequest.Person.Nickname, typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_first_office_enc_date", new NGValue(patientAddRequest.Patient.FirstOfficeEncounterDate).GetNGDate(), typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_last_office_enc_date", new NGValue(patientAddRequest.Patient.LastOfficeEncounterDate).GetNGDate(), typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_next_office_enc_date", new NGValue(patientAddRequest.Patient.NextOfficeEncounterDate).GetNGDate(), typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_pharmacy_code_1_id", (patientAddRequest.Patient.PharmacyCode1Id == Guid.Empty ? (string)null : patientAddRequest.Patient.PharmacyCode1Id.ToString()), typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_pharmacy_code_2_id", (patientAddRequest.Patient.PharmacyCode2Id == Guid.Empty ? (string)null : patientAddRequest.Patient.PharmacyCode2Id.ToString()), typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_default_location_id", (patientAddRequest.Patient.DefaultLocationId == Guid.Empty ? (string)null : patientAddRequest.Patient.DefaultLocationId.ToString()), typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_privacy_level", patientAddRequest.Patient.PrivacyLevel, typeof (int), ParameterDirection.Input),
                    new SmartParam("pi_suppress_billing_ind", (patientAddRequest.Patient.SuppressBillingIndicator ? "Y" : "N"), ParameterDirection.Input),
                    new SmartParam("pi_preferred_provider_id", (patientAddRequest.Patient.PreferredProviderId == Guid.Empty ? (string)null : patientAddRequest.Patient.PreferredProviderId.ToString()), typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_financial_class", patientAddRequest.Patient.FinancialClass, typeof (string), ParameterDirection.Input),
                    medRecNumber,
                    new SmartParam("pi_guar_id", (patientAddRequest.Patient.GuarId == Guid.Empty ? (string)null : patientAddRequest.Patient.GuarId.ToString()), typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_guar_type", patientAddRequest.Patient.GuarType, typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_contact_person_id", (patientAddRequest.Patient.ContactPersonId == Guid.Empty ? (string)null : patientAddRequest.Patient.ContactPersonId.ToString()), typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_user_defined1", patientAddRequest.Patient.UserDefined1, typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_user_defined2", patientAddRequest.Patient.UserDefined2, typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_user_defined3", patientAddRequest.Patient.UserDefined3, typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_user_defined4", patientAddRequest.Patient.UserDefined4, typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_print_stmt_ind", (patientAddRequest.Patient.PrintStmtIndicator ? "Y" : "N"), ParameterDirection.Input),
                    new SmartParam("pi_last_letter_date", new NGValue(patientAddRequest.Patient.LastLetterDate).GetNGDate(), typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_rendering_prov_id", (patientAddRequest.Patient.RenderingProvId == Guid.Empty ? (string)null : patientAddRequest.Patient.RenderingProvId.ToString()), typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_co_managed_ind", (patientAddRequest.Patient.CoManagedIndicator ? "Y" : "N"), ParameterDirection.Input),
                    new SmartParam("pi_co_managed_prov_id", (patientAddRequest.Patient.CoManagedProvId == Guid.Empty ? (string)null : patientAddRequest.Patient.CoManagedProvId.ToString()), typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_mrkt_plan_id", (patientAddRequest.Patient.MrktPlanId == Guid.Empty ? (string)null : patientAddRequest.Patient.MrktPlanId.ToString()), typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_mrkt_source_id", (patientAddRequest.Patient.MrktSourceId == Guid.Empty ? (string)null : patientAddRequest.Patient.MrktSourceId.ToString()), typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_mrkt_source_type", patientAddRequest.Patient.MrktSourceType, typeof (int), ParameterDirection.Input),
                    new SmartParam("pi_mrkt_comments", patientAddRequest.Patient.MrktComments, typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_referring_prov_id", (patientAddRequest.Patient.ReferringProvId == Guid.Empty ? (string)null : patientAddRequest.Patient.ReferringProvId.ToString()), typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_last_print_statement_date", new NGValue(patientAddRequest.Patient.LastPrintStatementDate).GetNGDate(), typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_privacy_notice_code_id", (patientAddRequest.Patient.PrivacyNoticeCodeId == Guid.Empty ? (string)null : patientAddRequest.Patient.PrivacyNoticeCodeId.ToString()), typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_privacy_notice_issued", new NGValue(patientAddRequest.Patient.PrivacyNoticeIssued).GetNGDate(), typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_privacy_notice_received", new NGValue(patientAddRequest.Patient.PrivacyNoticeReceived).GetNGDate(), typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_privacy_notice_notes", patientAddRequest.Patient.PrivacyNoticeNotes, typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_uds_homeless_status_id", (patientAddRequest.Person.UdsHomelessStatusId == Guid.Empty ? (string)null : patientAddRequest.Person.UdsHomelessStatusId.ToString()), typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_uds_migrant_wkr_status_id", (patientAddRequest.Person.UdsMigrantWorkerStatusId == Guid.Empty ? (string)null : patientAddRequest.Person.UdsMigrantWorkerStatusId.ToString()), typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_uds_language_barrier_id", (patientAddRequest.Person.UdsLanguageBarrierId == Guid.Empty ? (string)null : patientAddRequest.Person.UdsLanguageBarrierId.ToString()), typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_uds_primary_med_coverage_id", (patientAddRequest.Person.UdsPrimaryMedCoverageId == Guid.Empty ? (string)null : patientAddRequest.Person.UdsPrimaryMedCoverageId.ToString()), typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_home_phone_comment", patientAddRequest.Person.HomePhoneComment, typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_day_phone_comment", patientAddRequest.Person.DayPhoneComment, typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_alt_phone_comment", patientAddRequest.Person.AltPhoneComment, typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_sec_home_phone_comment", patientAddRequest.Person.SecondaryHomePhoneComment, typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_email_address_comment", patientAddRequest.Person.EmailComment, typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_contact_pref_id", (patientAddRequest.Person.ContactPrefId == Guid.Empty ? (string)null : patientAddRequest.Person.ContactPrefId.ToString()), typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_contact_pref_desc", patientAddRequest.Person.ContactPrefDescription, typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_contact_seq", patientAddRequest.Person.ContactSeq, typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_contact_alert_ind", (patientAddRequest.Person.ContactAlertInd ? "Y" : "N"), ParameterDirection.Input),
                    new SmartParam("pi_user_defined5", patientAddRequest.Patient.UserDefined5, typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_user_defined6", patientAddRequest.Patient.UserDefined6, typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_user_defined7", patientAddRequest.Patient.UserDefined7, typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_user_defined8", patientAddRequest.Patient.UserDefined8, typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_uds_pub_hsng_pri_care_id", (patientAddRequest.Person.UdsPubHsngPriCareId == Guid.Empty ? (string)null : patientAddRequest.Person.UdsPubHsngPriCareId.ToString()), typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_uds_school_hlth_ctr_id", (patientAddRequest.Person.UdsSchoolHlthCtrId == Guid.Empty ? (string)null : patientAddRequest.Person.UdsSchoolHlthCtrId.ToString()), typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_self_pay", (patientAddRequest.Person.SelfPayInd ? "Y" : "N"), ParameterDirection.Input),
                    new SmartParam("pi_enterprise_chart_ind", patientAddRequest.EnterpriseChartInd == null ? null : (patientAddRequest.EnterpriseChartInd.GetValueOrDefault() ? "Y" : "N"), typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_uds_race_id", (patientAddRequest.Person.UdsRaceId == Guid.Empty ? (string)null : patientAddRequest.Person.UdsRaceId.ToString()), typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_uds_ethnicity_id", (patientAddRequest.Person.UdsEthnicityId == Guid.Empty ? (string)null : patientAddRequest.Person.UdsEthnicityId.ToString()), typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_uds_tribal_affiliation_id", (patientAddRequest.Person.UdsTribalAffiliationId == Guid.Empty ? (string)null : patientAddRequest.Person.UdsTribalAffiliationId.ToString()), typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_uds_blood_quantum_id", (patientAddRequest.Person.UdsBloodQuantumId == Guid.Empty ? (string)null : patientAddRequest.Person.UdsBloodQuantumId.ToString()), typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_uds_veteran_status", patientAddRequest.Person.UdsVeteranStatus, typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_uds_consent_to_treat", (patientAddRequest.Person.UdsConsentToTreatInd ? "Y" : "N"), ParameterDirection.Input),
                    new SmartParam("pi_community_code_id", (patientAddRequest.Person.CommunityCodeId == Guid.Empty ? (string)null : patientAddRequest.Person.CommunityCodeId.ToString()), typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_head_of_household_id", patientAddRequest.Patient.HeadOfHouseholdId == Guid.Empty ? null : patientAddRequest.Patient.HeadOfHouseholdId.ToString(), typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_uds_ihs_elig_status_id", (patientAddRequest.Person.UdsIhsEligStatusId == Guid.Empty ? (string)null : patientAddRequest.Person.UdsIhsEligStatusId.ToString()), typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_uds_tribal_class_id", (patientAddRequest.Person.UdsTribalClassId == Guid.Empty ? (string)null : patientAddRequest.Person.UdsTribalClassId.ToString()), typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_uds_decendancy_id", (patientAddRequest.Person.UdsDecendancyId == Guid.Empty ? (string)null : patientAddRequest.Person.UdsDecendancyId.ToString()), typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_uds_consent_to_treat_date", new NGValue(patientAddRequest.Person.UdsConsentToTreatDate).GetNGDate(), typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_mothers_maiden_name", patientAddRequest.Person.MothersMaidenName, typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_ethnicity_id", (patientAddRequest.Person.EthnicityId == Guid.Empty ? (string)null : patientAddRequest.Person.EthnicityId.ToString()), typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_primary_dental_prov_id", (patientAddRequest.Person.PrimaryDentalProviderId == Guid.Empty ? (string)null : patientAddRequest.Person.PrimaryDentalProviderId.ToString()), typeof (string), ParameterDirection.Input),
                    new SmartParam("pi_primary_dental_prov_name", patientAddRequest.Person.PrimaryDentalProviderName, typeof (string), ParameterDirection.Input)
                };

            // add
            if (transactionId == Guid.Empty)
            {
                // Without a transaction the procedure runs on its own connection, which is
                // disposed right after. Its work is then not tied to any caller transaction.
                using (var client = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
                {
                    client.ExecuteStoredProcedure("ng_add_patient", queryParams.ToArray());
                }
            }
            else
            {
                // With a transaction the procedure runs on the shared client. Whether it commits
                // is up to whoever manages that transaction, not this method.
                var client = SmartTransactionManager.GetDatabaseClient(transactionId);
                client.ExecuteStoredProcedure("ng_add_patient", queryParams.ToArray());
            }

            // Stays Guid.Empty unless the procedure reports success.
            var addedPersonId = Guid.Empty;
            // After the call both output parameters hold NGValue instances. A code of 0 is the
            // only case treated as success; any non-zero code leaves the result empty.
            if (((NGValue)resultCode.Value).GetInt32() == 0)
            {
                // The person id comes back through the same InputOutput parameter. On success it
                // is the id that was passed in, or the one the procedure supplied when null was
                // sent.
                addedPersonId = new Guid(((NGValue)personId.Value).GetGuid());
            }

            return addedPersonId;
        }

        /// <summary>
        /// Checks run in a fixed order: required objects first, then site, enterprise and practice
        /// defaults followed by their validation, then names, then a database check on whether the
        /// person exists. It throws on the first failure and otherwise mutates the request in
        /// place, so callers see the filled-in defaults.
        /// </summary>
        private void ValidateBeforeAdd(PatientAddRequest patientAddRequest)
        {
            if (patientAddRequest.Person == null)
                throw new ArgumentException("PatientAddRequest.Person is required");
            if (patientAddRequest.Patient == null)
                throw new ArgumentException("PatientAddRequest.Patient is required");
            // Patient-only adds attach to an existing person, so a person id is mandatory in that
            // mode.
            if (patientAddRequest.AddPatientOnlyInd && patientAddRequest.Person.PersonId == Guid.Empty)
                throw new ArgumentException(string.Format(Resources.ExceptionMissingValue, "PatientAddRequest.Person.PersonId"));

            // A missing SiteId is defaulted only when the cache holds exactly one local site. With
            // no local sites it stays empty and fails the check below, and SingleOrDefault throws
            // if there are several.
            if (string.IsNullOrEmpty(patientAddRequest.Person.SiteId))
            {
                var site = ListCache.Lists.LocalSites.SingleOrDefault();
                if (site != null)
                {
                    patientAddRequest.Person.SiteId = site.SiteId;
                }
            }

            // Applies to both supplied and defaulted site ids: a site id is valid only if it is
            // exactly three characters long.
            if (string.IsNullOrEmpty(patientAddRequest.Person.SiteId) || patientAddRequest.Person.SiteId.Length != 3)
                throw new ApplicationException(Resources.InvalidSiteId);

            // Missing enterprise and practice ids are taken from the current Session before being
            // validated.
            if (string.IsNullOrEmpty(patientAddRequest.Person.EnterpriseId))
                patientAddRequest.Person.EnterpriseId = Session.EnterpriseId;

            if (string.IsNullOrEmpty(patientAddRequest.Person.PracticeId))
                patientAddRequest.Person.PracticeId = Session.PracticeId;

            // The enterprise id must exist in the cached enterprise list; an id not in the cache
            // is rejected even if it exists in the database.
            if (string.IsNullOrEmpty(patientAddRequest.Person.EnterpriseId) || !ListCache.Lists.Enterprises.Any(e => e.EnterpriseId == patientAddRequest.Person.EnterpriseId))
                throw new ArgumentException(Resources.InvalidEnterpriseId);

            // The same cache-membership rule applies to the practice id.
            if (string.IsNullOrEmpty(patientAddRequest.Person.PracticeId) || !ListCache.Lists.Practices.Any(p => p.PracticeId == patientAddRequest.Person.PracticeId))
                throw new ArgumentException(Resources.InvalidPracticeId);

            if (string.IsNullOrEmpty(patientAddRequest.Person.FirstName))
                throw new ArgumentException(string.Format(Resources.ExceptionMissingValue, "PatientAddRequest.Person.FirstName"));

            if (string.IsNullOrEmpty(patientAddRequest.Person.LastName))
                throw new ArgumentException(string.Format(Resources.ExceptionMissingValue, "PatientAddRequest.Person.LastName"));

            // The existence check runs only when a PersonId was supplied. With an empty id the
            // procedure is left to supply the person.
            if (patientAddRequest.Person.PersonId != Guid.Empty)
            {
                long personExists;
                // Always uses a new connection on the main database. ValidateBeforeAdd receives no
                // transactionId, so this query never runs on a transaction's client.
                using (var db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
                {
                    // The COUNT result comes back wrapped in NGValue and is read as a 32-bit
                    // integer before being stored in the long.
                    personExists = ((NGValue)db.ExecuteSmartValue("SELECT COUNT(*) FROM person WHERE person_id = @personId",
                        new SmartParam("@personId", patientAddRequest.Person.PersonId))).GetInt32();
                }

                // Patient-only mode needs the person to already exist. A count of 0 throws
                // PersonNotFound.
                if (patientAddRequest.AddPatientOnlyInd)
                {
                    if (personExists <= 0)
                        throw new InvalidOperationException(Resources.PersonNotFound);
                }
                else if (personExists > 0)
                {
                    // A full add with a supplied PersonId must not reuse an existing person. Any
                    // count above 0 throws PersonAlreadyExists.
                    throw new InvalidOperationException(Resources.PersonAlreadyExists);
                }
            }
        }
    }
}
