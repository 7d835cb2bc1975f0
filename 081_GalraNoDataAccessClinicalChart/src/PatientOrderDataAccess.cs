/*
 * Reads a patient's orders from the main database and returns them keyed by order number. Get
 * first settles the enterprise and practice IDs, taking them from the session when one exists and
 * otherwise from the constructor. It then runs either the practice-scoped query or the
 * enterprise-wide one and passes the open reader to GetOrders. GetOrders looks up every column
 * ordinal once, maps each row to a PatientOrder, fills defaults, leaves fields unset where a
 * column is NULL, and closes the reader. The two ID fields are instance state that Get may
 * overwrite, so one call can change what later calls on the same object bind.
 */
using System;
using System.Data;
using System.Collections.Generic;
using RenvoVo.Server;
using StructureMap;

using GalraNo.Data;
using GalraNo.iFX.Core;

using GalraNo.Contract.ClinicalChart;
using GalraNo.Contract.Orders;
using GalraNo.Core;

namespace GalraNo.DataAccess.ClinicalChart
{
    [IxlaTra, InProcServiceBehavior]
    public class PatientOrderDataAccess : InProcServiceBase, IPatientOrderCrud, IPatientOrderGet
    {
        /// <summary>
        /// Practice-scoped select that keeps only rows whose delete_ind is 'N', newest first. The
        /// LEFT JOINs keep orders that have no schedule, provider, location or sign-off user; those
        /// columns then come back NULL. GetOrders looks up every listed column by name, including
        /// the four order_schedule ones, so dropping one from this list makes GetOrdinal throw.
        /// </summary>
        private static string GetOrdersByPersonIDSql = @"SELECT o.order_num, o.enc_id, o.person_id, o.ufo_num, 
			o.delete_ind, o.generated_by, o.order_type, o.test_location, o.ordering_provider, o.enc_timestamp, 
			p.description, o.sign_off_date, l.location_name, o.test_status, o.ngn_status, o.test_desc, o.lab_id, 
			o.ng_order_ind, o.create_timestamp, o.modify_timestamp, o.sign_off_date_tz, o.create_timestamp_tz, 
			o.modify_timestamp_tz, o.created_by, o.modified_by, o.signoff_comments_ind, o.documents_ind,
			o.enc_timestamp_tz, u.last_name, u.first_name, u.mi, o.intrf_msg, o.practice_id, o.enterprise_id, o.enterprise_id, 
            os.future_ind, os.nextdue_date, os.stop_date, os.stop_reason 
			FROM lab_nor o 
            LEFT JOIN order_schedule os ON os.order_id = o.order_num 
            LEFT JOIN provider_mstr p ON o.ordering_provider = p.provider_id 
            LEFT JOIN location_mstr l ON o.test_location = l.location_id 
            LEFT JOIN user_mstr u ON o.sign_off_person = u.user_id 
            WHERE o.enterprise_id = @enterpriseID AND o.practice_id = @practiceID AND o.person_id = @personID AND o.delete_ind = 'N' 
            ORDER BY o.create_timestamp DESC";

        /// <summary>
        /// Enterprise-wide select without the order_schedule join, so its result has no future_ind,
        /// nextdue_date, stop_date or stop_reason columns, which GetOrders looks up by name.
        /// </summary>
        private static string GetEnterpriseOrdersByPersonSql = @"SELECT o.order_num, o.enc_id, o.person_id, 
			o.ufo_num, o.delete_ind, o.generated_by, o.order_type, o.test_location, o.ordering_provider, 
			o.enc_timestamp, p.description, o.sign_off_date, l.location_name, o.test_status, o.ngn_status, 
			o.test_desc, o.lab_id, o.ng_order_ind, o.create_timestamp, o.modify_timestamp, o.sign_off_date_tz, 
			o.create_timestamp_tz, o.modify_timestamp_tz, o.created_by, o.modified_by, o.signoff_comments_ind, 
			o.documents_ind, o.enc_timestamp_tz, u.last_name, u.first_name, u.mi, o.intrf_msg, o.practice_id, o.enterprise_id 
            FROM lab_nor o 
            LEFT JOIN provider_mstr p ON o.ordering_provider = p.provider_id 
            LEFT JOIN location_mstr l ON o.test_location = l.location_id 
            LEFT JOIN user_mstr u ON o.sign_off_person = u.user_id 
			WHERE o.enterprise_id = @enterpriseID AND o.person_id = @personID AND o.delete_ind = 'N' 
			ORDER BY o.create_timestamp DESC";

