/*
 * Reads one person row from the main database and writes changes back through the ng_update_person
 * stored procedure. Get checks the newest package version in the version table and picks one of
 * two SELECT statements. It runs that query on a new connection or on a transaction's client,
 * folds the rows into one Person with getPerson, and fills the description fields from the cached
 * master lists. Update first calls ValidateBeforeUpdate, then stamps a server time-zone reference
 * onto the person, builds the procedure's parameters and reports success from the output result
 * code. The only state held between calls is the injected session, which Update uses for the time
 * zone and the default user id.
 */
using GalraNo.Core;
using GalraNo.Data;
using static GalraNo.Data.DBCommand;
using GalraNo.iFX.Cache;
using GalraNo.iFX.Core;
using GalraNo.iFX.Data;
using GalraNo.iFX.Data.Entity;
using GalraNo.Contract.Persons;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using GalraNo.Core.Logging;
using System.ServiceModel;
using System.Threading;
using RenvoVo.Server;
using RenvoVo.Server.SessionManagement;


namespace GalraNo.DataAccess.Persons
{
    /// <summary>
    /// In-process service for IPersonDataAccess. Each call opens its own connections or borrows one
    /// from SmartTransactionManager, so no database state is kept on the instance.
    /// </summary>
    [InProcServiceBehavior]
    [IxlaTra]
    public class PersonDataAccess : InProcServiceBase, IPersonDataAccess
    {
        /// <summary>
        /// Read only by Update: it supplies the time zone for the modify timestamp and the user id
        /// when the caller passes none. Get never touches it.
        /// </summary>
        private readonly Session _session;
        
