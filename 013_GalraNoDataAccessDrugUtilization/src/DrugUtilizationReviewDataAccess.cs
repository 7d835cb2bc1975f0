/*
 * Reads drug utilization review data from the main database and writes DUR audit events. It covers
 * patient allergies, pediatric and geriatric precautions, drug-to-allergy matches, drug-to-drug
 * interactions and diagnosis contraindications. Most public methods build a SQL string, bind
 * SmartParams, open a fresh DatabaseClient from Settings, and read through a SmartDataTable or
 * SmartDataReader. Table results are wrapped in an EntityHelper of the contract type. The class
 * holds no fields, so calls share nothing but the database. DbSupportsICD10 chooses between two
 * query families on each call, SQLIsBlankDateStatement supplies the shared "still active" date
 * test, and SetMonographData adds monograph text to interaction rows after the interaction queries
 * return.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ServiceModel;
using System.Text;
using GalraNo.Contract.ClinicalChart;
using GalraNo.Contract.DrugUtilizationReview;
using GalraNo.Core;
using GalraNo.Data;
using GalraNo.iFX.Core;
using GalraNo.iFX.Data;
using GalraNo.iFX.Data.Entity;
using RenvoVo.Server;

namespace GalraNo.DataAccess.DrugUtilizationReview
{
	/// <summary>
	/// The class has no fields. Each operation opens and disposes its own DatabaseClient, except
	/// AddMedDURAudit when it is given a transaction, so the methods can be called in any order and
	/// none depends on an earlier call.
	/// </summary>
	[InProcServiceBehavior]
    [IxlaTra]
	public class DrugUtilizationReviewDataAccess : InProcServiceBase, IDrugUtilizationReviewDataAccess
	{
        /// <summary>
        /// TransactionScopeRequired = false lets the operation run without an ambient WCF
        /// transaction. The read uses its own connection.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<PatientAllergy> GetIneffectiveAllergies(Guid personId)
        {
            IEnumerable<PatientAllergy> pallergies = null;
            List<SmartParam> sparams = new List<SmartParam>();
            // Returns this person's patient_allergy rows with allergy_type_id 6 or 9. The person
            // id is bound as @person_id rather than written into the SQL text, so the name must
            // match the WHERE clause.
            sparams.Add(new SmartParam("@person_id", personId, ParameterDirection.Input));

            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT DISTINCT pa.uniq_id, ");
            sb.Append(" pa.enterprise_id,");
            sb.Append(" pa.practice_id,");
            sb.Append(" pa.location_id,");
            sb.Append(" pa.provider_id,");
            sb.Append(" pa.person_id,");
            sb.Append(" pa.enc_id,");
            sb.Append(" pa.date_onset,");
            sb.Append(" pa.allergy_id,");
            sb.Append(" pa.allergy_type_id,");
            // These four columns are returned as NULL for every row, so the result still contains
            // drug_allergy_id, description, note and snomed_concept_id although patient_allergy
            // supplies no values for them here.
            sb.Append(" null as drug_allergy_id,");
            sb.Append(" null as description,");
            sb.Append(" null as note,");
            sb.Append(" null as snomed_concept_id,");
            sb.Append(" pa.allergy_type,");
            sb.Append(" pa.rxn_desc,");
            sb.Append(" pa.date_resolved,");
            sb.Append(" pa.allergy_comment,");
            sb.Append(" pa.created_by,");
            sb.Append(" pa.create_timestamp,");
            sb.Append(" pa.modified_by,");
            sb.Append(" pa.modify_timestamp,");
            sb.Append(" pa.create_timestamp_tz,");
            sb.Append(" pa.modify_timestamp_tz ");
            sb.Append("FROM patient_allergy pa ");
            // DISTINCT over a select list that includes uniq_id only collapses rows that are
            // identical in every selected column.
            sb.Append("WHERE person_id = @person_id AND allergy_type_id IN (6, 9) ");

            // EntityHelper is constructed inside both using blocks, while the SmartDataTable and
            // its connection are still open. Both are disposed before the method returns.
            using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                using (SmartDataTable smartTbl = new SmartDataTable(sb.ToString(), dbClient, sparams.ToArray()))
                {
                    pallergies = new EntityHelper<PatientAllergy>(smartTbl);
                }
            }

            return pallergies;
        }

        /// <summary>
        /// Looks up geriatric precautions for one gcn_seqno. The subquery over rgerigc0 turns the
        /// sequence number into geri_code values, and the outer query reads those codes' rows from
        /// rgerima0.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<GeriatricPrecaution> GetGeriatricPrecautions(int gcnSeqNo)
        {
            IEnumerable<GeriatricPrecaution> gpreca = null;

            List<SmartParam> sparams = new List<SmartParam>();

            // The name @gcn_seqno must match the placeholder inside the subquery.
            sparams.Add(new SmartParam("@gcn_seqno", gcnSeqNo, ParameterDirection.Input));

            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT geri_code, geri_desc, geri_sl, geri_rnl, geri_hep, geri_card, geri_pulm, ");
            sb.Append("geri_neur, geri_end, geri_cmnt ");
            sb.Append("FROM rgerima0 ");
            sb.Append("WHERE geri_code IN ");
            // Because the filter is IN (subquery), a geri_code linked to the gcn_seqno several
            // times still yields each of its rgerima0 rows once, not once per link. An unknown
            // gcn_seqno yields no rows.
            sb.Append("(SELECT geri_code FROM rgerigc0 WHERE gcn_seqno = @gcn_seqno)");

            using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                using (SmartDataTable smartTbl = new SmartDataTable(sb.ToString(), dbClient, sparams.ToArray()))
                {
                    gpreca = new EntityHelper<GeriatricPrecaution>(smartTbl);
                }
            }

            return gpreca;
        }

        /// <summary>
        /// Pediatric counterpart of GetGeriatricPrecautions. rpedigc0 maps the gcn_seqno to
        /// pedi_code values, and rpedima0 supplies each code's description, pedi_sl, the pedi_minag
        /// and pedi_maxag columns and pedi_prctn.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<PediatricPrecaution> GetPediatricPrecautions(int gcnSeqNo)
        {
            IEnumerable<PediatricPrecaution> ppreca = null;

            List<SmartParam> sparams = new List<SmartParam>();

            sparams.Add(new SmartParam("@gcn_seqno", gcnSeqNo, ParameterDirection.Input));

            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT pedi_code, pedi_desc, pedi_sl, pedi_minag, pedi_maxag, pedi_prctn ");
            sb.Append("FROM rpedima0 ");
            sb.Append("WHERE pedi_code IN ");
            // An unknown gcn_seqno leaves the subquery empty, so the result has no rows.
            sb.Append("(SELECT pedi_code FROM rpedigc0 WHERE gcn_seqno = @gcn_seqno)");

            using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                using (SmartDataTable smartTbl = new SmartDataTable(sb.ToString(), dbClient, sparams.ToArray()))
                {
                    ppreca = new EntityHelper<PediatricPrecaution>(smartTbl);
                }
            }

            return ppreca;
        }

        /// <summary>
        /// Returns the comments text of each in-use override entry for a provider, in sort_order
        /// order. provider_id and sort_order are selected, but only comments is copied out.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<string> GetAuditOverrideList(Guid providerId)
        {
            // The list starts empty, so a provider with no matching rows gets an empty list, never
            // null.
            List<String> overrideList = new List<string>();

            List<SmartParam> sparams = new List<SmartParam>();
            sparams.Add(new SmartParam("@provider_id", providerId, ParameterDirection.Input));

            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT provider_id, sort_order, comments ");
            sb.Append("FROM dur_audit_override_xref ");
            sb.Append("WHERE provider_id = @provider_id ");
            // in_use_ind = 'Y' drops entries not flagged in use. ORDER BY sort_order fixes the
            // order in which callers receive the texts.
            sb.Append("AND in_use_ind = 'Y' ORDER BY sort_order");

            using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                // Rows are read one at a time, and each row adds exactly one string to the list.
                using (SmartDataReader reader = new SmartDataReader(sb.ToString(), dbClient, sparams.ToArray()))
                {
                    while (reader.Read())
                    {
                        overrideList.Add(reader["comments"].ToString());
                    }
                }
            }

            return overrideList;
        }

        /// <summary>
        /// Writes one DUR audit event through the stored procedure ng_med_audit_dur. If
        /// transactionId is Guid.Empty it uses its own connection; otherwise it uses the connection
        /// registered for that transaction.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public void AddMedDURAudit(DrugInteractionProblem dip, Guid auditId, Guid transactionId)
        {
            int code = 0;
            String result = String.Empty;

            List<SmartParam> sparams = new List<SmartParam>();

            // po_result_code and po_result_message are InputOutput parameters, seeded with 0 and
            // an empty string before the call.
            var poResult = new SmartParam("po_result_code", code, ParameterDirection.InputOutput);
            var poMessage = new SmartParam("po_result_message", result, ParameterDirection.InputOutput);

            // Where IsNullOrEmpty reports true for a text field of the DrugInteractionProblem,
            // string.Empty is sent instead of the original value. For example, a null Warning goes
            // to the procedure as an empty event_text.
            var eventData = dip.Cause.IsNullOrEmpty() ? string.Empty : dip.Cause;
            var eventText = dip.Warning.IsNullOrEmpty() ? string.Empty : dip.Warning;
            var causativeAgents = dip.CauseText.IsNullOrEmpty() ? string.Empty : dip.CauseText;
            var overrideText = dip.OverrideText.IsNullOrEmpty() ? string.Empty : dip.OverrideText;

            sparams.Add(poResult);
            sparams.Add(poMessage);
            // auditId is passed through unchanged as uniq_audit_id. uniq_event_id is a new Guid on
            // every call, so two calls with the same auditId still carry different event ids.
            sparams.Add(new SmartParam("uniq_audit_id", auditId, ParameterDirection.Input));
            sparams.Add(new SmartParam("created_by", dip.CreatedBy, ParameterDirection.Input));
            sparams.Add(new SmartParam("event_type_id", dip.EventType, ParameterDirection.Input));
            // dur_source and dur_action are sent as 1 on every call, whatever the problem holds.
            sparams.Add(new SmartParam("dur_source", 1, ParameterDirection.Input));
            sparams.Add(new SmartParam("dur_action", 1, ParameterDirection.Input));
            sparams.Add(new SmartParam("event_data", eventData, ParameterDirection.Input));
            sparams.Add(new SmartParam("event_text", eventText, ParameterDirection.Input));
            sparams.Add(new SmartParam("uniq_event_id", Guid.NewGuid(), ParameterDirection.Input));
            sparams.Add(new SmartParam("causative_agent", causativeAgents, ParameterDirection.Input));
            sparams.Add(new SmartParam("override_text", overrideText, ParameterDirection.Input));

            string storProcName = "ng_med_audit_dur";

            // Guid.Empty means there is no caller transaction, so a new connection is opened, used
            // for this one procedure call and disposed here.
            if (transactionId == Guid.Empty)
            {
                using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
                {
                    // The time-zone reference is built from the server's current time on this same
                    // connection and the session's time zone. One ReferenceId value is used for
                    // both the create and modify stamps.
                    ServerDateTime serverTime = new ServerDateTime(dbClient.TimeZoneDbHelper, dbClient.TimeZoneDbHelper.ServerNow, Session.TimeZone);
                    sparams.Add(new SmartParam("create_timestamp_tz", serverTime.ReferenceId, ParameterDirection.Input));
                    sparams.Add(new SmartParam("modify_timestamp_tz", serverTime.ReferenceId, ParameterDirection.Input));

                    dbClient.ExecuteStoredProcedure(storProcName, sparams.ToArray());
                }
            }
            else
            {
                // The connection registered for transactionId is fetched from
                // SmartTransactionManager. It is not wrapped in using, so this method does not
                // dispose it, and its lifetime stays with the owner of the transaction.
                DatabaseClient transactionalDbClient = SmartTransactionManager.GetDatabaseClient(transactionId);
                ServerDateTime transServerTime = new ServerDateTime(transactionalDbClient.TimeZoneDbHelper, transactionalDbClient.TimeZoneDbHelper.ServerNow, Session.TimeZone);
                sparams.Add(new SmartParam("create_timestamp_tz", transServerTime.ReferenceId, ParameterDirection.Input));
                sparams.Add(new SmartParam("modify_timestamp_tz", transServerTime.ReferenceId, ParameterDirection.Input));

                // The procedure runs on the same client as the rest of that transaction's work,
                // with the stamps taken from that client's server time.
                transactionalDbClient.ExecuteStoredProcedure(storProcName, sparams.ToArray());
            }
        }

        /// <summary>
        /// Returns allergy-master rows linked to a drug's hicl_seqno. hiclseqnohic expands the
        /// hicl_seqno into hic_seqn values, dammstr gives each value's dam_agcsp and dam_agccs
        /// codes, and hictbl supplies hic_root and hic_desc.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<DrugAllergyMaster> GetDrugToAllergyInteractions(int hiclSeqno)
        {
            IEnumerable<DrugAllergyMaster> dam = null;

            List<SmartParam> sparams = new List<SmartParam>();

            sparams.Add(new SmartParam("@hicl_seqno", hiclSeqno, ParameterDirection.Input));

            StringBuilder sb = new StringBuilder();
            // d.hic_seqn is returned three times, as allergy_id, hicl_seqno and hic_seqn. All
            // three columns therefore carry the same number, and the hicl_seqno column holds
            // d.hic_seqn, not the input value.
            sb.Append("SELECT distinct d.hic_seqn as allergy_id,hic_root,d.hic_seqn as hicl_seqno,d.hic_seqn as hic_seqn,hic_desc as description , d.dam_agcsp,d.dam_agccs ");
            // The comma joins with equality tests in WHERE act as inner joins. A dammstr row is
            // dropped unless matching damacsdesc, damagcdesc, hiclseqnohic and hictbl rows all
            // exist, even though nothing is selected from c or s.
            sb.Append("FROM dammstr d, damacsdesc c, damagcdesc s, hiclseqnohic hs ,hictbl h  WHERE c.dam_agccs = d.dam_agccs AND ");
            sb.Append("s.dam_agcsp = d.dam_agcsp AND d.hic_seqn = hs.hic_seqn and  d.hic_seqn = h.hic_seqn   AND  hs.hicl_seqno = @hicl_seqno");
            

            using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                using (SmartDataTable smartTbl = new SmartDataTable(sb.ToString(), dbClient, sparams.ToArray()))
                {
                    dam = new EntityHelper<DrugAllergyMaster>(smartTbl);
                }
            }

            return dam;
        }

        /// <summary>
        /// Starts from one hic_seqn rather than a hicl_seqno. Returns that value's dammstr rows
        /// with the descriptions dam_agccsd and dam_agcspd from the two description tables.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<DrugAllergyMaster> GetAllergyToDrugInteractions(int hicSeqno)
        {
            IEnumerable<DrugAllergyMaster> dam = null;

            List<SmartParam> sparams = new List<SmartParam>();

            sparams.Add(new SmartParam("@hic_seqno", hicSeqno, ParameterDirection.Input));

            StringBuilder sb = new StringBuilder();
            // As in GetDrugToAllergyInteractions, hic_seqn is repeated under allergy_id and
            // hicl_seqno, so the result has the same three identical columns.
            sb.Append("SELECT DISTINCT d.hic_seqn as allergy_id, d.hic_seqn,d.hic_seqn as hicl_seqno, d.dam_agcsp, ");
            sb.Append("d.dam_agccs, c.dam_agccsd, s.dam_agcspd ");
            sb.Append("FROM dammstr d, damacsdesc c, damagcdesc s ");
            sb.Append("WHERE c.dam_agccs = d.dam_agccs ");
            sb.Append("AND s.dam_agcsp = d.dam_agcsp ");
            sb.Append("AND d.hic_seqn = @hic_seqno");

            using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                using (SmartDataTable smartTbl = new SmartDataTable(sb.ToString(), dbClient, sparams.ToArray()))
                {
                    dam = new EntityHelper<DrugAllergyMaster>(smartTbl);
                }
            }

            return dam;
        }

        /// <summary>
        /// Returns allergy_mstr entries whose allergy_id, cast to an integer, equals one of the
        /// hic_seqn values of the given hicl_seqno, together with their dammstr codes and hic_root.
        /// Only allergy types 1 and 3 qualify.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<DrugAllergyMaster> GetMedicationDAMList(int hiclSeqn)
        {
            IEnumerable<DrugAllergyMaster> osDAM = null;

            List<SmartParam> parameters = new List<SmartParam>();

            parameters.Add(new SmartParam("@hicl_seqn", hiclSeqn, ParameterDirection.Input));

            var sql = new StringBuilder();

            sql.Append("SELECT DISTINCT am.allergy_id,d.hic_seqn ,d.hic_seqn as hicl_seqno,h.hic_root,d.dam_agcsp,d.dam_agccs,am.description,");
            // rxn_desc and intolerance_ind come back NULL because no patient is involved. Their
            // presence gives the result the same named columns that GetPatientAllergyDAMList fills
            // from patient_allergy.
            sql.Append("NULL AS rxn_desc,NULL AS intolerance_ind FROM hiclseqnohic hs INNER JOIN allergy_mstr am ");
            // The CAST compares allergy_id as a number, so for example an allergy_id of '00123'
            // matches hic_seqn 123.
            sql.Append("ON hs.hic_seqn = CAST(am.Allergy_ID AS INT) INNER JOIN hictbl h ON  h.hic_seqn = hs.hic_seqn ");
            sql.Append("INNER JOIN dammstr d ON d.hic_seqn = h.hic_seqn WHERE hs.hicl_seqno = @hicl_seqn AND am.allergy_type_id IN (1, 3)");
            
            using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                using (SmartDataTable smartTbl = new SmartDataTable(sql.ToString(), dbClient, false, parameters.ToArray()))
                {
                    osDAM = new EntityHelper<DrugAllergyMaster>(smartTbl);
                }
            }
            return osDAM;
        }

        /// <summary>
        /// Lists the patient's unresolved allergies that map to dammstr, combining two matches. The
        /// first branch links the patient allergy id to dammstr.dam_agcsp, and the second links it
        /// to dammstr.hic_seqn. UNION removes rows repeated across the branches, and ORDER BY 1
        /// sorts the merged result by its first column, allergy_id.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<DrugAllergyMaster> GetPatientAllergyDAMList(Guid patientId)
        {
            IEnumerable<DrugAllergyMaster> dam = null;

            List<SmartParam> sparams = new List<SmartParam>();

            // The SQL text refers to @person_id in both UNION branches.
            sparams.Add(new SmartParam("@person_id", patientId, ParameterDirection.Input));
            sparams.Add(new SmartParam("@patient_id", patientId, ParameterDirection.Input));

            StringBuilder sb = new StringBuilder(100);
            sb.Append("SELECT DISTINCT am.allergy_id,d.hic_seqn,h.hic_root,d.dam_agcsp,d.dam_agccs,am.description,");
            sb.Append("pa.rxn_desc,pa.intolerance_ind,pa.practice_id FROM dammstr d INNER JOIN patient_allergy pa ON CAST(pa.allergy_id AS INT) = d.dam_agcsp ");
            // The allergy_mstr join requires allergy_id and allergy_type_id to match together, and
            // only types 1, 2 and 3 are kept.
            sb.Append("INNER JOIN allergy_mstr am ON (pa.allergy_id = am.allergy_id AND pa.allergy_type_id = am.allergy_type_id  AND  ");
            sb.Append("pa.allergy_type_id IN(1,2,3))  INNER JOIN hictbl h ON h.hic_seqn = d.hic_seqn   WHERE pa.person_id = @person_id AND  ");
            // The first branch also limits enterprise_id to '00001'. An allergy counts as active
            // when date_resolved is NULL, '' or '00000000', or is later than today. CONVERT style
            // 112 gives today as yyyymmdd text, so the string comparison follows calendar order
            // for 8-digit values. Because the test is strict, a date_resolved equal to today's
            // text is dropped.
            sb.Append("pa.enterprise_id = '00001' AND  (pa.date_resolved IS NULL OR pa.date_resolved = '' OR pa.date_resolved = '00000000' ");
            // The second branch returns NULL for hic_seqn. Its rows therefore differ from
            // first-branch rows (unless d.hic_seqn is itself NULL), and UNION keeps both when one
            // allergy matches both ways.
            sb.Append("OR pa.date_resolved > CONVERT(varchar, GETDATE(), 112) ) UNION SELECT DISTINCT am.allergy_id, null as hic_seqn, h.hic_root,");
            sb.Append("d.dam_agcsp, d.dam_agccs, am.description, p.rxn_desc, p.intolerance_ind,p.practice_id FROM dammstr d INNER JOIN ");
            sb.Append("patient_allergy p on CAST(p.allergy_id AS INT) = d.hic_seqn INNER JOIN allergy_mstr am on (am.allergy_id = p.allergy_id and ");
            sb.Append("am.allergy_type_id = p.allergy_type_id and p.allergy_type_id in(1,2,3)) INNER JOIN hictbl h ON h.hic_seqn = d.hic_seqn WHERE ");
            sb.Append("p.person_id = @person_id  AND  (p.date_resolved IS NULL OR p.date_resolved = '' ");
            sb.Append("OR p.date_resolved = '00000000' OR p.date_resolved > CONVERT(varchar, GETDATE(), 112) ) ORDER BY 1");

            using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                using (SmartDataTable smartTbl = new SmartDataTable(sb.ToString(), dbClient, sparams.ToArray()))
                {
                    dam = new EntityHelper<DrugAllergyMaster>(smartTbl);
                }
            }

            return dam;
        }

        /// <summary>
        /// Finds the patient's medications that interact with the drug given by gcn_seqno. The
        /// subquery collects 32000 minus each interaction code of that drug, and the outer query
        /// keeps patient medications whose own codes fall in that set. For example, if the drug
        /// carries di_code 100, medications carrying di_code 31900 match.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<DrugInteraction> GetPatientDrugInteractionList(Guid patientId, int gcnSeqNo)
        {
            IEnumerable<DrugInteraction> drugInt = null;
            List<DrugInteraction> drugInter = null;

            List<SmartParam> sparams = new List<SmartParam>();

            sparams.Add(new SmartParam("@person_id", patientId, ParameterDirection.Input));
            sparams.Add(new SmartParam("@gcn_seqno", gcnSeqNo, ParameterDirection.Input));

            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT dim.di_code, dim.di_desc, dim.sig_lvl, dim.mono_id, f.gcn_seqno, pm.date_stopped,pm.practice_id, ");
            // clinical_effect is read from the drug_inter_master row of the counterpart code,
            // 32000 minus dim.di_code, not from the matched row itself.
            sb.Append("(SELECT clinical_effect FROM drug_inter_master WHERE di_code = (32000-dim.di_code)) AS clinical_effect, ");
            // medication_name is the generic name when selected_generic_ind is 'Y' on the patient
            // medication, and the brand name otherwise.
            sb.Append("(CASE pm.selected_generic_ind WHEN 'Y' THEN f.generic_name ELSE f.brand_name END) AS medication_name ");
            sb.Append("FROM drug_inter_master dim ");
            sb.Append("INNER JOIN drug_inter_codes dic ON dim.di_code = dic.di_code ");
            sb.Append("INNER JOIN fdb_medication f ON dic.gcn_seqno = f.gcn_seqno ");
            sb.Append("INNER JOIN patient_medication pm ON f.ndc_id = pm.ndc_id ");
            // There is no date filter here, so stopped medications are returned too, together with
            // their date_stopped.
            sb.Append("WHERE pm.person_id = @person_id ");
            sb.Append(" AND dic.di_code IN ");
            sb.Append("(SELECT 32000-dim.di_code ");
            sb.Append(" FROM DRUG_INTER_MASTER dim ");
            sb.Append(" INNER JOIN drug_inter_codes dic ON dim.di_code = dic.di_code ");
            sb.Append(" AND dic.gcn_seqno = @gcn_seqno)");
            
            using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                using (SmartDataTable smartTbl = new SmartDataTable(sb.ToString(), dbClient, false, sparams.ToArray()))
                {
                    drugInt = new EntityHelper<DrugInteraction>(smartTbl);
                }
            }

            // Each entity goes through SetMonographData, which may run up to two queries for it,
            // and is then added to a new list. If drugInt were null, the method would return null
            // rather than an empty list.
            if (drugInt != null)
            {
                drugInter = new List<DrugInteraction>();

                for (int intIndex = 0; intIndex < drugInt.Count(); intIndex++)
                {
                    DrugInteraction drugInterObj = drugInt.ToArray()[intIndex];
                    SetMonographData(ref drugInterObj);
                    drugInter.Add(drugInterObj);
                }
            }
            return drugInter;
        }

        /// <summary>
        /// Builds a map from each RADIMEF0 effect code (adi_efftc) to its text (adi_efftxt), with
        /// the phrases "the latter drug" and "the former drug" removed from the text.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IDictionary<string, string> GetClinicalEffectCodes()
        {

            string sql =
                "select adi_efftc,adi_efftxt from RADIMEF0";

            IDictionary<string, string> results = new Dictionary<string, string>();

            using (var db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                using (var reader = new SmartDataReader(sql.ToString(), db))
                {
                    while (reader.Read())
                    {
                        string effectText = ((NGValue)reader["adi_efftxt"]).GetString();
                        // Replace removes every occurrence of the phrase, and text containing
                        // neither phrase is stored unchanged. For example, "may increase the
                        // effect of the latter drug" becomes "may increase the effect of ",
                        // keeping the trailing space.
                        if (effectText.Contains("the latter drug"))
                        {                           
                           effectText = effectText.Replace("the latter drug","");
			            }
                        if (effectText.Contains("the former drug"))
                        {
                             effectText = effectText.Replace("the former drug","");
                        }
                        // Dictionary.Add throws ArgumentException on a repeated key, so a
                        // duplicate adi_efftc in RADIMEF0 makes the whole call fail instead of
                        // overwriting.
                        results.Add(((NGValue)reader["adi_efftc"]).GetString(), effectText);
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Returns contraindications between one product, given by gcn_seqno and ndc_id, and the
        /// patient's recorded diagnoses, using the ICD9 or ICD10 query chosen by DbSupportsICD10.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<Contraindication> GetByPatientIdAndNewDiagnosis(Guid patientId, string gcnSeqNo, String ndcId)
        {
            IEnumerable<Contraindication> mdgEntities = null;

            var sqlParams = new List<SmartParam>();

            // Each value is bound twice, with suffixes 1 and 2, because the ICD10 query is an
            // EXCEPT whose two halves use their own placeholders. The ICD9 query refers only to
            // the suffix-1 names.
            sqlParams.Add(new SmartParam("@person_id1", patientId, ParameterDirection.Input));
            sqlParams.Add(new SmartParam("@person_id2", patientId, ParameterDirection.Input));
            sqlParams.Add(new SmartParam("@gcn_seq_no1", gcnSeqNo, ParameterDirection.Input));
            sqlParams.Add(new SmartParam("@gcn_seq_no2", gcnSeqNo, ParameterDirection.Input));
            sqlParams.Add(new SmartParam("@ndc_id1", ndcId, ParameterDirection.Input));
            sqlParams.Add(new SmartParam("@ndc_id2", ndcId, ParameterDirection.Input));

            // DbSupportsICD10 opens its own connection, so every call runs one extra query before
            // the main one.
            var isDbICD10Enabled = DbSupportsICD10();
            var diagnosisDurSql = isDbICD10Enabled ? GetDiagnosisDURForICD10Code() : GetDiagnosisDURForICD9Code();

            using (var dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                using (var smartTable = new SmartDataTable(diagnosisDurSql, dbClient, sqlParams.ToArray()))
                {
                    mdgEntities = new EntityHelper<Contraindication>(smartTable);
                }
            }

            return mdgEntities;
        }

        /// <summary>
        /// This method will get records based on patient id and the given diagnosis code (which will be either ICD9_code/ICD10_code based on the configuration).
        /// </summary>
        /// <param name="patientId">patient Id</param>
        /// <param name="icd9Code">ICD9_Code/ICD10_Code</param>
        /// <returns>List of Contraindication</returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<Contraindication> GetByDiagnosisCode(Guid patientId, string icd9Code)
        {
            IEnumerable<Contraindication> mdgEntities = null;

            var sqlParams = new List<SmartParam>();

            // patientId is bound in its string form here, while GetByPatientIdAndNewDiagnosis
            // binds the Guid itself.
            sqlParams.Add(new SmartParam("@person_id1", patientId.ToString(), ParameterDirection.Input));
            sqlParams.Add(new SmartParam("@person_id2", patientId.ToString(), ParameterDirection.Input));
            sqlParams.Add(new SmartParam("@icd9_code1", icd9Code, ParameterDirection.Input));
            sqlParams.Add(new SmartParam("@icd9_code2", icd9Code, ParameterDirection.Input));

            var isDbICD10Enabled = DbSupportsICD10();
            // Both query variants join the patient's medications by gcn_seqno and ndc_id, and each
            // row's end_date carries that medication's date_stopped.
            var medDurForICDCodeSql = isDbICD10Enabled ? GetMedDURForICD10Code() : GetMedDURForICD9Code();

            using (var dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                using (var smartTable = new SmartDataTable(medDurForICDCodeSql, dbClient, false, sqlParams.ToArray()))
                {
                    mdgEntities = new EntityHelper<Contraindication>(smartTable);
                }
            }

            return mdgEntities;
        }

        /// <summary>
        /// Returns contraindications between every gcn_seqno in a hicl_seqno group and the
        /// patient's active diagnoses within one enterprise, ordered by fml_nav_code and then
        /// ddxcn_sl.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<Contraindication> GetByPatientIDAndHiclSeqNo(string PatientID, string EnterpriseID, int HiclSeqNo, bool bIncludeStoppedToday)  
        {
            StringBuilder sb = new StringBuilder();
            IEnumerable<Contraindication> mdgEntities = null;

            // The query differs for ICD9 and ICD10 databases.
            bool isDbICD10Enabled = DbSupportsICD10();

            if (!isDbICD10Enabled)      // build the ICD9 query
            {
                sb.Append("SELECT DISTINCT ");
                sb.Append("                r.ddxcn, ");
                sb.Append("                r.dxid, ");
                sb.Append("                r.ddxcn_sl, ");
                sb.Append("                s.fml_nav_code, ");
                sb.Append("                x.dxid_desc56, ");
                // The three medication columns are NULL because no medication table is joined in
                // this query.
                sb.Append("                null as generic_indicator, ");
                sb.Append("                null as generic_name, ");
                sb.Append("                null as brand_name, ");
                // Both branches alias their search code column as search_icd, so the result column
                // name is the same whichever table set is used.
                sb.Append("                s.search_icd9m as search_icd,p.practice_id ");
                sb.Append("FROM            rfmlisr0 s ");
                sb.Append("INNER JOIN      rddcmma1 r ");
                sb.Append("ON              s.RELATED_DXID = r.DXID ");
                sb.Append("INNER JOIN      rfmldx0 x ");
                sb.Append("ON              s.related_dxid = x.dxid ");
                sb.Append("INNER JOIN      rddcmg0 rdd ");
            }
            else        // build the ICD10 query
            {
                sb.Append("SELECT DISTINCT ");
                sb.Append("                r.ddxcn, ");
                sb.Append("                r.dxid, ");
                sb.Append("                r.ddxcn_sl, ");
                sb.Append("                s.fml_nav_code, ");
                sb.Append("                x.dxid_desc56, ");
                sb.Append("                null as generic_indicator, ");
                sb.Append("                null as generic_name, ");
                sb.Append("                null as brand_name, ");
                sb.Append("                s.search_icd_cd as search_icd,p.practice_id ");
                sb.Append("FROM            rfmlisr1 s ");
                sb.Append("INNER JOIN      rddcmma1 r ");
                sb.Append("ON              s.RELATED_DXID = r.DXID ");
                sb.Append("INNER JOIN      rfmldx0 x ");
                sb.Append("ON              s.related_dxid = x.dxid ");
                sb.Append("INNER JOIN      rddcmg0 rdd ");
            }
            // From here the text is shared by both branches, except for the patient_diagnosis
            // match and the icd9cm_code_mstr join below.
            sb.Append("ON              r.ddxcn = rdd.ddxcn ");

            sb.Append("INNER JOIN      patient_diagnosis p ");
            if (isDbICD10Enabled)
            {
                // With the ICD10 tables, patient_diagnosis.icd9cm_code_id is matched against
                // search_icd_cd and icd9cm_code_mstr is LEFT JOINed. In the other branch the match
                // is on search_icd9m with an INNER JOIN.
                sb.Append("ON              s.search_icd_cd = p.icd9cm_code_id ");

                sb.Append("LEFT JOIN       icd9cm_code_mstr d ");
                sb.Append("ON              d.icd9cm_code_id = p.icd9cm_code_id ");
            }
            else
            {
                sb.Append("ON              s.search_icd9m = p.icd9cm_code_id ");


                sb.Append("INNER JOIN      icd9cm_code_mstr d ");
                sb.Append("ON              d.icd9cm_code_id = p.icd9cm_code_id ");
            }
            sb.Append("WHERE           rdd.gcn_seqno IN ");
            sb.Append("                               (SELECT DISTINCT gcn_seqno ");
            sb.Append("                                FROM            GCNSEQNOTBL ");
            // HiclSeqNo is written into the SQL text as an integer literal; for example, 1234
            // produces "hicl_seqno = 1234". The subquery then expands that value to all of its
            // gcn_seqno values.
            sb.Append("                                WHERE           hicl_seqno = " + HiclSeqNo + ") ");
            sb.Append("AND             s.fml_clin_code = '03' ");
            sb.Append("AND             d.icd9cm_code_type = 'D' ");
            sb.Append("AND p.person_id = @person_id AND p.enterprise_id = @enterprise_id AND ");
            // The generated test keeps diagnoses whose date_resolved is blank or later than today.
            // With bIncludeStoppedToday true, a diagnosis resolved today is kept as well.
            sb.Append(SQLIsBlankDateStatement("p.date_resolved", bIncludeStoppedToday));
            sb.Append("ORDER BY        s.fml_nav_code, r.ddxcn_sl ");

            var sqlParams = new List<SmartParam>();
            // PatientID and EnterpriseID are bound as the strings given; the hicl_seqno filter is
            // not a parameter.
            sqlParams.Add(new SmartParam("@person_id", PatientID, ParameterDirection.Input));
            sqlParams.Add(new SmartParam("@enterprise_id", EnterpriseID, ParameterDirection.Input));

            using (var dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                using (var smartTable = new SmartDataTable(sb.ToString(), dbClient, false, sqlParams.ToArray()))
                {
                    mdgEntities = new EntityHelper<Contraindication>(smartTable);
                }
            }

            return mdgEntities;
        }

        /// <summary>
        /// Finds the patient's active medications in one enterprise that interact with any drug in
        /// a hicl_seqno group. The query is the UNION of two branches split on reprndc_ind, and
        /// monograph text is attached to each resulting row.
        /// </summary>
        public IEnumerable<DrugInteraction> GetPatientDrugInteractionListByHiclSeqNo(string PersonID, string EnterpriseId, int HiclSeqNo, bool bIncludeToday)
        {
            // Initialized to an empty list but replaced by the EntityHelper below. The method
            // returns drugInteractionsList, not this variable.
            IEnumerable<DrugInteraction> drugInteractions = new List<DrugInteraction>();
            List<DrugInteraction> drugInteractionsList = null;

            StringBuilder sb = new StringBuilder("SELECT dim.di_code,");
            // di_desc and clinical_effect both come from the counterpart row, 32000 minus
            // dim.di_code. For example, a patient medication matched with code 31900 shows the
            // description stored under 100.
            sb.Append("(SELECT di_desc FROM drug_inter_master WHERE di_code = (32000-dim.di_code)) AS di_desc,");
            sb.Append("dim.sig_lvl,dim.mono_id,");
            sb.Append("(SELECT clinical_effect FROM drug_inter_master WHERE di_code = (32000-dim.di_code)) AS clinical_effect,");
            sb.Append("f.gcn_seqno,");
            sb.Append("(CASE pm.selected_generic_ind WHEN 'Y' THEN f.generic_name ELSE f.brand_name END) AS medication_name,");
            sb.Append("pm.date_stopped,pm.practice_id ");
            // First branch: medications with reprndc_ind 'N' reach their interaction codes through
            // fdb_medication by ndc_id, and their name is the generic or brand name chosen by
            // selected_generic_ind.
            sb.Append(" FROM patient_medication pm INNER JOIN fdb_medication f ON f.ndc_id = pm.ndc_id INNER JOIN ");
            sb.Append("drug_inter_codes dic ON dic.gcn_seqno = f.gcn_seqno INNER JOIN drug_inter_master dim ON dim.di_code = dic.di_code ");
            sb.Append("WHERE pm.person_id = @person_id1 AND pm.enterprise_id = @enterprise_id1 AND ");
            // The active-medication test. With bIncludeToday true, a medication stopped today
            // still counts.
            sb.Append(SQLIsBlankDateStatement("pm.date_stopped", bIncludeToday));
            sb.Append(" AND pm.reprndc_ind = 'N' ");
            sb.Append(" AND dic.di_code IN ");
            // The set of codes that interact with the group: 32000 minus each di_code of every
            // gcn_seqno that belongs to HiclSeqNo.
            sb.Append("(SELECT DISTINCT 32000-dim.di_code ");
            sb.Append(" FROM DRUG_INTER_MASTER dim ");
            sb.Append(" INNER JOIN drug_inter_codes dic ON dim.di_code = dic.di_code ");
            sb.Append(" AND dic.gcn_seqno IN ");
            sb.Append("                    (SELECT  gcn_seqno ");
            sb.Append("                     FROM    GCNSEQNOTBL ");
            sb.Append("                     WHERE   hicl_seqno = " + HiclSeqNo + ")) ");
            // UNION drops rows that are identical across the two branches, and also duplicates
            // within a branch.
            sb.Append(" UNION ");
            sb.Append(" SELECT      dim.di_code, ");
            sb.Append("            (SELECT di_desc ");
            sb.Append("             FROM   drug_inter_master ");
            sb.Append("             WHERE  di_code = (32000-dim.di_code)) AS di_desc, ");
            sb.Append("             dim.sig_lvl, ");
            sb.Append("             dim.mono_id, ");
            sb.Append("            (SELECT clinical_effect ");
            sb.Append("             FROM   drug_inter_master ");
            sb.Append("             WHERE  di_code = (32000-dim.di_code)) AS clinical_effect, ");
            // Second branch: medications with reprndc_ind 'Y' are matched through their own
            // gcn_seqno. Their name is the medication_name stored on the patient medication rather
            // than one from fdb_medication.
            sb.Append("             pm.gcn_seqno, ");
            sb.Append("             pm.medication_name AS medication_name, ");
            sb.Append("             pm.date_stopped,pm.practice_id ");
            sb.Append(" FROM        patient_medication pm ");
            sb.Append(" INNER JOIN  GCNSEQNOTBL gh ");
            sb.Append(" ON          pm.gcn_seqno = gh.gcn_seqno ");
            sb.Append(" INNER JOIN  drug_inter_codes dic ");
            sb.Append(" ON          dic.gcn_seqno IN ");
            sb.Append("                             (SELECT DISTINCT gcn_seqno ");
            sb.Append("                              FROM            GCNSEQNOTBL ");
            // The subquery is correlated on gh.hicl_seqno, so one patient gcn_seqno is widened to
            // every gcn_seqno in its hicl group before the interaction codes are compared.
            sb.Append("                              WHERE           hicl_seqno = gh.hicl_seqno) ");
            sb.Append(" INNER JOIN  drug_inter_master dim ");
            sb.Append(" ON          dim.di_code = dic.di_code ");
            sb.Append(" WHERE       pm.person_id = @person_id2 AND pm.enterprise_id = @enterprise_id2 ");
            sb.Append(" AND         pm.reprndc_ind = 'Y' AND ");
            sb.Append(SQLIsBlankDateStatement("pm.date_stopped", bIncludeToday));
            sb.Append(" AND         dic.di_code IN ");
            sb.Append("                          (SELECT      32000-dim.di_code ");
            sb.Append("                           FROM        DRUG_INTER_MASTER dim ");
            sb.Append("                           INNER JOIN  drug_inter_codes dic ");
            sb.Append("                           ON          dim.di_code = dic.di_code ");
            sb.Append("                           AND         dic.gcn_seqno IN ");
            sb.Append("                                                      (SELECT  gcn_seqno ");
            sb.Append("                                                       FROM    GCNSEQNOTBL ");
            sb.Append("                                                       WHERE   hicl_seqno = " + HiclSeqNo + ")) ");

            List<SmartParam> sparams = new List<SmartParam>();
            // Each UNION branch has its own person and enterprise placeholders, so both pairs are
            // bound to the same two values.
            sparams.Add(new SmartParam("@person_id1", PersonID, ParameterDirection.Input));
            sparams.Add(new SmartParam("@enterprise_id1", EnterpriseId, ParameterDirection.Input));
            sparams.Add(new SmartParam("@person_id2", PersonID, ParameterDirection.Input));
            sparams.Add(new SmartParam("@enterprise_id2", EnterpriseId, ParameterDirection.Input));

            using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                using (SmartDataTable smartTbl = new SmartDataTable(sb.ToString(), dbClient, false, sparams.ToArray()))
                {
                    drugInteractions = new EntityHelper<DrugInteraction>(smartTbl);
                }
            }

            // As in GetPatientDrugInteractionList, each row runs through SetMonographData before
            // it is added to the returned list.
            if (drugInteractions != null)
            {
                drugInteractionsList = new List<DrugInteraction>();
                for (int intIndex = 0; intIndex < drugInteractions.Count(); intIndex++)
                {
                    DrugInteraction drugInterObj = drugInteractions.ToArray()[intIndex];
                    SetMonographData(ref drugInterObj);
                    drugInteractionsList.Add(drugInterObj);
                }
            }
            return drugInteractionsList;
        }

        /// <summary>
        /// The same lookup as GetPediatricPrecautions, but over every gcn_seqno in a hicl_seqno
        /// group. A pedi_code linked to several of them still yields each of its rpedima0 rows
        /// once, because of IN.
        /// </summary>
        public IEnumerable<PediatricPrecaution> GetPediatricPrecautionsByHiclSeqNo(int HiclSeqNo)
        {
            IEnumerable<PediatricPrecaution> pediatricPrecautions = null;
            StringBuilder sb = new StringBuilder("SELECT pedi_code,pedi_desc,pedi_sl,pedi_minag,pedi_maxag,pedi_prctn FROM rpedima0");

            sb.Append(" WHERE pedi_code IN ");
            sb.Append("(SELECT DISTINCT pedi_code FROM rpedigc0 WHERE gcn_seqno IN ");
            sb.Append("                               (SELECT DISTINCT gcn_seqno ");
            sb.Append("                                FROM            GCNSEQNOTBL ");
            // HiclSeqNo is written into the SQL as a literal, so the parameter list passed below
            // stays empty.
            sb.Append("                                WHERE           hicl_seqno = " + HiclSeqNo + ")) ");

            List<SmartParam> sparams = new List<SmartParam>();

            using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                using (SmartDataTable smartTbl = new SmartDataTable(sb.ToString(), dbClient, false, sparams.ToArray()))
                {
                    pediatricPrecautions = new EntityHelper<PediatricPrecaution>(smartTbl);
                }
            }

            return pediatricPrecautions;
        }

        /// <summary>
        /// Geriatric counterpart of GetPediatricPrecautionsByHiclSeqNo, reading rgerigc0 and
        /// rgerima0 for every gcn_seqno in the hicl_seqno group.
        /// </summary>
        public IEnumerable<GeriatricPrecaution> GetGeriatricPrecautionsByHiclSeqNo(int HiclSeqNo)
        {
            IEnumerable<GeriatricPrecaution> gpreca = null;
            StringBuilder sb = new StringBuilder("SELECT geri_code,geri_desc,geri_sl,geri_rnl,geri_hep,geri_card,geri_pulm,geri_neur,geri_end,geri_cmnt FROM rgerima0");

            sb.Append(" WHERE geri_code IN ");
            sb.Append("(SELECT DISTINCT geri_code FROM rgerigc0 WHERE gcn_seqno IN ");
            sb.Append("                               (SELECT DISTINCT gcn_seqno ");
            sb.Append("                                FROM            GCNSEQNOTBL ");
            sb.Append("                                WHERE           hicl_seqno = " + HiclSeqNo + ")) ");

            List<SmartParam> sparams = new List<SmartParam>();

            using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                using (SmartDataTable smartTbl = new SmartDataTable(sb.ToString(), dbClient, false, sparams.ToArray()))
                {
                    gpreca = new EntityHelper<GeriatricPrecaution>(smartTbl);
                }
            }

            return gpreca;
        }

        /// <summary>
        /// Chooses the query family for the contraindication methods. The sysobjects query returns
        /// one row per object named rfmlisr1 or rfmlisx0, so a count of exactly 2 selects the ICD10
        /// queries. With only one of them present the count is 1, and the ICD9 queries are used.
        /// </summary>
        private Boolean DbSupportsICD10()
        {
            using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance,Settings.MainDbDriver,Settings.MainDbConnectionString))
            {
                using (SmartDataTable smartTbl = new SmartDataTable("SELECT 1 FROM sysobjects WHERE name IN ('rfmlisr1', 'rfmlisx0')", dbClient))
                {
                    return smartTbl.Count == 2;
                }
            }
        }

        /// <summary>
        /// SQL for GetByDiagnosisCode without the ICD10 tables. It matches the diagnosis code
        /// against rfmlisr0.search_icd9m and goes through rddcmma1 and rddcmg0 to the patient's
        /// medications.
        /// </summary>
        private string GetMedDURForICD9Code()
        {
            var builder = new StringBuilder();

            builder.Append(" SELECT DISTINCT r.ddxcn, r.dxid, r.ddxcn_sl, s.fml_nav_code, x.dxid_desc56, f.generic_indicator, ");
            builder.Append(" f.ndc_id, f.gcn_seqno, f.generic_name, f.brand_name, s.search_icd9m, p.date_stopped as end_date ");
            builder.Append(" FROM rfmlisr0 s ");
            builder.Append(" INNER JOIN rddcmma1 r ON s.RELATED_DXID = r.DXID ");
            builder.Append(" INNER JOIN rfmldx0 x ON s.related_dxid = x.dxid ");
            builder.Append(" INNER JOIN rddcmg0 rdd ON r.ddxcn = rdd.ddxcn ");
            builder.Append(" INNER JOIN fdb_medication f ON rdd.gcn_seqno = f.gcn_seqno ");
            // Joining on both gcn_seqno and ndc_id ties each fdb_medication row to the exact
            // product on the patient medication.
            builder.Append(" INNER JOIN patient_medication p ON p.gcn_seqno = rdd.gcn_seqno AND p.ndc_id = f.ndc_id ");
            builder.Append(" WHERE p.person_id = @person_id1 ");
            builder.Append(" AND s.fml_clin_code = '03' ");
            builder.Append(" AND s.search_icd9m = @icd9_code1 ");
            builder.Append(" ORDER BY s.fml_nav_code, r.ddxcn_sl ");

            return builder.ToString();
        }

        /// <summary>
        /// ICD10 form of the same query, built on rfmlisr1. Through EXCEPT it removes rows whose
        /// search code, code type, related dxid and clinical code also appear together in rfmlisx0.
        /// </summary>
        private string GetMedDURForICD10Code()
        {
            var builder = new StringBuilder();

            builder.Append(" SELECT DISTINCT r.ddxcn, r.dxid, r.ddxcn_sl, s.fml_nav_code, x.dxid_desc56, f.generic_indicator, ");
            // search_icd_cd is aliased as search_icd9m so the result keeps the ICD9 query's column
            // name. EXCEPT matches columns by position and takes names from its first half, so the
            // second half needs no alias.
            builder.Append(" f.ndc_id, f.gcn_seqno, f.generic_name, f.brand_name, s.search_icd_cd as search_icd9m, p.date_stopped as end_date  ");
            builder.Append(" FROM rfmlisr1 s  ");
            builder.Append(" INNER JOIN rddcmma1 r ON s.RELATED_DXID = r.DXID ");
            builder.Append(" INNER JOIN rfmldx0 x ON s.related_dxid = x.dxid ");
            builder.Append(" INNER JOIN rddcmg0 rdd ON r.ddxcn = rdd.ddxcn ");
            builder.Append(" INNER JOIN fdb_medication f ON rdd.gcn_seqno = f.gcn_seqno ");
            builder.Append(" INNER JOIN patient_medication p ON p.gcn_seqno = rdd.gcn_seqno AND p.ndc_id = f.ndc_id ");
            builder.Append(" WHERE p.person_id = @person_id1 ");
            builder.Append(" AND s.fml_clin_code = '03' AND s.search_icd_cd = @icd9_code1 ");
            // EXCEPT returns distinct rows, and the closing ORDER BY sorts the final set.
            builder.Append(" EXCEPT ");
            builder.Append(" SELECT DISTINCT r.ddxcn, r.dxid, r.ddxcn_sl, s.fml_nav_code, x.dxid_desc56, f.generic_indicator, ");
            builder.Append(" f.ndc_id, f.gcn_seqno, f.generic_name, f.brand_name, s.search_icd_cd, p.date_stopped as end_date ");
            builder.Append(" FROM rfmlisr1 s ");
            builder.Append(" INNER JOIN rddcmma1 r ON s.RELATED_DXID = r.DXID ");
            builder.Append(" INNER JOIN rfmldx0 x ON s.related_dxid = x.dxid ");
            builder.Append(" INNER JOIN rddcmg0 rdd ON r.ddxcn = rdd.ddxcn ");
            builder.Append(" INNER JOIN rfmlisx0 l ON l.search_icd_cd = s.search_icd_cd ");
            builder.Append(" AND l.icd_cd_type = s.icd_cd_type AND l.related_dxid = s.related_dxid AND l.fml_clin_code = s.fml_clin_code ");
            builder.Append(" INNER JOIN fdb_medication f ON rdd.gcn_seqno = f.gcn_seqno ");
            builder.Append(" INNER JOIN patient_medication p ON p.gcn_seqno = rdd.gcn_seqno AND p.ndc_id = f.ndc_id ");
            builder.Append(" WHERE p.person_id = @person_id2 ");
            // The second half uses the suffix-2 placeholders, which is why GetByDiagnosisCode
            // binds each value twice.
            builder.Append(" AND s.fml_clin_code = '03' AND s.search_icd_cd = @icd9_code2 ");
            builder.Append(" ORDER BY s.fml_nav_code, r.ddxcn_sl ");

            return builder.ToString();
        }

        /// <summary>
        /// SQL for GetByPatientIdAndNewDiagnosis without the ICD10 tables. It links the given
        /// product's gcn_seqno and ndc_id to the patient's diagnoses and reports date_resolved as
        /// end_date.
        /// </summary>
        private string GetDiagnosisDURForICD9Code()
        {
            var builder = new StringBuilder();

            builder.Append("SELECT DISTINCT r.ddxcn,r.dxid,r.ddxcn_sl,s.fml_nav_code,x.dxid_desc56,f.generic_indicator, ");
            builder.Append("f.generic_name,f.brand_name,s.search_icd9m, p.date_resolved as end_date ");
            builder.Append("FROM rfmlisr0 s ");
            builder.Append("INNER JOIN rddcmma1 r ON s.RELATED_DXID = r.DXID ");
            builder.Append("INNER JOIN rfmldx0 x ON s.related_dxid = x.dxid ");
            builder.Append("INNER JOIN rddcmg0 rdd ON r.ddxcn = rdd.ddxcn ");
            builder.Append("INNER JOIN fdb_medication f ON rdd.gcn_seqno = f.gcn_seqno ");
            builder.Append("INNER JOIN patient_diagnosis p ON s.search_icd9m = p.icd9cm_code_id ");
            builder.Append("INNER JOIN icd9cm_code_mstr d ON d.icd9cm_code_id = p.icd9cm_code_id ");
            builder.Append("WHERE f.gcn_seqno = @gcn_seq_no1 ");
            builder.Append("AND f.ndc_id = @ndc_id1 ");
            builder.Append("AND s.fml_clin_code = '03' ");
            builder.Append("AND d.icd9cm_code_type = 'D' ");
            builder.Append("AND p.person_id = @person_id1 ");
            builder.Append("ORDER BY s.fml_nav_code, r.ddxcn_sl");

            return builder.ToString();
        }

        /// <summary>
        /// ICD10 form, built on rfmlisr1. EXCEPT removes rows that rfmlisx0 lists for the same
        /// search code, code type, related dxid and clinical code, where that rfmlisx0 row's
        /// clin_drug_group equals r.ddxcn.
        /// </summary>
        private string GetDiagnosisDURForICD10Code()
        {
            var builder = new StringBuilder();

            builder.Append(" SELECT DISTINCT r.ddxcn, r.dxid, r.ddxcn_sl, s.fml_nav_code, x.dxid_desc56, f.generic_indicator, f.generic_name, ");
            // Unlike the ICD9 query, this one also returns practice_id and keeps the column name
            // search_icd_cd.
            builder.Append(" f.brand_name, s.search_icd_cd, p.date_resolved as end_date,p.practice_id ");
            builder.Append(" FROM rfmlisr1 s ");
            builder.Append(" INNER JOIN rddcmma1 r ON s.RELATED_DXID = r.DXID ");
            builder.Append(" INNER JOIN rfmldx0 x ON s.related_dxid = x.dxid ");
            builder.Append(" INNER JOIN rddcmg0 rdd ON r.ddxcn = rdd.ddxcn ");
            builder.Append(" INNER JOIN fdb_medication f ON rdd.gcn_seqno = f.gcn_seqno  ");
            builder.Append(" INNER JOIN patient_diagnosis p ON s.search_icd_cd = p.icd9cm_code_id ");
            builder.Append(" INNER JOIN icd9cm_code_mstr d ON d.icd9cm_code_id = p.icd9cm_code_id ");
            builder.Append(" WHERE f.gcn_seqno = @gcn_seq_no1 AND f.ndc_id = @ndc_id1 ");
            builder.Append(" AND s.fml_clin_code = '03' AND d.icd9cm_code_type = 'D' ");
            builder.Append(" AND p.person_id = @person_id1 ");
            builder.Append(" EXCEPT ");
            builder.Append(" SELECT DISTINCT r.ddxcn, r.dxid, r.ddxcn_sl, s.fml_nav_code, x.dxid_desc56, f.generic_indicator, f.generic_name, ");
            builder.Append(" f.brand_name, s.search_icd_cd, p.date_resolved as end_date,p.practice_id ");
            builder.Append(" FROM rfmlisr1 s ");
            builder.Append(" INNER JOIN rddcmma1 r ON s.RELATED_DXID = r.DXID ");
            builder.Append(" INNER JOIN rfmldx0 x ON s.related_dxid = x.dxid ");
            builder.Append(" INNER JOIN rddcmg0 rdd ON r.ddxcn = rdd.ddxcn ");
            builder.Append(" INNER JOIN fdb_medication f ON rdd.gcn_seqno = f.gcn_seqno ");
            builder.Append(" INNER JOIN patient_diagnosis p ON s.search_icd_cd = p.icd9cm_code_id ");
            builder.Append(" INNER JOIN icd9cm_code_mstr d ON d.icd9cm_code_id = p.icd9cm_code_id ");
            builder.Append(" INNER JOIN rfmlisx0 l ON l.search_icd_cd = s.search_icd_cd ");
            builder.Append(" AND l.icd_cd_type = s.icd_cd_type AND l.related_dxid = s.related_dxid ");
            builder.Append(" AND l.fml_clin_code = s.fml_clin_code ");
            builder.Append(" WHERE f.gcn_seqno = @gcn_seq_no2 AND f.ndc_id = @ndc_id2 ");
            // This condition narrows the removed rows to those whose rfmlisx0 clin_drug_group is
            // the row's own ddxcn.
            builder.Append(" AND r.ddxcn = l.clin_drug_group ");
            builder.Append(" AND s.fml_clin_code = '03' ");
            builder.Append(" AND d.icd9cm_code_type = 'D' ");
            builder.Append(" AND p.person_id = @person_id2 ");
            builder.Append(" ORDER BY s.fml_nav_code, r.ddxcn_sl ");

            return builder.ToString();
        }

        /// <summary>
        /// Builds a parenthesized SQL test that a yyyymmdd text column is blank or not yet past,
        /// with a leading space so callers can append it directly after "AND". For example, Prefix
        /// "p.date_resolved" with bIncludeToday false gives " (p.date_resolved IS NULL OR
        /// p.date_resolved = '' OR p.date_resolved = '00000000' OR p.date_resolved &gt;
        /// CONVERT(varchar, GETDATE(), 112) )". Prefix goes into the text verbatim.
        /// </summary>
        protected string SQLIsBlankDateStatement(string Prefix, bool bIncludeToday)
        {
            var sb = new StringBuilder(" (");
            sb.Append(Prefix);
            sb.Append(" IS NULL OR ");
            sb.Append(Prefix);
            sb.Append(" = '' OR ");
            sb.Append(Prefix);
            sb.Append(" = '00000000' OR ");
            sb.Append(Prefix);
            sb.Append(" >");
            // bIncludeToday turns > into >=, so a value equal to today's yyyymmdd text also
            // passes.
            if (bIncludeToday)
                sb.Append("= ");
            sb.Append(" CONVERT(varchar, GETDATE(), 112) )");
            return sb.ToString();
        }

        #region Private Method

        /// <summary>
        /// Fills the interaction's monograph title and body from drug_inter_mono when MonoId is
        /// above zero and the field is still empty. Each empty field costs one query on its own
        /// connection, and a MonoId of zero or less leaves both fields untouched.
        /// </summary>
        private void SetMonographData(ref DrugInteraction di)
        {
            if (di.MonoId > 0)
            {
                if (string.IsNullOrEmpty(di.MonographTitle))
                {
                    List<SmartParam> sparams = new List<SmartParam>();
                    sparams.Add(new SmartParam("@monograph_id", di.MonoId, ParameterDirection.Input));
                    StringBuilder sb = new StringBuilder();

                    sb.Append("SELECT mono_desc FROM drug_inter_mono ");
                    // The title is taken from the first row returned with mono_section 'T'. If
                    // there is no such row, MonographTitle keeps its previous value.
                    sb.Append("WHERE mono_id = @monograph_id AND mono_section = 'T'");

                    using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
                    {
                        using (SmartDataReader reader = new SmartDataReader(sb.ToString(), dbClient, sparams.ToArray()))
                        {
                            if (reader.Read())
                            {
                                di.MonographTitle = ((NGValue)reader["mono_desc"]).GetString();
                            }
                        }
                    }
                }

                if (string.IsNullOrEmpty(di.Monograph))
                {
                    List<SmartParam> sparams = new List<SmartParam>();
                    sparams.Add(new SmartParam("@monograph_id", di.MonoId, ParameterDirection.Input));
                    StringBuilder sb = new StringBuilder();
                    sb.Append("SELECT mono_desc FROM drug_inter_mono ");
                    // Body lines are all sections other than 'T', read in mono_line order.
                    sb.Append("WHERE mono_id = @monograph_id AND mono_section <> 'T' ");
                    sb.Append("ORDER BY mono_line");

                    var monographValue = new StringBuilder();
                    using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
                    {
                        using (SmartDataReader reader = new SmartDataReader(sb.ToString(), dbClient, sparams.ToArray()))
                        {
                            bool bLastLineWasWhitespace = false;

                            while (reader.Read())
                            {
                                string txtLine = ((NGValue)reader["mono_desc"]).GetString();

                                // Collapse and preserve whitespace lines
                                if (txtLine.Length == 0)
                                {
                                    bLastLineWasWhitespace = true;
                                    continue;
                                }
                                // A run of empty rows becomes one paragraph break, and only after
                                // some text. For example, rows "A", "", "", "B" give "A \n\nB ".
                                // Empty rows before the first text add nothing because
                                // monographValue is still empty, and trailing empty rows add
                                // nothing.
                                if (bLastLineWasWhitespace && monographValue.Length > 0)
                                {
                                    monographValue.Append("\n\n");
                                }
                                monographValue.Append(txtLine);
                                // Each text row is followed by one space, so consecutive rows join
                                // into a paragraph and the result ends with a space.
                                monographValue.Append(" ");
                                bLastLineWasWhitespace = false;
                            }
                            di.Monograph = monographValue.ToString();
                            // The body is cut to its first 8192 characters; shorter text is kept
                            // whole. When no body rows exist, Monograph becomes an empty string.
                            if (di.Monograph.Length > 8192)
                            {
                                di.Monograph = di.Monograph.Substring(0, 8192);
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