        /// <summary>
        /// Filters by enterprise and person, with no practice condition; Get uses it for the
        /// enterprise-wide chart.
        /// </summary>
        private const string GetAllOrdersByPersonSql = @"SELECT o.order_num, o.enc_id, o.person_id, o.ufo_num, o.delete_ind, o.generated_by, o.order_type, o.test_location, o.ordering_provider, o.enc_timestamp, p.description, o.sign_off_date, l.location_name, o.test_status, o.ngn_status, o.test_desc, o.lab_id, o.ng_order_ind, o.create_timestamp, o.modify_timestamp, o.sign_off_date_tz, o.create_timestamp_tz, o.modify_timestamp_tz, o.created_by, o.modified_by, o.signoff_comments_ind, o.documents_ind, o.enc_timestamp_tz, u.last_name, u.first_name, u.mi, o.intrf_msg, o.practice_id, o.enterprise_id, os.future_ind, os.nextdue_date, os.stop_date, os.stop_reason FROM lab_nor o LEFT JOIN order_schedule os ON os.order_id = o.order_num LEFT JOIN provider_mstr p ON o.ordering_provider = p.provider_id LEFT JOIN location_mstr l ON o.test_location = l.location_id LEFT JOIN user_mstr u ON o.sign_off_person = u.user_id WHERE o.enterprise_id = @enterpriseID AND o.person_id = @personID AND o.delete_ind = 'N' ORDER BY o.create_timestamp DESC";
        
        /// <summary>
        /// Enterprise and practice IDs bound as query parameters; empty strings until the
        /// two-argument constructor or a session in Get sets them.
        /// </summary>
        private string m_enterpriseId = string.Empty;
        private string m_practiceId = string.Empty;

        /// <summary>
        /// Leaves both IDs empty, so a Get call without a session binds empty strings for them.
        /// </summary>
        [DefaultConstructor]
        public PatientOrderDataAccess() { }

        /// <summary>
        /// Optional convenience entry-point constructor to obtain patient orders
        /// Sets required enterprise and practice for which orders are being queried.
        /// </summary>
        /// <param name="enterpriseId">GUID for the enterprise associated with this request.</param>
        /// <param name="practiceId">GUID for the practice associated with this request.</param>
        public PatientOrderDataAccess(string enterpriseId, string practiceId)
        {
            m_enterpriseId = enterpriseId;
            m_practiceId = practiceId;
        }

        #region IPatientOrderGet Members

        /// <summary>
        /// Returns orders keyed by order number. With enterpriseChart true, orders from every
        /// practice of the enterprise are included and the stored practice ID is ignored.
        /// </summary>
        public Dictionary<Guid, PatientOrder> Get(Guid personId, Boolean enterpriseChart)
        {
            // if a Session Information object is available, use its values (overriding any values set by the single boundary method caller). 
            if (Session != null)
            {
                // Overwrites the fields rather than local copies, so these session values stay on
                // the instance for any later call.
                m_enterpriseId = Session.EnterpriseId;
                m_practiceId = Session.PracticeId;
            }
            IEnumerable<PatientOrder> patientOrders = null;

            // All three parameters are always built, but the enterprise path binds only the
            // enterprise and person parameters.
            var pPersonId = new SmartParam("@personID", personId);
            var pEnterpriseId = new SmartParam("@enterpriseID", m_enterpriseId);
            var pPracticeId = new SmartParam("@practiceID", m_practiceId);

            // The client is disposed after the branch runs; this is safe because GetOrders has
            // already read every row into a list before returning.
            using (var client = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                if (enterpriseChart)
                {
                    // The enterprise path binds only enterprise and person, so orders from every
                    // practice of the enterprise match; pPracticeId is built but not bound here.
                    using (var command = client.CreateDBCommand(GetAllOrdersByPersonSql, pEnterpriseId, pPersonId))
                    {
                        // GetOrders closes the reader in its own finally block, before this using
                        // block disposes the command.
                        patientOrders = GetOrders(client, command.ExecuteReader());
                    }
                }
                else
                {
                    // Parameters are bound by name, so the order given here does not have to
                    // follow their order in the SQL text.
                    using (var command = client.CreateDBCommand(GetOrdersByPersonIDSql, pEnterpriseId, pPracticeId, pPersonId))
                    {
                        patientOrders = GetOrders(client, command.ExecuteReader());
                    }
                }
            }
            // Dictionary.Add throws ArgumentException on a repeated order number. That happens,
            // for example, when the order_schedule join matches two schedule rows for one order
            // and the same order_num comes back twice.
            Dictionary<Guid, PatientOrder> dict = new Dictionary<Guid, PatientOrder>();

            foreach (PatientOrder po in patientOrders)
			{				
                dict.Add(po.OrderNumber, po);
            }
            return dict;
        }

