/*
 * Reads and writes patient medication records and their prescription notes in the main database
 * through the GalraNo data layer. Row-returning reads run parameterized SQL into a SmartDataTable
 * and map the rows to contract entities with EntityHelper. Writes either run an UPDATE or INSERT
 * directly or call a stored procedure, whose InputOutput parameters carry generated ids back to
 * the caller. Most methods take a transaction Guid: Guid.Empty means the method opens and disposes
 * its own DatabaseClient, and any other value borrows the client that SmartTransactionManager
 * holds for that transaction, so several calls can share one unit of work. The Tall Man setting
 * from MedicationMaster decides which base query Get uses, and whether Add replaces the medication
 * name with a name looked up in the database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.ServiceModel;
using System.Text;
using GalraNo.Contract.ClinicalChart;
using GalraNo.Contract.MedicationMaster;
using GalraNo.Core;
using GalraNo.Data;
using GalraNo.iFX.Core;
using GalraNo.iFX.Data;
using GalraNo.iFX.Data.Entity;
using RenvoVo.Server;
using StructureMap;
using System.Linq;

namespace GalraNo.DataAccess.ClinicalChart
{
 
    /// <summary>
    /// Every public operation below is marked OperationBehavior(TransactionScopeRequired = false),
    /// so WCF gives none of them an ambient transaction scope. Where a method takes a transaction
    /// Guid, grouping calls into one transaction relies on that argument and
    /// SmartTransactionManager.
    /// </summary>
    [IxlaTra]
    [InProcServiceBehavior]
    public class PatientMedicationDataAccess : InProcServiceBase, IPatientMedicationDataAccess
    {
        /// <summary>
        /// Enterprise filter for Get and an argument to the Tall Man check there. Each Get call
        /// overwrites it from Session when a Session exists, so the constructor value only counts
        /// when there is no Session.
        /// </summary>
        private string m_enterpriseId = string.Empty;
        /// <summary>
        /// Practice id used by Get, both in the Tall Man check and in the practice filter when
        /// enterpriseChart is false. Like the enterprise id, it is replaced from Session on each
        /// Get call that has a Session.
        /// </summary>
        private string m_practiceId = string.Empty;
        /// <summary>
        /// User id passed to IsTallManEnabled in Get. Unlike the two fields above, Get never
        /// refreshes it from Session, so it keeps the constructor value or stays an empty string.
        /// </summary>
        private string m_userId = string.Empty;

        /// <summary>
        /// StructureMap's DefaultConstructor attribute picks this parameterless constructor when
        /// the container builds the class. The three context fields then start as empty strings.
        /// </summary>
        [DefaultConstructor]
        public PatientMedicationDataAccess()
		{ }

        /// <summary>
        /// Lets a caller that has no Session supply the tenant context for Get directly. Add,
        /// AddNote and GetMedicationName do not read these fields.
        /// </summary>
        public PatientMedicationDataAccess(string enterpriseId, string practiceId, string userId)
        {
            m_enterpriseId = enterpriseId;
            m_practiceId = practiceId;
            m_userId = userId;
        }

		/// <summary>
		/// Gets the medications of a person, keyed by their unique id.
		/// </summary>
		/// <param name="personId">Person ID</param>
		/// <param name="enterpriseChart">true to read across all practices of the enterprise</param>
		/// <returns>Dictionary of PatientMedication</returns>
		[OperationBehavior(TransactionScopeRequired = false)]
        public Dictionary<Guid,PatientMedication> Get(Guid personId, bool enterpriseChart)
        {
            // Session values win over constructor values. They are written into the fields, so the
            // instance keeps them after this call.
            if (Session != null)
            {
                m_enterpriseId = Session.EnterpriseId;
                m_practiceId = Session.PracticeId;
            }
            // Filled in step with the WHERE text below, so that every placeholder in the clause
            // has a matching argument.
            List<SmartParam> dbArguments = new List<SmartParam>();
            // Created only to ask whether Tall Man naming is enabled for this user, practice and
            // enterprise.
            GalraNo.Contract.MedicationMaster.MedicationMaster medicationMaster = new GalraNo.Contract.MedicationMaster.MedicationMaster();
            // The enterprise filter is always present. With enterpriseChart false the finished
            // clause is "pm.enterprise_id = @enterpriseId AND pm.practice_id = @practiceId AND
            // pm.person_id = @personId" with three arguments; with true the practice condition and
            // its argument are left out, leaving two.
            string whereOrderByClause = "pm.enterprise_id = @enterpriseId";
            dbArguments.Add(new SmartParam("@enterpriseId", m_enterpriseId, ParameterDirection.Input));
            // An enterprise-wide chart drops only the practice condition; the enterprise and
            // person conditions stay in both cases.
            if (!enterpriseChart)
            {
                whereOrderByClause += " AND pm.practice_id = @practiceId";
                dbArguments.Add(new SmartParam("@practiceId", m_practiceId, ParameterDirection.Input));
            }   
            // The person filter is appended last, so it is always preceded by at least the
            // enterprise condition and the " AND " joins stay valid.
            whereOrderByClause += " AND pm.person_id = @personId";
            dbArguments.Add(new SmartParam("@personId", personId, ParameterDirection.Input));

            string sqlCommand = string.Empty;
            // Maps the Tall Man flag to a query strategy: true selects TallManQuery and false
            // selects Query. Both keys are present, so the lookup below cannot miss.
            Dictionary<bool, Istrategy> condition = new Dictionary<bool, Istrategy>();
            condition.Add(true, new TallManQuery());
            condition.Add(false, new Query());
            // IsTallManEnabled is evaluated once here with the current field values. Its result
            // picks the strategy that Builder uses to produce the SELECT and FROM part of the
            // command.
            Builder queryBuilder = new Builder(condition[medicationMaster.IsTallManEnabled(m_userId, m_practiceId, m_enterpriseId)]);
            sqlCommand = queryBuilder.getSQL();
            // "WHERE " is appended with no leading space, so this needs the text from getSQL to
            // end in whitespace for the command to parse.
            sqlCommand = sqlCommand + "WHERE " + whereOrderByClause;
            IEnumerable<PatientMedication> medicationCollection = null;
            Dictionary<Guid,PatientMedication> medicationDictionary = new Dictionary<Guid, PatientMedication>();
            // Get takes no transaction argument, so it always reads on its own connection, which
            // is disposed at the end of the using block.
            using (DatabaseClient dbClient = new DatabaseClient(GalraNo.Core.InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            using (SmartDataTable dbSDT = new SmartDataTable(sqlCommand, dbClient, dbArguments.ToArray()))
            {
                // EntityHelper exposes the table's rows as PatientMedication objects; the result
                // is held as an IEnumerable and walked after the block.
                medicationCollection = new EntityHelper<PatientMedication>(dbSDT);
            }

            // Each mapped row becomes one dictionary entry keyed by its UniqueId.
            foreach (var medication in medicationCollection)
            { 
                // Dictionary.Add throws ArgumentException on a repeated key, so two rows with the
                // same UniqueId would end the call with an exception rather than keeping one of
                // them.
                medicationDictionary.Add(medication.UniqueId, medication);
            }
            // With no matching rows the caller gets an empty dictionary, not null.
            return medicationDictionary;
        }

        /// <summary> 
        /// GetNoteByUniqueId
        /// to get a medication note
        /// </summary> 
        /// <param name="noteId">Note ID</param>
        /// <param name="smartTransactionId">Transaction ID</param>
        /// <returns>RxNote</returns>
        /// <TFS_ID>5096</TFS_ID>
        [OperationBehavior(TransactionScopeRequired = false)]
        public RxNote GetNoteByUniqueId(Guid noteId, Guid smartTransactionId)
        {
            // Stays null when no row matches noteId, so callers must check for null.
            RxNote medicationNote = null;

            List<SmartParam> dbParamterList = new List<SmartParam>();

            // Selects the same column set that AddNote inserts, including both timestamps and
            // their time-zone reference columns.
            string sqlCommand = @"SELECT note_id, note_type, note, medication_id, created_by, modified_by, create_timestamp, modify_timestamp, ";
            sqlCommand += "create_timestamp_tz, modify_timestamp_tz ";
            sqlCommand += "FROM med_rx_notes ";
            sqlCommand += "WHERE note_id = @note_id";

            dbParamterList.Add(new SmartParam("@note_id", noteId));

            // Guid.Empty means no caller transaction, so the method opens its own client. Any
            // other value must be a transaction that SmartTransactionManager knows about.
            if (smartTransactionId == Guid.Empty)
            {

                // This client is owned here and disposed when the read finishes.
                using (DatabaseClient dbClient = new DatabaseClient(GalraNo.Core.InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
                using (SmartDataTable medicationDataTable = new SmartDataTable(sqlCommand, dbClient, dbParamterList.ToArray()))
                {
                    // The row-count guard keeps First() from running on an empty table, which is
                    // why the method returns null instead of throwing.
                    if (medicationDataTable.Count > 0)
                    {
                        // note_id is the only filter, so at most the first matching row is used.
                        medicationNote = new EntityHelper<RxNote>(medicationDataTable).First();
                    }
                }
            }
            else
            {
                // The transaction's client is borrowed, not owned, so it is not disposed here;
                // only the SmartDataTable is. That leaves the connection open for the rest of the
                // transaction.
                DatabaseClient dbClient = SmartTransactionManager.GetDatabaseClient(smartTransactionId);
                using (SmartDataTable medicationDataTable = new SmartDataTable(sqlCommand, dbClient, dbParamterList.ToArray()))
                {
                    if (medicationDataTable.Count > 0)
                    {
                        medicationNote = new EntityHelper<RxNote>(medicationDataTable).First();
                    }
                }
            }
          

            // Null when the id was not found, otherwise the mapped note.
            return medicationNote;
        }


        /// <summary> 
        /// GetByUniqueId
        /// to get patient medication
        /// </summary> 
        /// <param name="medicationUniqueId">Medication ID</param>
        /// <param name="smartTransactionId">Transaction ID</param>
        /// <returns>Medication</returns>
        /// <TFS_ID>5096</TFS_ID>
        [OperationBehavior(TransactionScopeRequired = false)]
        public PatientMedication GetByUniqueId(Guid medicationUniqueId, Guid smartTransactionId)
        {
            // Only assigned from First(); there is no row-count check before that call.
            PatientMedication medication = null;

            List<SmartParam> dbParamterList = new List<SmartParam>();
            dbParamterList.Add(new SmartParam("@uniqueId", medicationUniqueId, ParameterDirection.Input));

            // Reads one patient_medication row together with drug details and the last send audit,
            // keyed by uniq_id.
            string sqlCommand = @"SELECT pm.uniq_id, pm.created_by, pm.create_timestamp, pm.create_timestamp_tz, ";
            sqlCommand += "pm.modified_by, pm.modify_timestamp, pm.modify_timestamp_tz, ";
            sqlCommand += "pm.person_id, pm.enc_id, pm.enterprise_id, pm.practice_id, pm.location_id, ";
            sqlCommand += "pm.provider_id, pm.medication_name, pm.ndc_id, pm.gcn_seqno, pm.start_date, pm.date_stopped, pm.sig_codes, ";
            // The AS aliases expose rx_quanity and dispense_as_writtn_ind under the names
            // rx_quantity and dispense_as_written_ind in the result set.
            sqlCommand += "pm.rx_quanity AS rx_quantity, pm.rx_refills, pm.generic_ok_ind, pm.samples_ind, pm.dispense_as_writtn_ind AS dispense_as_written_ind, pm.org_refills, ";
            sqlCommand += "pm.date_last_refilled, pm.sig_desc, pm.prescribed_else_ind, pm.rx_units, pm.rx_comment, pm.rx_special_instruction, ";
            sqlCommand += "pm.print_spanish_ind, pm.selected_generic_ind, pm.diagnosis_code_id, pm.diagnosis_code_id2, pm.diagnosis_code_id3, ";
            sqlCommand += "pm.reprndc_ind, pm.prn_ind, pm.prn_reason, pm.formulary_id, pm.Formu_Override_code, pm.Formu_Override_text, ";
            sqlCommand += "pm.original_rx_ndc, pm.formu_status, pm.dur_audit_mask, pm.dur_audit_id, pm.send_audit_id, pm.last_audit_type, ";
            sqlCommand += "pm.lot_number, pm.expiration_date, pm.renew_parent_id, pm.ng_med_rx_unit_code, pm.old_uniq_id, pm.rx_renew_note, ";
            sqlCommand += "pm.poeostrid, pm.refill_limit, pm.refill_limit_date, pm.prescribed_else_location, pm.prior_auth_ind, pm.prior_auth_id, ";
            sqlCommand += "pm.prior_auth_date, pm.privacy_ind, pm.refills_left, pm.custom_dosage_order_id, pm.auto_calc_ind, pm.pbm_id, ";
            sqlCommand += "pm.formu_data, pm.formu_summ_data, pm.source_product_id, pm.medid, ";
            // These columns come from fdb_medication through the LEFT JOIN, so they are null when
            // no row there shares the medication's ndc_id.
            sqlCommand += "med.hicl_seqno, med.brand_name, med.generic_name, med.generic_indicator, med.dose, ";
            // Aliased as pa_create_timestamp so it does not collide with pm.create_timestamp in
            // the same row.
            sqlCommand += "pa.create_timestamp AS pa_create_timestamp, pa.operation_type, pa.destination ";
            sqlCommand += "FROM patient_medication pm ";
            // A LEFT JOIN keeps the medication row even if send_audit_id matches no
            // prescription_audit row; operation_type and destination are then null.
            sqlCommand += "LEFT JOIN prescription_audit pa ON pm.send_audit_id = pa.uniq_id ";
            // Joining on ndc_id can return more than one row if fdb_medication holds duplicates
            // for an NDC; only the first row is kept below.
            sqlCommand += "LEFT JOIN fdb_medication med ON pm.ndc_id = med.ndc_id ";
            sqlCommand += "WHERE pm.uniq_id = @uniqueId";

            // Same ownership rule as GetNoteByUniqueId: Guid.Empty opens an owned client, and any
            // other value uses the transaction's client.
            if (smartTransactionId == Guid.Empty)
            {

                using (DatabaseClient dbClient = new DatabaseClient(GalraNo.Core.InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
                using (SmartDataTable medicationDataTable = new SmartDataTable(sqlCommand, dbClient, dbParamterList.ToArray()))
                {
                    // Unlike GetNoteByUniqueId there is no Count check, so an id with no row
                    // leaves the empty case to First() instead of returning null.
                    medication = new EntityHelper<PatientMedication>(medicationDataTable).First();
                }
            }
            else
            {
                // Borrowed client; it is not disposed here.
                DatabaseClient dbClient = SmartTransactionManager.GetDatabaseClient(smartTransactionId);
                using (SmartDataTable medicationDataTable = new SmartDataTable(sqlCommand, dbClient, dbParamterList.ToArray()))
                {
                    medication = new EntityHelper<PatientMedication>(medicationDataTable).First();
                }
            }
          

            // The mapped medication from the first result row.
            return medication;
        }


        /// <summary>
        /// Update
        /// </summary>
        /// <param name="medication"></param>
        /// <returns></returns>
        /// <TFS_ID>5096</TFS_ID>
        [OperationBehavior(TransactionScopeRequired = false)]
        public bool Update(PatientMedication medication, Guid transactionId)
        {
            // Every SET column and the key get a named parameter. Each @name here must match a
            // placeholder in the UPDATE text built below.
            List<SmartParam> dbArguments = new List<SmartParam>();

            // The row key; only the WHERE clause uses it.
            dbArguments.Add(new SmartParam("@uniq_id", medication.UniqueId, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("@provider_id", medication.ProviderId, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("@location_id", medication.LocationId, ParameterDirection.Input));
            // Start and stop dates go through NGValue.GetNGDate, the same conversion Add and Renew
            // use for their date parameters.
            dbArguments.Add(new SmartParam("@start_date", new NGValue(medication.StartDate).GetNGDate(), ParameterDirection.Input));
            dbArguments.Add(new SmartParam("@stop_date", new NGValue(medication.StopDate).GetNGDate(), ParameterDirection.Input));
            dbArguments.Add(new SmartParam("@sig_codes", medication.SigCodes, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("@rx_quantity", medication.RXQuantity, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("@rx_refills", medication.RXRefills, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("@samples_ind", medication.IsSample, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("@dispense_as_written_ind", medication.DispenseAsWritten, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("@sig_desc", medication.SigDescription, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("@prescribed_else_ind", medication.IsPrescribedElse, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("@rx_units", medication.RxUnits, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("@rx_unit_code", medication.RxUnitCode, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("@rx_comment", medication.RxComment, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("@diagnosis_code_id", medication.DiagnosisCode, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("@prn_ind", medication.PRNIndicator, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("@lot_number", medication.LotNumber, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("@expiration_date", medication.ExpirationDate, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("@poeostrid", medication.POEOStrId, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("@custom_dosage_order_id", medication.CustomDosageId, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("@prescribed_else_location", medication.PrescribedElseLocation, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("@prior_auth_ind", medication.PriorAuthorizationIndicator, ParameterDirection.Input));
            // A null or empty prior authorization id is stored as an empty string, so the column
            // is written as "" rather than left null.
            dbArguments.Add(new SmartParam("@prior_auth_id", string.IsNullOrEmpty(medication.PriorAuthorizationId) ? string.Empty : medication.PriorAuthorizationId, ParameterDirection.Input));


            // Wraps the nullable date so both the null case and the minimum-date case can be
            // tested.
            NGValue priorAuthDate = new NGValue(medication.PriorAuthorizationDate);
            // A null value or DateTime.MinValue becomes an empty string; any other date is written
            // as MMddyyyy: two-digit month, two-digit day and four-digit year with no separators.
            // The same rule appears in Add and Renew.
            string priorAuthDateString = priorAuthDate.IsNull || priorAuthDate.GetDateTimeSafe() == DateTime.MinValue ? string.Empty : priorAuthDate.GetDateTime().ToString("MMddyyyy");


            dbArguments.Add(new SmartParam("@prior_auth_date", priorAuthDateString, ParameterDirection.Input));



            dbArguments.Add(new SmartParam("@rx_special_instruction", medication.RxSpecialInstruction, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("@prn_reason", medication.PRNReason, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("@modify_timezone", medication.ModifiedTimeZone, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("@modified_by", medication.ModifiedBy, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("@modify_timestamp", medication.ModifiedWhen, ParameterDirection.Input));
            // The refill limit flag is stored as the integer 1 or 0, while the other flags in Add
            // and Renew are "Y" or "N" strings.
            dbArguments.Add(new SmartParam("@refill_limit_ind", (medication.RefillLimitIndicator) ? 1 : 0, ParameterDirection.Input));
            // TFS 14907 - Update NDC, and other fund info in case there was change at the update on Modal.
            dbArguments.Add(new SmartParam("@ndc_id", medication.NDC_ID, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("@gcn_seqno", medication.GCN_SeqNo, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("@medid", medication.MedIdFromPatientMedication, ParameterDirection.Input));
            // Stored as "Y" only when the flag is true; false becomes "N".
            dbArguments.Add(new SmartParam("@reprndc_ind", medication.ReprintDC_Indicator == true ? "Y" : "N", ParameterDirection.Input));
            dbArguments.Add(new SmartParam("@medication_name", medication.MedicationName, ParameterDirection.Input));

            StringBuilder sqlCommand = new StringBuilder();

            // Rewrites the editable prescription fields, the drug identifiers and the name of one
            // medication in a single statement.
            sqlCommand.Append("UPDATE patient_medication ");
            sqlCommand.Append("SET ");
            sqlCommand.Append("provider_id = @provider_id, ");
            sqlCommand.Append("location_id = @location_id, ");
            sqlCommand.Append("start_date = @start_date, ");
            sqlCommand.Append("date_stopped = @stop_date, ");
            sqlCommand.Append("sig_codes = @sig_codes, ");
            // Column names on the left are the table's own spellings. The parameter names on the
            // right are the ones added above.
            sqlCommand.Append("rx_quanity = @rx_quantity, ");
            sqlCommand.Append("rx_refills = @rx_refills, ");
            sqlCommand.Append("samples_ind = @samples_ind, ");
            sqlCommand.Append("dispense_as_writtn_ind = @dispense_as_written_ind, ");
            sqlCommand.Append("sig_desc = @sig_desc, ");
            sqlCommand.Append("prescribed_else_ind = @prescribed_else_ind, ");
            sqlCommand.Append("rx_units = @rx_units, ");
            sqlCommand.Append("ng_med_rx_unit_code = @rx_unit_code, ");
            sqlCommand.Append("rx_comment = @rx_comment, ");
            sqlCommand.Append("diagnosis_code_id = @diagnosis_code_id, ");
            sqlCommand.Append("prn_ind = @prn_ind, ");
            sqlCommand.Append("lot_number = @lot_number, ");
            sqlCommand.Append("expiration_date = @expiration_date, ");
            sqlCommand.Append("poeostrid = @poeostrid, ");
            sqlCommand.Append("custom_dosage_order_id = @custom_dosage_order_id, ");
            sqlCommand.Append("prescribed_else_location = @prescribed_else_location, ");
            sqlCommand.Append("prior_auth_ind = @prior_auth_ind, ");
            sqlCommand.Append("prior_auth_id = @prior_auth_id, ");
            sqlCommand.Append("prior_auth_date = @prior_auth_date, ");
            sqlCommand.Append("rx_special_instruction = @rx_special_instruction, ");
            sqlCommand.Append("prn_reason = @prn_reason, ");
            sqlCommand.Append("refill_limit = @refill_limit_ind, ");
            sqlCommand.Append("modify_timestamp_tz = @modify_timezone, ");
            sqlCommand.Append("modified_by = @modified_by, ");
            // The modify time is taken from the database server's clock at execution, not from the
            // medication object.
            sqlCommand.Append("modify_timestamp = GetDate(), ");

            sqlCommand.Append("ndc_id = @ndc_id, ");
            sqlCommand.Append("gcn_seqno = @gcn_seqno, ");
            sqlCommand.Append("reprndc_ind = @reprndc_ind, ");
            sqlCommand.Append("medid = @medid, ");
            sqlCommand.Append("medication_name = @medication_name ");
            sqlCommand.Append("WHERE uniq_id = @uniq_id");

            // Stays 0 if ExecuteNonQuery finds no row with this uniq_id.
            int countOfUpdatedRows = 0;

            // Guid.Empty means a standalone update on an owned, disposed client. Otherwise the
            // update joins the caller's transaction and becomes durable only when that transaction
            // commits.
            if (transactionId == Guid.Empty)
            {
                using (DatabaseClient dbClient = new DatabaseClient(GalraNo.Core.InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
                {
                    countOfUpdatedRows = dbClient.ExecuteNonQuery(sqlCommand.ToString(), dbArguments.ToArray());
                }
            }
            else
            {
                // Borrowed from the transaction and deliberately not disposed.
                DatabaseClient dbClient = SmartTransactionManager.GetDatabaseClient(transactionId);
                countOfUpdatedRows = dbClient.ExecuteNonQuery(sqlCommand.ToString(), dbArguments.ToArray());
            }

            // True when at least one row changed; an unknown uniq_id gives false rather than an
            // exception.
            return countOfUpdatedRows > 0;
        }

        /// <summary>
        /// Add
        /// </summary>
        /// <param name="medication"></param>
        /// <returns></returns>
        /// <TFS_ID>5096</TFS_ID>
        [OperationBehavior(TransactionScopeRequired = false)]
        public bool Add(PatientMedication medication, bool canCreateEncounter, string userId, Guid transactionId)
        {
            // Used only for the Tall Man decision that follows.
            GalraNo.Contract.MedicationMaster.MedicationMaster medicationMaster = new GalraNo.Contract.MedicationMaster.MedicationMaster();
            // Reads user, practice and enterprise from Session, so Add needs a Session.
            bool isTallManEnabled = medicationMaster.IsTallManEnabled(Session.UserId.ToString(), Session.PracticeId, Session.EnterpriseId);
            string medicationName = medication.MedicationName;

            // With Tall Man enabled, the caller's MedicationName is replaced by the name stored
            // for the MedId and GCN pair. Otherwise it is passed through unchanged.
            if (isTallManEnabled)
            {
                // The lookup runs on its own connection before the insert procedure is called.
                medicationName = GetMedicationName(medication.MedIdFromPatientMedication, medication.GCN_SeqNo, medication.HasUnknownStrength);
            }
            List<SmartParam> dbArguments = new List<SmartParam>();

            string storedProcName = "ng_add_patient_med";
            int resultCode = 0;
            string resultMessage = string.Empty;

            // Result code and message are InputOutput parameters seeded with 0 and an empty
            // string. The method does not read them after the call.
            SmartParam resultCodeParameter = new SmartParam("po_result_code", resultCode, ParameterDirection.InputOutput);
            SmartParam resultMessageParameter = new SmartParam("po_result_message", resultMessage, ParameterDirection.InputOutput);
            // Seeded with the medication's current UniqueId; after the procedure runs, its value
            // is read back as the stored row's id.
            SmartParam newMedIdParameter = new SmartParam("po_new_med_id", medication.UniqueId, ParameterDirection.InputOutput);
            // Seeded with the current EncounterId. Its value after the call is copied back, so the
            // caller sees whatever encounter id the procedure returns.
            SmartParam encounterIdParameter = new SmartParam("pio_enc_id", medication.EncounterId, ParameterDirection.InputOutput);

            dbArguments.Add(resultCodeParameter);
            dbArguments.Add(resultMessageParameter);
            dbArguments.Add(newMedIdParameter);
            dbArguments.Add(new SmartParam("pi_enterprise_id", medication.EnterpriseId, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_practice_id", medication.PracticeId, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_person_id", medication.PersonId, ParameterDirection.Input));
            dbArguments.Add(encounterIdParameter);
            // Passed as a bool here, whereas Renew sends the same flag as "Y" or "N".
            dbArguments.Add(new SmartParam("pi_can_create_encounter", canCreateEncounter, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_ndc_id", medication.NDC_ID, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_provider_id", medication.ProviderId, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_user_id", userId, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_location_id", medication.LocationId, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_start_date", new NGValue(medication.StartDate).GetNGDate(), ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_stop_date", new NGValue(medication.StopDate).GetNGDate(), ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_sig_codes", medication.SigCodes, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_rx_quantity", medication.RXQuantity, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_rx_refill", medication.RXRefills, ParameterDirection.Input));
            // Boolean flags sent to ng_add_patient_med are turned into "Y" or "N" strings.
            dbArguments.Add(new SmartParam("pi_generic_ok", (medication.IsGenericAllowed) ? "Y" : "N", ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_samples", (medication.IsSample) ? "Y" : "N", ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_dispensed_as_wrtn", (medication.DispenseAsWritten) ? "Y" : "N", ParameterDirection.Input));

            dbArguments.Add(new SmartParam("pi_org_refills", medication.OrgRefills, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_date_last_refill", new NGValue(medication.LastFilledDate).GetNGDate(), ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_sig_desc", medication.SigDescription, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_rxelsewhere", (medication.IsPrescribedElse) ? "Y" : "N", ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_rx_units", medication.RxUnits, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_rx_comment", medication.RxComment, ParameterDirection.Input));

            dbArguments.Add(new SmartParam("pi_old_uniqid", medication.OldId, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_print_spanish", (medication.PrintSpanish) ? "Y" : "N", ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_sel_generic", (medication.IsGenericSelected) ? "Y" : "N", ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_diagcode", medication.DiagnosisCode, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_reprndc", (medication.ReprintDC_Indicator) ? "Y" : "N", ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_formu_id", medication.FormularyId, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_formu_over_code", medication.FormulaOverrideCode, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_formu_over_text", medication.FormulaOverrideText, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_orig_ndc", medication.OriginalRX_NDC, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_formu_status", medication.FormuStatus, ParameterDirection.Input));
            // Negative audit masks are sent as 0, for example -1 becomes 0 and 6 stays 6; Renew
            // applies the same clamp.
            dbArguments.Add(new SmartParam("pi_dur_audit_mask", medication.AuditMask < 0 ? 0 : medication.AuditMask, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_dur_audit_id", medication.AuditId, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_rx_unit_code", medication.RxUnitCode, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_renew_parent_id", medication.RenewParentId, ParameterDirection.Input));

            // The refill limit is the one flag sent as 1 or 0 rather than "Y" or "N".
            dbArguments.Add(new SmartParam("pi_refill_limit", (medication.RefillLimitIndicator) ? 1 : 0, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_last_refill_allowed_date", new NGValue(medication.RefillLimitDate).GetNGDate(), ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_prescribed_else_location", medication.PrescribedElseLocation, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_prior_auth_ind", (medication.PriorAuthorizationIndicator) ? "Y" : "N", ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_prior_auth_id", string.IsNullOrEmpty(medication.PriorAuthorizationId) ? string.Empty : medication.PriorAuthorizationId, ParameterDirection.Input));

            NGValue priorAuthDate = new NGValue(medication.PriorAuthorizationDate);
            // Same rule as Update: null or DateTime.MinValue becomes an empty string, any other
            // date becomes MMddyyyy.
            string priorAuthDateString = priorAuthDate.IsNull || priorAuthDate.GetDateTimeSafe() == DateTime.MinValue ? string.Empty : priorAuthDate.GetDateTime().ToString("MMddyyyy");

            dbArguments.Add(new SmartParam("pi_prior_auth_date", priorAuthDateString, ParameterDirection.Input));

            dbArguments.Add(new SmartParam("pi_privacy_ind", (medication.PrivacyIndicator) ? "Y" : "N", ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_secondary_diagcode", medication.SecondaryDiagnosisCode, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_thirtiary_diagcode", medication.TertiaryDiagnosisCode, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_sample_exp_date", medication.ExpirationDate, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_sample_lot", medication.LotNumber, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_special_instructions", medication.RxSpecialInstruction, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_custom_dosage_id", medication.CustomDosageId, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_poeostr_id", medication.POEOStrId, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_refills_left", medication.RefillsLeft, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_auto_calc_ind", (medication.IsAutoCalculated) ? "Y" : "N", ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_prn_ind", (medication.PRNIndicator) ? "Y" : "N", ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_prn_reason", medication.PRNReason, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_pbm_id", medication.PBM_ID, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_create_timestamp_tz", medication.CreatedTimeZone, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_modify_timestamp_tz", medication.ModifiedTimeZone, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_formu_summ_data", medication.FormuarlySummaryData, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_formu_data", medication.FormularyDrugSpecificData, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_source_product", medication.SourceProductId, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_med_id", medication.MedIdFromPatientMedication, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_gcn_seqno", medication.GCN_SeqNo, ParameterDirection.Input));
            // Either the caller's MedicationName or the name found by GetMedicationName when Tall
            // Man is enabled.
            dbArguments.Add(new SmartParam("pi_medication_name", medicationName, ParameterDirection.Input));
			// Provider and location are sent a second time as the ids for an encounter the
			// procedure may create.
			dbArguments.Add(new SmartParam("pi_enc_creating_provider_id", medication.ProviderId, ParameterDirection.Input));
			dbArguments.Add(new SmartParam("pi_enc_creating_location_id", medication.LocationId, ParameterDirection.Input));

            // Guid.Empty runs the procedure on an owned client. Any other id runs it inside the
            // caller's transaction, so a later rollback also undoes the insert.
            if (transactionId == Guid.Empty)
            {
                using (DatabaseClient dbClient = new DatabaseClient(GalraNo.Core.InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
                {
                    dbClient.ExecuteStoredProcedure(storedProcName, dbArguments.ToArray());
                }
            }
            else
            {
                // Borrowed client; it is not disposed here.
                DatabaseClient dbClient = SmartTransactionManager.GetDatabaseClient(transactionId);
                dbClient.ExecuteStoredProcedure(storedProcName, dbArguments.ToArray());
            }

            // The ids are read from the output parameters only after the procedure returns. They
            // are written into the caller's medication object, so the caller's instance changes in
            // place.
            medication.UniqueId = new Guid(newMedIdParameter.Value.GetGuid());
            // The encounter id returned in pio_enc_id replaces the one the caller passed in.
            medication.EncounterId = new Guid(encounterIdParameter.Value.GetGuid());

            // Returns true whenever ExecuteStoredProcedure returns without throwing; the result
            // code is not checked.
            return true;
        }

         /// <summary>
         /// Returns a display name for a MedId and GCN pair from a single scalar query; Add uses it
         /// when Tall Man is enabled.
         /// </summary>
         private string GetMedicationName(int medId, int gcnSeqNo, bool hasUnknownStrength)
        {
            List<SmartParam> dbArguments = new List<SmartParam>();
            StringBuilder sqlCommand = new StringBuilder();

            // Both branches below use @gcn_seqno and @medId, so the same two arguments serve
            // either query.
            dbArguments.Add(new SmartParam("@gcn_seqno", gcnSeqNo, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("@medId", medId, ParameterDirection.Input));

            // An unknown strength reads med_name; otherwise medid_desc is read. Only this fixed
            // pair of column names is ever put into the SQL text.
            string medidDescColumn = hasUnknownStrength ? "med_name" : "medid_desc";

            // Built before the branch, but only the non-negative branch appends it.
            string sqlQuery = $"select {medidDescColumn} from fdb_med_name_search_mstr WHERE ";

            // A negative id on either side, for example medId -1 with gcnSeqNo 100, switches the
            // lookup to brand_name in fdb_med_single.
            if (medId < 0 || gcnSeqNo < 0)
            {
                // The fallback matches on both ids together, just as the other branch does.
                sqlCommand.Append("select brand_name from fdb_med_single where gcn_seqno =  @gcn_seqno and medid = @medId");
            }
            else
            {
                // Both ids are non-negative, so the name comes from fdb_med_name_search_mstr using
                // the column chosen above.
                sqlCommand.Append(sqlQuery);
                sqlCommand.Append("medid = @medId and gcn_seqno = @gcn_seqno ");
            }

            // Always opens its own client, so when Add runs under a transactionId this read
            // happens outside that transaction.
            using (DatabaseClient dbClient = new DatabaseClient(GalraNo.Core.InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                // ExecuteSmartValue returns a single value, which GetString converts to the name.
                string medicationName = dbClient.ExecuteSmartValue(sqlCommand.ToString(), dbArguments.ToArray()).GetString();
                return medicationName;
            }

        }
        /// <summary>
        /// Renew
        /// </summary>
        /// <param name="medication"></param>
        /// <returns></returns>
        /// <TFS_ID>5096</TFS_ID>
        [OperationBehavior(TransactionScopeRequired = false)]
        public Guid Renew(PatientMedication medication, bool canCreateEncounter, string userId, Guid transactionId)
        {
            // Seed for the new-id output parameter; the returned id is parsed from that parameter
            // after the call.
            Guid UniqueId = Guid.Empty;
            // The current encounter id seeds pio_enc_id. Its returned value is not copied back to
            // medication, and medication is not changed by this method.
            Guid encounterId = medication.EncounterId;

            List<SmartParam> dbArguments = new List<SmartParam>();

            string storedProcName = "ng_renew_patient_med";
            int resultCode = 0;
            string resultMessage = string.Empty;
            // The MedId sent to the procedure defaults to 0.
            int medId = 0;

            // A negative MedId is replaced by 0, for example -1 is sent as 0 while 42 is sent
            // unchanged.
            if (medication.MedIdFromPatientMedication >= 0)
            {
                medId = medication.MedIdFromPatientMedication;
            }

            // Result code and message are InputOutput parameters that are not read after the call.
            SmartParam resultCodeParameter = new SmartParam("po_result_code", resultCode, ParameterDirection.InputOutput);
            SmartParam resultMessageParameter = new SmartParam("po_result_message", resultMessage, ParameterDirection.InputOutput);
            // Starts as Guid.Empty; the id of the renewed medication is read from it afterwards.
            SmartParam newMedIdParameter = new SmartParam("po_new_med_id", UniqueId, ParameterDirection.InputOutput);
            // Carries the encounter id in and out of ng_renew_patient_med.
            SmartParam encounterParameter = new SmartParam("pio_enc_id", encounterId, ParameterDirection.InputOutput);

            dbArguments.Add(resultCodeParameter);
            dbArguments.Add(resultMessageParameter);
            dbArguments.Add(encounterParameter);
            // Sent as "Y" or "N" here, unlike the bool passed by Add.
            dbArguments.Add(new SmartParam("pi_can_create_encounter", (canCreateEncounter) ? "Y" : "N", ParameterDirection.Input));
            dbArguments.Add(newMedIdParameter);
            // The existing medication's UniqueId identifies the record being renewed.
            dbArguments.Add(new SmartParam("pi_old_med_id", medication.UniqueId, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_provider_id", medication.ProviderId, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_user_id", userId, ParameterDirection.Input));
            // Same clamp as Add: negative masks are sent as 0.
            dbArguments.Add(new SmartParam("pi_dur_audit_mask", medication.AuditMask < 0 ? 0 : medication.AuditMask, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_dur_audit_id", medication.AuditId, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_formu_status", medication.FormuStatus, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_formu_override_text", medication.FormulaOverrideText, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_formu_override_code", medication.FormulaOverrideCode, ParameterDirection.Input));

            dbArguments.Add(new SmartParam("pi_location_id", medication.LocationId, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_start_date", new NGValue(medication.StartDate).GetNGDate(), ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_stop_date", new NGValue(medication.StopDate).GetNGDate(), ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_sig_codes", medication.SigCodes, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_rx_quantity", medication.RXQuantity, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_rx_refill", medication.RXRefills, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_generic_ok", (medication.IsGenericAllowed) ? "Y" : "N", ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_samples", (medication.IsSample) ? "Y" : "N", ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_dispensed_as_wrtn", (medication.DispenseAsWritten) ? "Y" : "N", ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_date_last_refill", new NGValue(medication.LastFilledDate).GetNGDate(), ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_sig_desc", medication.SigDescription, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_rxelsewhere", (medication.IsPrescribedElse) ? "Y" : "N", ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_rx_units", medication.RxUnits, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_rx_unit_code", medication.RxUnitCode, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_rx_comment", medication.RxComment, ParameterDirection.Input));

            dbArguments.Add(new SmartParam("pi_old_uniqid", medication.OldId, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_print_spanish", (medication.PrintSpanish) ? "Y" : "N", ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_sel_generic", (medication.IsGenericSelected) ? "Y" : "N", ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_diagcode", medication.DiagnosisCode, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_reprndc", (medication.ReprintDC_Indicator) ? "Y" : "N", ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_formu_id", medication.FormularyId, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_formu_over_code", medication.FormulaOverrideCode));
            dbArguments.Add(new SmartParam("pi_formu_over_text", medication.FormulaOverrideText));
            dbArguments.Add(new SmartParam("pi_orig_ndc", medication.OriginalRX_NDC, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_refill_limit", (medication.RefillLimitIndicator) ? 1 : 0, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_last_refill_allowed_date", new NGValue(medication.RefillLimitDate).GetNGDate(), ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_prescribed_else_location", medication.PrescribedElseLocation, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_prior_auth_ind", (medication.PriorAuthorizationIndicator) ? "Y" : "N", ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_prior_auth_id", string.IsNullOrEmpty(medication.PriorAuthorizationId) ? string.Empty : medication.PriorAuthorizationId, ParameterDirection.Input));


            NGValue priorAuthDate = new NGValue(medication.PriorAuthorizationDate);
            // Same prior-authorization date rule as Update and Add: empty string for null or
            // DateTime.MinValue, MMddyyyy otherwise.
            string priorAuthDateString = priorAuthDate.IsNull || priorAuthDate.GetDateTimeSafe() == DateTime.MinValue ? string.Empty : priorAuthDate.GetDateTime().ToString("MMddyyyy");


            dbArguments.Add(new SmartParam("pi_prior_auth_date", priorAuthDateString, ParameterDirection.Input));



            dbArguments.Add(new SmartParam("pi_privacy_ind", (medication.PrivacyIndicator) ? "Y" : "N", ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_secondary_diagcode", medication.SecondaryDiagnosisCode, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_thirtiary_diagcode", medication.TertiaryDiagnosisCode, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_special_instructions", medication.RxSpecialInstruction, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_custom_dosage_id", medication.CustomDosageId, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_refills_left", medication.RefillsLeft, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_poeostr_id", medication.POEOStrId, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_auto_calc_ind", (medication.IsAutoCalculated) ? "Y" : "N", ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_prn_ind", (medication.PRNIndicator) ? "Y" : "N", ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_prn_reason", medication.PRNReason, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_practice_id", medication.PracticeId, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_ndc_id", medication.NDC_ID, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_pbm_id", medication.PBM_ID, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_modify_timestamp_tz", medication.ModifiedTimeZone, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_source_product", medication.SourceProductId, ParameterDirection.Input));
            // The clamped MedId from above, not the raw value on medication.
            dbArguments.Add(new SmartParam("pi_med_id", medId, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_gcn_seqno", medication.GCN_SeqNo, ParameterDirection.Input));
            // Passed as given; unlike Add, Renew does no Tall Man name lookup.
            dbArguments.Add(new SmartParam("pi_medication_name", medication.MedicationName, ParameterDirection.Input));
			dbArguments.Add(new SmartParam("pi_enc_creating_provider_id", medication.ProviderId, ParameterDirection.Input));
			dbArguments.Add(new SmartParam("pi_enc_creating_location_id", medication.LocationId, ParameterDirection.Input));

            // Guid.Empty runs on an owned client; any other id runs inside the caller's
            // transaction.
            if (transactionId == Guid.Empty)
            {
                using (DatabaseClient dbClient = new DatabaseClient(GalraNo.Core.InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
                {
                    dbClient.ExecuteStoredProcedure(storedProcName, dbArguments.ToArray());
                }
            }
            else
            {
                // Borrowed client; it is not disposed here.
                DatabaseClient dbClient = SmartTransactionManager.GetDatabaseClient(transactionId);
                dbClient.ExecuteStoredProcedure(storedProcName, dbArguments.ToArray());
            }

            // Parses the output value's string form into a Guid. If the value does not parse as a
            // Guid, Guid.Parse throws instead of returning a value.
            return Guid.Parse(newMedIdParameter.Value.ToString());
        }

        /// <summary>
        /// This function is used to get the last note from 
        /// the collection of notes of a patient medication.
        /// </summary>
        /// <param name="uniqueId">Medication ID</param>
        /// <param name="personId">Person ID</param>
        /// <returns>RxNoteType.</returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        
        public RxNoteType GetLastNote(Guid uniqueId, Guid personId)
        {
            // Default result: a Blank type with an empty description, returned when the medication
            // has no notes.
            RxNoteType rxNoteType = new RxNoteType(RxNoteTypeId.Blank, string.Empty);
            List<SmartParam> dbArguments = new List<SmartParam>();

            // Both the medication id and the person id must match, so a medication belonging to
            // another person returns the default.
            dbArguments.Add(new SmartParam("@unique_id", uniqueId, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("@person_id", personId, ParameterDirection.Input));

            StringBuilder sqlCommand = new StringBuilder();

            // Selects note text and type along with the author's name, although only the note and
            // note_type are used below.
            sqlCommand.Append("SELECT n.note_id, n.note, u.last_name, u.first_name, n.note_type, ");
            sqlCommand.Append("n.created_by, n.modify_timestamp, n.modify_timestamp_tz,  p.uniq_id ");
            // Implicit inner joins: a note whose created_by has no user_mstr row is left out of
            // the result entirely.
            sqlCommand.Append("FROM patient_medication p, med_rx_notes n, user_mstr u ");
            sqlCommand.Append("WHERE n.medication_id = p.uniq_id AND u.user_id = n.created_by ");
			sqlCommand.Append("AND p.person_id = @person_id ");
            sqlCommand.Append("AND n.medication_id = @unique_id ");
            // Newest first by modify time, so the first mapped row is the most recent note.
            sqlCommand.Append("ORDER BY n.modify_timestamp DESC");

            // No transaction argument, so this read always uses its own disposed connection.
            using (DatabaseClient dbClient = new DatabaseClient(GalraNo.Core.InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            using (SmartDataTable medicationDataTable = new SmartDataTable(sqlCommand.ToString(), dbClient, dbArguments.ToArray()))
            {
                // Row mapping into RxNote entities, walked below.
                IEnumerable<RxNote> medicationNotes = new EntityHelper<RxNote>(medicationDataTable);
                
                // Count() walks the mapped rows once before First() is read.
                if (medicationNotes != null && medicationNotes.Count() > 0)
                {
                    // The note's text is stored as the description and its type as the type id,
                    // copying from the most recent note.
                    rxNoteType.NoteTypeDescription = medicationNotes.First().Note;
                    rxNoteType.NoteTypeId = medicationNotes.First().NoteType;
                }
            }
            
            return rxNoteType;
        }

        /// <summary>
        /// This function is used to add a new note for a patient
        /// medication.
        /// </summary>
        /// <param name="note">Note</param>
        ///  <TFS_ID>5096</TFS_ID>
        [OperationBehavior(TransactionScopeRequired = false)]
        public void AddNote(RxNote note, Guid transactionId)
        {
            // Timestamp arguments are added later inside each branch, because they need the
            // database client's clock.
            List<SmartParam> dbArguments = new List<SmartParam>();

            dbArguments.Add(new SmartParam("@note_id", note.NoteId, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("@note_type", note.NoteType, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("@note_text", note.Note, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("@medication_id", note.MedicationId, ParameterDirection.Input));
            // Author and modifier both come from the Session user, not from the note object, so
            // AddNote needs a Session.
            dbArguments.Add(new SmartParam("@created_by", Session.UserId, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("@modified_by", Session.UserId, ParameterDirection.Input));

            StringBuilder sqlCommand = new StringBuilder();

            // Inserts one note row. note_id comes from the caller, so a repeated NoteId depends on
            // the table's own constraints.
            sqlCommand.Append("INSERT INTO med_rx_notes ");
            sqlCommand.Append("(note_id, note_type, note, medication_id, ");
            sqlCommand.Append("created_by, modified_by, create_timestamp, modify_timestamp, create_timestamp_tz, modify_timestamp_tz) ");
            sqlCommand.Append("VALUES ");
            sqlCommand.Append("(@note_id, @note_type, @note_text, @medication_id, ");
            sqlCommand.Append("@created_by, @modified_by, @create_timestamp, @modify_timestamp, @create_timezone, @modify_timezone)");

            // Guid.Empty inserts on an owned client. Otherwise the insert joins the caller's
            // transaction.
            if (transactionId == Guid.Empty)
            {
                using (DatabaseClient dbClient = new DatabaseClient(GalraNo.Core.InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
                {

                    // The creation time is the database server's current time, combined with the
                    // Session time zone into a ServerDateTime.
                    ServerDateTime dbServerDateTime = new ServerDateTime(dbClient.TimeZoneDbHelper, dbClient.TimeZoneDbHelper.ServerNow, Session.TimeZone);

                    // Create and modify get the same timestamp and time-zone reference, so a new
                    // note starts out unmodified.
                    dbArguments.Add(new SmartParam("@create_timestamp", dbServerDateTime.ServerTime, ParameterDirection.Input));
                    dbArguments.Add(new SmartParam("@create_timezone", dbServerDateTime.ReferenceId, ParameterDirection.Input));
                    dbArguments.Add(new SmartParam("@modify_timestamp", dbServerDateTime.ServerTime, ParameterDirection.Input));
                    dbArguments.Add(new SmartParam("@modify_timezone", dbServerDateTime.ReferenceId, ParameterDirection.Input));
                    dbClient.ExecuteNonQuery(sqlCommand.ToString(), dbArguments.ToArray());
                }
            }
            else
            {
                // Borrowed client; the same timestamp logic runs against that transaction's clock.
                DatabaseClient dbClient = SmartTransactionManager.GetDatabaseClient(transactionId);
                ServerDateTime dbServerDateTime = new ServerDateTime(dbClient.TimeZoneDbHelper, dbClient.TimeZoneDbHelper.ServerNow, Session.TimeZone);

                dbArguments.Add(new SmartParam("@create_timestamp", dbServerDateTime.ServerTime, ParameterDirection.Input));
                dbArguments.Add(new SmartParam("@create_timezone", dbServerDateTime.ReferenceId, ParameterDirection.Input));
                dbArguments.Add(new SmartParam("@modify_timestamp", dbServerDateTime.ServerTime, ParameterDirection.Input));
                dbArguments.Add(new SmartParam("@modify_timezone", dbServerDateTime.ReferenceId, ParameterDirection.Input));
                dbClient.ExecuteNonQuery(sqlCommand.ToString(), dbArguments.ToArray());
            }
        }

        /// <summary>
        /// This function set new no active meds ind
        /// </summary>
        /// <param name="practiceId"></param>
        /// <param name="personId"></param>
        /// <param name="flag"></param>
        [OperationBehavior(TransactionScopeRequired = false)]
        public void SetNoActiveMedsInd(Guid personId, string practiceId, string flag, Guid transactionId)
        {
            // Three inputs and no outputs; the procedure receives the practice, the person and the
            // flag exactly as given.
            List<SmartParam> dbArguments = new List<SmartParam>();
            dbArguments.Add(new SmartParam("pi_sPracticeId", practiceId, ParameterDirection.Input));
            dbArguments.Add(new SmartParam("pi_sPersonId", personId, ParameterDirection.Input));
            // The flag string is passed through without any check or conversion.
            dbArguments.Add(new SmartParam("pi_sNoActiveMeds", flag, ParameterDirection.Input));
            string storedProcName = "ng_med_set_no_active_meds_ind";

            // Guid.Empty runs on an owned, disposed client; any other id runs in the caller's
            // transaction.
            if (transactionId == Guid.Empty)
            {
                using (DatabaseClient dbClient = new DatabaseClient(GalraNo.Core.InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
                {
                    dbClient.ExecuteStoredProcedure(storedProcName, dbArguments.ToArray());
                }
            }
            else
            {
                // Borrowed client; it is not disposed here.
                DatabaseClient dbClient = SmartTransactionManager.GetDatabaseClient(transactionId);
                dbClient.ExecuteStoredProcedure(storedProcName, dbArguments.ToArray());
            }
        }
    }
}