        /// <summary>
        /// The session is stored without a null check. A null session only surfaces when Update
        /// dereferences it.
        /// </summary>
        public PersonDataAccess(Session session)
        {
            _session = session;
        }
        /// <summary>
        ///  Retrieve a person from the DB.  Selects all fields from the person table.
        /// </summary>
        /// <param name="personId">Key of Person record to retrieve.</param>
        /// <param name="transactionId">Id of the transaction in which to execute query.</param>
        /// <returns>Person with specified person id.</returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public Person Get(Guid personId, Guid transactionId)
        {
            // Tags the trace with the managed thread id so concurrent lookups can be told apart in
            // the log.
            Logger.Trace("Thread " + Thread.CurrentThread.ManagedThreadId + " Person DB Start");
            Person person = null;
            List<SmartParam> parameters = new List<SmartParam>();
            // Base query that reads race and race_id straight from the person table. It stays in
            // use when the main database version is below 5.8.0.0.
            String selectCmd = "SELECT enterprise_id, practice_id, person_id, site_id, person_nbr, other_id_number, last_name, first_name, middle_name, suffix, prefix, degree, prior_last_name, address_line_1, address_line_2, city, state, zip, country, county, country_id, county_id, home_phone, sec_address_line_1, sec_address_line_2, sec_city, sec_state, sec_zip, sec_country_id, sec_county_id, sec_country, sec_county, sec_home_phone, day_phone, day_phone_ext, alt_phone, alt_phone_desc, alt_phone_ext, date_of_birth, sex, ssn, marital_status, expired_ind, expired_date, smoker_ind, veteran_ind, race_id, language_id, religion_id, church_id, race, language, religion, church, student_status, primarycare_prov_id, primarycare_prov_name, image_id, external_id, email_address, int_home_phone, int_work_phone, int_zip, created_by, create_timestamp, modified_by, modify_timestamp, row_timestamp, nickname, uds_homeless_status_id, uds_migrant_worker_status_id, uds_language_barrier_id, uds_primary_med_coverage_id, note, contact_seq, home_phone_comment, day_phone_comment, alt_phone_comment, sec_home_phone_comment, email_address_comment, contact_pref_id, contact_pref_desc, contact_alert_ind, uds_pub_hsng_pri_care_id, uds_school_hlth_ctr_id, self_pay_ind, uds_race_id, uds_ethnicity_id, uds_tribal_affiliation_id, uds_blood_quantum_id, uds_veteran_status, uds_consent_to_treat_ind, community_code_old, create_timestamp_tz, modify_timestamp_tz, mothers_maiden_name, uds_ihs_elig_status_id, uds_tribal_class_id, uds_decendancy_id, uds_consent_to_treat_date, community_code_id, ethnicity, ethnicity_id, cell_phone, cell_phone_comment " +
                             " , primary_dental_prov_id, primary_dental_prov_name " +
                             " FROM person WHERE person_id = @personId";
            //Support for multiple race
            String maindbversion = "0.0.0.0";
            using (DatabaseClient maindbclient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                // Takes the newest non-deleted version row for product 'PKG', ordered by
                // create_timestamp. TOP 1 is SQL Server syntax.
                using (SmartDataTable dt = new SmartDataTable(@"Select TOP 1 version from version where product_id = 'PKG' and delete_ind = 'N' order by create_timestamp desc", maindbclient))
                {
                    if (dt.Count > 0)
                    {
                        // Reads the first column of the first row as a string. Its format decides
                        // whether the parse below succeeds.
                        maindbversion = ((NGValue)dt[0][0]).GetString();
                    }
                }
            }
            // System.Version throws ArgumentException when the string has fewer than two
            // components, and FormatException when a part is not numeric. Either error escapes Get
            // before the person query runs.
            Version maindVersion = new Version(maindbversion);

            if (maindVersion.CompareTo(new Version("5.8.0.0")) >= 0)
            {
                // The LEFT JOIN returns one row per person_race_xref row. A person with three
                // races yields three otherwise identical rows, and getPerson collects their
                // race_id values. race_item_id is aliased to race_id so it fills the same RaceId
                // property as the base query. Columns present in both tables are qualified with
                // person. to avoid ambiguity.
                selectCmd = "SELECT enterprise_id, practice_id, person.person_id, site_id, person_nbr, other_id_number, last_name, first_name, middle_name, suffix, prefix, degree, prior_last_name, address_line_1, address_line_2, city, state, zip, country, county, country_id, county_id, home_phone, sec_address_line_1, sec_address_line_2, sec_city, sec_state, sec_zip, sec_country_id, sec_county_id, sec_country, sec_county, sec_home_phone, day_phone, day_phone_ext, alt_phone, alt_phone_desc, alt_phone_ext, date_of_birth, sex, ssn, marital_status, expired_ind, expired_date, smoker_ind, veteran_ind, race_item_id as race_id, language_id, religion_id, church_id, xref.race, language, religion, church, student_status, primarycare_prov_id, primarycare_prov_name, image_id, external_id, email_address, int_home_phone, int_work_phone, int_zip, person.created_by, person.create_timestamp, person.modified_by, person.modify_timestamp, person.row_timestamp, nickname, uds_homeless_status_id, uds_migrant_worker_status_id, uds_language_barrier_id, uds_primary_med_coverage_id, note, contact_seq, home_phone_comment, day_phone_comment, alt_phone_comment, sec_home_phone_comment, email_address_comment, contact_pref_id, contact_pref_desc, contact_alert_ind, uds_pub_hsng_pri_care_id, uds_school_hlth_ctr_id, self_pay_ind, uds_race_id, uds_ethnicity_id, uds_tribal_affiliation_id, uds_blood_quantum_id, uds_veteran_status, uds_consent_to_treat_ind, community_code_old, create_timestamp_tz, modify_timestamp_tz, mothers_maiden_name, uds_ihs_elig_status_id, uds_tribal_class_id, uds_decendancy_id, uds_consent_to_treat_date, community_code_id, ethnicity, ethnicity_id, cell_phone, cell_phone_comment " +
                             " , primary_dental_prov_id, primary_dental_prov_name " +
                             " FROM person LEFT JOIN person_race_xref xref ON person.person_id = xref.person_id WHERE person.person_id = @personId";
            }

            // Both query variants use the same @personId parameter, so it is bound once after the
            // query text is chosen.
            parameters.Add(new SmartParam("@personId", personId, ParameterDirection.Input));
            // Guid.Empty means there is no caller transaction. A fresh connection is opened and
            // disposed around the read.
            if (transactionId == Guid.Empty)
            {
                using (DatabaseClient client = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
                {
                    using (SmartDataTable dt = new SmartDataTable(selectCmd, client, parameters.ToArray()))
                    {
                        // getPerson receives every returned row, not just the first, so the join's
                        // extra rows can be turned into the race list.
                        person = getPerson(new EntityHelper<Person>(dt), maindVersion);
                    }
                }
            }
            else
            {
                // This client belongs to the transaction identified by transactionId. It is not
                // disposed here, so the transaction stays usable for later calls.
                DatabaseClient client = SmartTransactionManager.GetDatabaseClient(transactionId);
                using (SmartDataTable dt = new SmartDataTable(selectCmd, client, parameters.ToArray()))
                {
                    person = getPerson(new EntityHelper<Person>(dt), maindVersion);
                }
            }

            // getPerson returns null only when the query matched no row. In that case no cache
            // lookups are attempted.
            if (person == null)
                return null;

            // The database values for Ethnicity and Language are replaced by descriptions from the
            // cached master lists, matched on both item id and list type name. SingleOrDefault
            // gives null when no cached item matches. It throws InvalidOperationException if two
            // cached items share that id and type.
            person.Ethnicity = ListCache.Lists.MasterLists.Where(p => person.EthnicityId == p.MasterListItemId && p.MasterListType == MasterLists.mstr_list_types.Ethnicity.ToString()).Select(p => p.MasterListsItemDescription).SingleOrDefault();
            person.Language = ListCache.Lists.MasterLists.Where(p => person.LanguageId == p.MasterListItemId && p.MasterListType == MasterLists.mstr_list_types.Language.ToString()).Select(p => p.MasterListsItemDescription).SingleOrDefault();
            //Multiple Race Display
            if (person.MultipleRaceId != null)
            {
                IList<string> RaceNames = new List<string>();
                // Each race id is looked up the same way as ethnicity. For ids A and B with
                // descriptions "X" and "Y", Race becomes "X,Y". An id missing from the cache
                // contributes null, which string.Join renders as nothing, giving "X,".
                foreach (Guid GUID in person.MultipleRaceId)
                    RaceNames.Add(ListCache.Lists.MasterLists.Where(p => GUID == p.MasterListItemId && p.MasterListType == MasterLists.mstr_list_types.Race.ToString()).Select(p => p.MasterListsItemDescription).SingleOrDefault());
                person.Race = string.Join(",", RaceNames.ToArray());

            }
            else
                person.Race = string.Empty;
            // Religion is resolved from the cache like Ethnicity. Church is left as it was read
            // from the row.
            person.Religion = ListCache.Lists.MasterLists.Where(p => person.ReligionId == p.MasterListItemId && p.MasterListType == MasterLists.mstr_list_types.Religion.ToString()).Select(p => p.MasterListsItemDescription).SingleOrDefault();

            return person;
        }

        /// <summary>
        /// Method to update the attributes of a Person record in backend.
        /// </summary>
        /// <param name="person">Person with data in it to store.</param>
        /// <param name="userId">User id of the user which is updating the record (this is used if logged in user is updating some other person).</param>
        /// <param name="transactionId">Id of the transaction in which to execute query.</param>
        /// <returns>True if successful.</returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public bool Update(Person person, int? userId, Guid transactionId)
        {
            // Runs before any parameter is built. It throws on a null person, an empty PersonId or
            // a PersonId not present in the person table, so no update is attempted in those
            // cases.
            ValidateBeforeUpdate(person);

            // Output parameters are read after the procedure runs. Only the result code decides
            // the return value, and the message is never surfaced.
            SmartParam resultCode = new SmartParam("po_result_code", DbDataTypes.Int32, ParameterDirection.Output);
            SmartParam resultMessage = new SmartParam("po_result_message", DbDataTypes.String, ParameterDirection.Output);
            // enterprise_chart_ind stays null unless the enterprise's preferences exist and
            // UpdatePatinet is true; then it takes the PatinetPreferred value. SingleOrDefault
            // throws if more than one preference group has the person's EnterpriseId.
            bool? enterprise_chart_ind = null;
            EnterprisePreference enterprisePreference = PreferenceCache.Groups.Enterprise.SingleOrDefault(p => p.EnterpriseId == person.EnterpriseId);
            if (enterprisePreference != null)
            {
                if (enterprisePreference.Preference<bool>(EnterprisePreferenceKey.UpdatePatinet) == true)
                    enterprise_chart_ind = enterprisePreference.Preference<bool>(EnterprisePreferenceKey.PatinetPreferred);
            }
            // A connection is opened only to read the database server's current time. It is
            // combined with the session time zone, and the resulting ReferenceId is written onto
            // the caller's Person object before being sent as pi_modify_timestamp_tz.
            using (DatabaseClient client = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                ServerDateTime sdt = new ServerDateTime(client.TimeZoneDbHelper, client.TimeZoneDbHelper.ServerNow, _session.TimeZone);
                person.ModifyTimestampTimeZone = sdt.ReferenceId;
            }
            // The two output parameters come first, followed by the inputs. Guid ids equal to
            // Guid.Empty are sent as null, and other ids as their string form. Boolean flags
            // become "Y" or "N". Phone, zip, date, SSN and email values go through NGValue
            // formatters. pi_user_id falls back to the session user when userId is null.
            List<SmartParam> parameters = new List<SmartParam>
            {
                resultCode,resultMessage,
                new SmartParam("pi_person_id", person.PersonId),
                new SmartParam("pi_user_id", userId ?? _session.User.UserId, ParameterDirection.Input),
                new SmartParam("pi_modify_timestamp_tz", person.ModifyTimestampTimeZone),
                new SmartParam("pi_last_name", person.LastName, typeof(string), ParameterDirection.Input),
                new SmartParam("pi_first_name", person.FirstName, typeof(string), ParameterDirection.Input),
                new SmartParam("pi_middle_name", person.MiddleName, typeof(string), ParameterDirection.Input),
                new SmartParam("pi_prior_last_name", person.PriorLastName, typeof(string), ParameterDirection.Input),
                new SmartParam("pi_address_line_1", person.AddressLine1, typeof(string), ParameterDirection.Input),
                new SmartParam("pi_address_line_2", person.AddressLine2, typeof(string), ParameterDirection.Input),
                new SmartParam("pi_city", person.City, typeof(string), ParameterDirection.Input),
                new SmartParam("pi_state", person.State, typeof(string), ParameterDirection.Input),
                new SmartParam("pi_zip", person.Zip, typeof(string), ParameterDirection.Input),
                new SmartParam("pi_country_id", person.CountryId== Guid.Empty ? null : person.CountryId.ToString(), typeof(string), ParameterDirection.Input),
                new SmartParam("pi_county_id", person.CountyId== Guid.Empty ? null : person.CountyId.ToString(), typeof(string), ParameterDirection.Input),
                new SmartParam("pi_country", person.Country, typeof(string), ParameterDirection.Input),
                new SmartParam("pi_county", person.County, typeof(string), ParameterDirection.Input),
                new SmartParam("pi_home_phone", new NGValue(person.HomePhone).GetNGPhone(), typeof(string), ParameterDirection.Input),
                new SmartParam("pi_sec_address_line_1", person.SecondaryAddressLine1, typeof(string), ParameterDirection.Input),
                new SmartParam("pi_sec_address_line_2", person.SecondaryAddressLine2, typeof(string), ParameterDirection.Input),
                new SmartParam("pi_sec_city", person.SecondaryCity, typeof(string), ParameterDirection.Input),
                new SmartParam("pi_sec_state", person.SecondaryState, typeof(string), ParameterDirection.Input),
                new SmartParam("pi_sec_zip", new NGValue(person.SecondaryZip).GetNGZip(), typeof(string), ParameterDirection.Input),
                new SmartParam("pi_sec_country_id", person.SecondaryCountryId== Guid.Empty ? null : person.SecondaryCountryId.ToString(), typeof(string), ParameterDirection.Input),
                new SmartParam("pi_sec_county_id", person.SecondaryCountyId== Guid.Empty ? null : person.SecondaryCountyId.ToString(), typeof(string), ParameterDirection.Input),
                new SmartParam("pi_sec_country", person.SecondaryCountry, typeof(string), ParameterDirection.Input),
                new SmartParam("pi_sec_county", person.SecondaryCounty, typeof(string), ParameterDirection.Input),
                new SmartParam("pi_sec_home_phone", new NGValue(person.SecondaryHomePhone).GetNGPhone(), typeof(string), ParameterDirection.Input),
                new SmartParam("pi_day_phone", new NGValue(person.DayPhone).GetNGPhone(), typeof(string), ParameterDirection.Input),
                new SmartParam("pi_day_phone_ext", new NGValue(person.DayPhoneExt).GetNGPhoneExt(), typeof(string), ParameterDirection.Input),
                new SmartParam("pi_alt_phone", new NGValue(person.AltPhone).GetNGPhone(), typeof(string), ParameterDirection.Input),
                new SmartParam("pi_alt_phone_desc", person.AltPhoneDescription, typeof(string), ParameterDirection.Input),
                new SmartParam("pi_alt_phone_ext", new NGValue(person.AltPhoneExt).GetNGPhoneExt(), typeof(string), ParameterDirection.Input),
                new SmartParam("pi_date_of_birth", new NGValue(person.DateOfBirth).GetNGDate(), typeof(string), ParameterDirection.Input),
                new SmartParam("pi_sex", person.Sex, typeof(string), ParameterDirection.Input),
                new SmartParam("pi_ssn", new NGValue(person.Ssn).GetNGSSN(), typeof(string), ParameterDirection.Input),
                new SmartParam("pi_marital_status", person.MaritalStatus, typeof(string), ParameterDirection.Input),
                new SmartParam("pi_expired_ind", person.ExpiredInd ? "Y" : "N", ParameterDirection.Input),
                new SmartParam("pi_expired_date", new NGValue(person.ExpiredDate).GetNGDate(), typeof(string), ParameterDirection.Input),
                new SmartParam("pi_smoker_ind", person.SmokerInd ? "Y" : "N", ParameterDirection.Input),
                new SmartParam("pi_veteran_ind", person.VeteranInd ? "Y" : "N", ParameterDirection.Input),
                new SmartParam("pi_race_id", person.RaceId== Guid.Empty ? null : person.RaceId.ToString(), typeof(string), ParameterDirection.Input),
                new SmartParam("pi_language_id", person.LanguageId== Guid.Empty ? null : person.LanguageId.ToString(), typeof(string), ParameterDirection.Input),
                new SmartParam("pi_religion_id", person.ReligionId== Guid.Empty ? null : person.ReligionId.ToString(), typeof(string), ParameterDirection.Input),
                new SmartParam("pi_church_id", person.ChurchId== Guid.Empty ? null : person.ChurchId.ToString(), typeof(string), ParameterDirection.Input),
                new SmartParam("pi_race", person.Race, typeof(string), ParameterDirection.Input),
                new SmartParam("pi_language",person.Language, typeof(string),ParameterDirection.Input),
                new SmartParam("pi_religion", person.Religion, typeof(string), ParameterDirection.Input),
                new SmartParam("pi_church", person.Church, typeof(string), ParameterDirection.Input),
                new SmartParam("pi_student_status", person.StudentStatus, typeof(string), ParameterDirection.Input),
                new SmartParam("pi_primarycare_prov_id", person.PrimaryCareProviderId== Guid.Empty ? null : person.PrimaryCareProviderId.ToString(), typeof(string), ParameterDirection.Input),
                new SmartParam("pi_primarycare_prov_name", person.PrimaryCareProviderName, typeof(string), ParameterDirection.Input),
                new SmartParam("pi_image_id", person.ImageId== Guid.Empty ? null : person.ImageId.ToString(), typeof(string), ParameterDirection.Input),
                new SmartParam("pi_external_id", person.ExternalId, typeof(string), ParameterDirection.Input),
                new SmartParam("pi_other_id_number", person.OtherIdNumber, typeof(string), ParameterDirection.Input),
                new SmartParam("pi_email_address", new NGValue(person.Email).GetNGEmail(), typeof(string), ParameterDirection.Input),
                new SmartParam("pi_int_home_phone", new NGValue(person.InternationalHomePhone).GetNGPhone(), typeof(string), ParameterDirection.Input),
                new SmartParam("pi_int_work_phone", new NGValue(person.InternationalWorkPhone).GetNGPhone(), typeof(string), ParameterDirection.Input),
                new SmartParam("pi_int_zip", new NGValue(person.InternationalZip).GetNGZip(), typeof(string), ParameterDirection.Input),
                new SmartParam("pi_nickname", person.Nickname, typeof(string), ParameterDirection.Input),
                new SmartParam("pi_home_phone_comment", person.HomePhoneComment, typeof(string), ParameterDirection.Input),
                new SmartParam("pi_day_phone_comment", person.DayPhoneComment, typeof(string), ParameterDirection.Input),
                new SmartParam("pi_alt_phone_comment", person.AltPhoneComment, typeof(string), ParameterDirection.Input),
                new SmartParam("pi_sec_home_phone_comment", person.SecondaryHomePhoneComment, typeof(string), ParameterDirection.Input),
                new SmartParam("pi_email_address_comment", person.EmailComment, typeof(string), ParameterDirection.Input),
                new SmartParam("pi_contact_pref_id", person.ContactPrefId == Guid.Empty ? null : person.ContactPrefId.ToString(), typeof(string), ParameterDirection.Input),
                new SmartParam("pi_contact_pref_desc", person.ContactPrefDescription, typeof(string), ParameterDirection.Input),
                new SmartParam("pi_contact_seq", person.ContactSeq, typeof(string), ParameterDirection.Input),
                new SmartParam("pi_contact_alert_ind", person.ContactAlertInd ? "Y" : "N", ParameterDirection.Input),
                new SmartParam("pi_enterprise_id", person.EnterpriseId),
                new SmartParam("pi_enterprise_chart_ind", enterprise_chart_ind == null ? null : ((bool)enterprise_chart_ind == true ? "Y" : "N"), typeof(string), ParameterDirection.Input),
                new SmartParam("pi_community_code_id", person.CommunityCodeId== Guid.Empty ? null : person.CommunityCodeId.ToString(), typeof(string), ParameterDirection.Input),
                new SmartParam("pi_mothers_maiden_name", person.MothersMaidenName, typeof(string), ParameterDirection.Input),
                new SmartParam("pi_ethnicity", person.Ethnicity, typeof(string), ParameterDirection.Input),
                new SmartParam("pi_ethnicity_id", person.EthnicityId== Guid.Empty ? null : person.EthnicityId.ToString(), typeof(string), ParameterDirection.Input),
                new SmartParam("pi_primary_dental_prov_id", person.PrimaryDentalProviderId== Guid.Empty ? null : person.PrimaryDentalProviderId.ToString(), typeof(string), ParameterDirection.Input),
                new SmartParam("pi_primary_dental_prov_name", person.PrimaryDentalProviderName, typeof(string), ParameterDirection.Input),
                new SmartParam("pi_cell_phone", new NGValue(person.CellPhone).GetNGPhone(), typeof(string), ParameterDirection.Input),
                new SmartParam("pi_cell_phone_comment", person.CellPhoneComment, typeof(string), ParameterDirection.Input)
            };
            // Same connection choice as Get: a new disposed connection without a transaction,
            // otherwise the transaction's client.
            if (transactionId == Guid.Empty)
            {
                using (DatabaseClient client = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
                {
                    client.ExecuteStoredProcedure("ng_update_person", parameters.ToArray());
                }
            }
            else
            {
                // The transaction client is left open so the procedure's changes commit or roll
                // back with the rest of the transaction.
                DatabaseClient client = SmartTransactionManager.GetDatabaseClient(transactionId);
                client.ExecuteStoredProcedure("ng_update_person", parameters.ToArray());
            }
            // The output value is cast to NGValue after execution. Result code 0 returns true; any
            // other code returns false, and the reason in po_result_message is dropped.
            return ((NGValue)resultCode.Value).GetInt32() == 0;
        }


        /// <summary>
        /// Ensure that the specified person is valid to be updated in the DB.
        /// </summary>
        /// <param name="person">Person to validate.</param>
        private static void ValidateBeforeUpdate(Person person)
        {
            // A null person is reported as ArgumentException with a fixed message rather than a
            // resource string.
            if (person == null)
            {
                throw new ArgumentException("Person is required");
            }

            // An empty key is rejected before any database round trip.
            if (person.PersonId == Guid.Empty)
            {
                throw new ArgumentException(string.Format(Resources.ExceptionMissingValue, "PersonId"));
            }

            bool exists;
            // COUNT(*) always returns one row, so the scalar read below has a value even when the
            // person is absent.
            const string selectCmd = @"SELECT COUNT(*) FROM person WHERE person_id = @personId";
            // The existence check opens its own connection outside any caller transaction.
            using (DatabaseClient client = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                exists = ((NGValue)client.ExecuteSmartValue(selectCmd, new SmartParam("@personId", person.PersonId))).GetInt32() > 0;
            }

            // A missing person raises InvalidOperationException with the resource message, which
            // Update lets propagate to its caller.
            if (!exists)
            {
                throw new InvalidOperationException(Resources.PersonNotFound);
            }
        }
        /// <summary>
        /// Collapses the query result into one Person. All scalar fields come from the first row,
        /// and RaceId from every row is gathered into MultipleRaceId. For rows with race ids A,
        /// Guid.Empty and B, the list becomes [A, B]; a person with no xref rows gets an empty
        /// list.
        /// </summary>
        private Person getPerson(EntityHelper<Person> person, Version maindbversion)
        {
            // DefaultIfEmpty().First() returns null instead of throwing when the query produced no
            // rows.
            Person p = person.DefaultIfEmpty().First();
            if (p == null)
                return null;
            // Support for multiple race
            IList<Guid> guidList = new List<Guid>();
            // The helper is enumerated a second time here, so it must yield the same rows on each
            // pass.
            foreach (Person item in person)
            {
                // Guid.Empty, which a LEFT JOIN row without a race yields, is skipped so it never
                // reaches the master list lookup.
                if (item.RaceId != Guid.Empty)
                    guidList.Add(item.RaceId);
            }
            // Set on every returned person, so Get can build the Race text without a null check on
            // this path.
            p.MultipleRaceId = guidList;

            return p;
        }
    }
}