        /// <summary>
        /// Maps every row of the reader to a PatientOrder and returns them in reader order, which
        /// is newest first for both queries. The reader must carry every column looked up below,
        /// and it is always closed when this returns or throws.
        /// </summary>
        private IEnumerable<PatientOrder> GetOrders(DatabaseClient client, IDataReader reader)
        {
            IList<PatientOrder> orders = new List<PatientOrder>();
            // The try/finally closes the reader on the early return and also when a row fails to
            // map, for example a GetString call on a NULL value.
            try
            {
                // if no records, get out.
                if (reader.IsClosed) return orders;

                // Ordinal pointers into the reader. Helps prevent the multiple DB recall to the same value by normalizing the access to just once.
                int orderNumberOrdinal = reader.GetOrdinal("order_num");
                // Ordinals are resolved once before the loop, so a missing column throws here
                // before any row is read.
                int chartNumberOrdinal = reader.GetOrdinal("enc_id");
                int personIdOrdinal = reader.GetOrdinal("person_id");
                int ufoNumberOrdinal = reader.GetOrdinal("ufo_num");
                int deletedOrdinal = reader.GetOrdinal("delete_ind");
                int generatedByOrdinal = reader.GetOrdinal("generated_by");
                int typeOrdinal = reader.GetOrdinal("order_type");
                int testLocation = reader.GetOrdinal("test_location");
                int orderingProviderIdOrdinal = reader.GetOrdinal("ordering_provider");
                int chartTimestampOrdinal = reader.GetOrdinal("enc_timestamp");
                int orderingProviderOrdinal = reader.GetOrdinal("description");
                int signOffDateOrdinal = reader.GetOrdinal("sign_off_date");
                int testLocationOrdinal = reader.GetOrdinal("location_name");
                int testStatusOrdinal = reader.GetOrdinal("test_status");
                int galraNoStatusOrdinal = reader.GetOrdinal("ngn_status");
                int orderDescriptionOrdinal = reader.GetOrdinal("test_desc");
                int labIDOrdinal = reader.GetOrdinal("lab_id");
                int galranoOrderIndicatorOrdinal = reader.GetOrdinal("ng_order_ind");
                int createDateOrdinal = reader.GetOrdinal("create_timestamp");
                int modifiedDateOrdinal = reader.GetOrdinal("modify_timestamp");
                int signOffDateTimezoneOrdinal = reader.GetOrdinal("sign_off_date_tz");
                int createTimezoneOrdinal = reader.GetOrdinal("create_timestamp_tz");
                int modifiedTimezoneOrdinal = reader.GetOrdinal("modify_timestamp_tz");
                int createdByOrdinal = reader.GetOrdinal("created_by");
                int modifiedByOrdinal = reader.GetOrdinal("modified_by");
                int commentsOrdinal = reader.GetOrdinal("signoff_comments_ind");
                int documentsOrdinal = reader.GetOrdinal("documents_ind");
                int chartTimestampTimezoneOrdinal = reader.GetOrdinal("enc_timestamp_tz");
                int outerorderSignOffLastNameOrdinal = reader.GetOrdinal("last_name");
                int outerorderSignOffFirstNameOrdinal = reader.GetOrdinal("first_name");
                int interfaceMessageOrdinal = reader.GetOrdinal("intrf_msg");
                int practiceIdOrdinal = reader.GetOrdinal("practice_id");
                int enterpriseIdOrdinal = reader.GetOrdinal("enterprise_id");
                int futureIndOrdinal = reader.GetOrdinal("future_ind");
                int nextDueOrdinal = reader.GetOrdinal("nextdue_date");
                int stopDateOrdinal = reader.GetOrdinal("stop_date");
                int stopReasonOrdinal = reader.GetOrdinal("stop_reason");
                // Reused on every row as out targets of GetLocalizedInfo; each call overwrites
                // them before they are read.
                DateTime tzDateTime = DateTime.MinValue;
                string abbr = string.Empty;
                PatientOrder order;

                while (reader.Read())
                {
                    order = new PatientOrder();
                    // These five columns are read with no NULL check, so a NULL in any of them
                    // throws and ends the whole read through the finally block.
                    order.OrderNumber = reader.GetGuid(orderNumberOrdinal);
                    order.EncounterID = reader.GetGuid(chartNumberOrdinal);
                    order.UFONumber = reader.GetString(ufoNumberOrdinal);
                    order.PracticeID = reader.GetString(practiceIdOrdinal);
                    order.EnterpriseID = reader.GetString(enterpriseIdOrdinal);
                    if (!reader.IsDBNull(personIdOrdinal))
                    {
                        order.PersonID = reader.GetGuid(personIdOrdinal);
                    }
                    // Only the exact text "Y" sets DeleteInd. Any other value leaves the default,
                    // and both queries already filter on 'N'.
                    if (reader.GetString(deletedOrdinal) == "Y")
                    {
                        order.DeleteInd = true;
                    }
                    // Starts as Lab and is replaced only when generated_by is not NULL, via
                    // Convert.ToApplication.
                    order.GeneratedBy = Contract.ClinicalChart.Application.Lab; // default it.
                    if (!reader.IsDBNull(generatedByOrdinal))
                    {
                        order.GeneratedBy = GalraNo.Contract.Orders.Convert.ToApplication(reader.GetString(generatedByOrdinal));
                    }

                    order.OrderType = Contract.ClinicalChart.OrderType.Lab; // default it.
                    // Read without a NULL check, and only the first character is converted. For
                    // example, "XY" passes 'X'; an empty string keeps the Lab default.
                    string orderType = reader.GetString(typeOrdinal);
                    if (!string.IsNullOrEmpty(orderType))
                    {
                        order.OrderType = GalraNo.Contract.Orders.Convert.ToOrderType(orderType[0]);
                    }
                    if (!reader.IsDBNull(galraNoStatusOrdinal))
                    {
                        order.GalraNoStatus = reader.GetString(galraNoStatusOrdinal);
                    }
                    if (!reader.IsDBNull(interfaceMessageOrdinal))
                    {
                        order.InterfaceMessage = reader.GetString(interfaceMessageOrdinal);
                    }

                    // The sign-off name is joined from the user_mstr columns. Last name L and
                    // first name F give "L, F". With no last name the first name alone is used,
                    // which is null when both are NULL. With no first name the last name alone is
                    // used.
                    string outerorderSignOffLastName = null;
                    if (!reader.IsDBNull(outerorderSignOffLastNameOrdinal)) { outerorderSignOffLastName = reader.GetString(outerorderSignOffLastNameOrdinal); }
                    string outerorderSignOffFirstName = null;
                    if (!reader.IsDBNull(outerorderSignOffFirstNameOrdinal)) { outerorderSignOffFirstName = reader.GetString(outerorderSignOffFirstNameOrdinal); }

                    if (string.IsNullOrEmpty(outerorderSignOffLastName))
                    {
                        order.SignoffPerson = outerorderSignOffFirstName;
                    }
                    else if (string.IsNullOrEmpty(outerorderSignOffFirstName))
                    {
                        order.SignoffPerson = outerorderSignOffLastName;
                    }
                    else
                    {
                        order.SignoffPerson = String.Format("{0}, {1}", outerorderSignOffLastName, outerorderSignOffFirstName);
                    }

                    // testLocation holds the ordinal of test_location, the location ID.
                    // testLocationOrdinal further down holds the ordinal of location_name, the
                    // display text.
                    if (!reader.IsDBNull(testLocation))
                    {
                        order.TestLocationID = reader.GetGuid(testLocation);
                    }
                    if (!reader.IsDBNull(orderingProviderIdOrdinal))
                    {
                        order.OrderingProviderID = reader.GetGuid(orderingProviderIdOrdinal);
                    }
                    // The description column comes from provider_mstr and is stored as the
                    // ordering provider's text.
                    if (!reader.IsDBNull(orderingProviderOrdinal))
                    {
                        order.OrderingProvider = reader.GetString(orderingProviderOrdinal);
                    }
                    if (!reader.IsDBNull(testLocationOrdinal))
                    {
                        order.TestLocation = reader.GetString(testLocationOrdinal);
                    }
                    if (!reader.IsDBNull(testStatusOrdinal))
                    {
                        order.TestStatus = reader.GetString(testStatusOrdinal);
                    }
                    if (!reader.IsDBNull(orderDescriptionOrdinal))
                    {
                        order.OrderDescription = reader.GetString(orderDescriptionOrdinal);
                    }
                    if (!reader.IsDBNull(labIDOrdinal))
                    {
                        // GetInt32 requires lab_id to come back as a 32-bit integer column; any
                        // other type makes the call throw.
                        order.LabID = reader.GetInt32(labIDOrdinal);
                    }
                    //Get the Future Indicator
                    if (!reader.IsDBNull(futureIndOrdinal))
                    {
                        order.FutureIndicator = reader.GetString(futureIndOrdinal);
                    }

                    // Stop date and reason come from the order_schedule join, so they stay unset
                    // for orders with no schedule row.
                    if (!reader.IsDBNull(stopDateOrdinal))
                    {
                        order.StopDate = reader.GetDateTime(stopDateOrdinal);
                    }

                    if (!reader.IsDBNull(stopReasonOrdinal))
                    {
                        order.StopReason = reader.GetString(stopReasonOrdinal);
                    }

                    // These four columns are read with no NULL check. HasComments and HasDocuments
                    // are true only for the exact text "Y".
                    order.CreatedBy = reader.GetInt32(createdByOrdinal);
                    order.ModifiedBy = reader.GetInt32(modifiedByOrdinal);
                    order.HasComments = (reader.GetString(commentsOrdinal) == "Y" ? true : false);
                    order.HasDocuments = (reader.GetString(documentsOrdinal) == "Y" ? true : false);

                    // The raw timestamp is stored first with an empty abbreviation. If the
                    // timezone column is not NULL, its value is turned into text and parsed with
                    // int.Parse, which throws on non-integer text. GetLocalizedInfo then supplies
                    // the localized time and abbreviation that replace the raw values.
                    if (!reader.IsDBNull(createDateOrdinal))
                    {
                        order.CreateTimestamp = reader.GetDateTime(createDateOrdinal);
                        order.CreateTimeZoneAbbreviation = string.Empty;
                        if (!reader.IsDBNull(createTimezoneOrdinal))
                        {
                            client.TimeZoneDbHelper.GetLocalizedInfo(order.CreateTimestamp, int.Parse(reader.GetValue(createTimezoneOrdinal).ToString()), out tzDateTime, out abbr);
                            order.CreateTimestamp = tzDateTime;
                            order.CreateTimeZoneAbbreviation = abbr;
                        }
                    }

                    // Also comes from order_schedule, so it stays unset when no schedule row
                    // joined.
                    if (!reader.IsDBNull(nextDueOrdinal))
                    {
                        order.NextdueDate = reader.GetDateTime(nextDueOrdinal);
                    }
                  
                    orders.Add(order);
                }
            }
            finally
            {
                // Runs on every exit path, including the early return taken when the reader is
                // already closed.
                reader.Close();
            }
            // An empty list when the reader had no rows or was already closed.
            return orders;
        }

        #endregion

        #region IPatientOrderCrud Members

        public void AddOrder(PatientOrder order)
        {
            throw new NotImplementedException("");
        }
        #endregion
    }
}
