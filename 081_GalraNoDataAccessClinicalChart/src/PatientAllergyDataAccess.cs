/*
 * Reads and writes a patient's allergy records, their reaction rows, the review audit entries that
 * mark allergies as reviewed, and each provider's list of allergy deletion reasons. Every public
 * operation either opens its own DatabaseClient or, when given a non-empty smart transaction id,
 * reuses the client that SmartTransactionManager holds for that transaction. Saving an allergy
 * runs in two phases: the patient_allergy row first through the private Add or Update, then its
 * reaction rows through Add2. Reading runs GetAllergies for the rows, then
 * GetPatientAllergyReactions and GetReactionDesc to rebuild each allergy's reaction text. Several
 * methods read Session for the user id, time zone, enterprise and practice, so they need an active
 * session.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ServiceModel;
using GalraNo.Core;
using GalraNo.Contract.ClinicalChart;
using RenvoVo.Server; 
using GalraNo.Data;
using GalraNo.iFX.Cache;
using GalraNo.iFX.Core;
using GalraNo.iFX.Data;
using GalraNo.iFX.Data.Entity;
using GalraNo.DataAccess.ClinicalChart;
using StructureMap;

namespace GalraNo.DataAccess.ClinicalChart
{
   /// <summary>
   /// Service class for the allergy contract. The enterprise and practice ids in its two fields are
   /// the only state kept between calls, and only Get reads them.
   /// </summary>
   [InProcServiceBehaviorAttribute]
   [IxlaTraAttribute]
   public class PatientAllergyDataAccess : InProcServiceBase, IPatientAllergyDataAccess
   {
      /// <summary>
      /// Enterprise filter for Get. It stays empty unless the constructor sets it or Get copies it
      /// from a non-null Session.
      /// </summary>
      private string m_enterpriseId = string.Empty;
      /// <summary>
      /// Practice filter for Get, used only when the chart is not enterprise-wide. It is set the
      /// same way as the enterprise id.
      /// </summary>
      private string m_practiceId = string.Empty;

      [DefaultConstructor]
      public PatientAllergyDataAccess() { }
      /// <summary>
      /// Lets a caller give the enterprise and practice ids directly. When Session is null, Get
      /// uses these values unchanged.
      /// </summary>
      public PatientAllergyDataAccess(string enterpriseId, string practiceId)
      {
         m_enterpriseId = enterpriseId;
         m_practiceId = practiceId;
      }

      #region IPatientAllergyDataAccess Members

      /// <summary>
      /// Returns the person's allergies keyed by UniqueId, with each RxnDesc rebuilt from that
      /// allergy's reaction rows. If two rows share a UniqueId, the later row replaces the earlier
      /// one in the dictionary.
      /// </summary>
      [OperationBehavior(TransactionScopeRequired = false)]
      public Dictionary<Guid, PatientAllergy> Get(Guid personId, bool enterpriseChart, Guid smartTransactionId)
      {
         // A live session takes priority over the ids given to the constructor, and it overwrites
         // the fields for later calls as well.
         if (Session != null)
         {
            m_enterpriseId = Session.EnterpriseId;
            m_practiceId = Session.PracticeId;
         }

         List<SmartParam> patientAllergyParams = new List<SmartParam>();
         string whereClause = "pa.enterprise_id = @enterpriseId";
         patientAllergyParams.Add(new SmartParam("@enterpriseId", m_enterpriseId, ParameterDirection.Input));
         // When enterpriseChart is true the practice filter is left out, so allergies from every
         // practice in the enterprise come back.
         if (!enterpriseChart)
         {
            whereClause += " AND pa.practice_id = @practiceId";
            patientAllergyParams.Add(new SmartParam("@practiceId", m_practiceId, ParameterDirection.Input));
         }
         // The allergy_mstr type match sits in the WHERE clause, not only in the join. Rows with
         // no matching master row are therefore filtered out here, which does not happen in
         // GetByUniqueId.
         whereClause += " AND pa.allergy_type_id = am.allergy_type_id and pa.person_id = @personId ";
         patientAllergyParams.Add(new SmartParam("@personId", personId, ParameterDirection.Input));

         IEnumerable<PatientAllergy> patientAllergies = null;
         Dictionary<Guid, PatientAllergy> tdic = new Dictionary<Guid, PatientAllergy>();
         // An empty transaction id means this call owns a short-lived connection and disposes it.
         // Otherwise the shared transaction's client is used and is not disposed here.
         if (smartTransactionId == Guid.Empty)
         {
            using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
               patientAllergies = GetAllergies(dbClient, whereClause, patientAllergyParams);
            }
         }
         else
         {
            DatabaseClient dbClient = SmartTransactionManager.GetDatabaseClient(smartTransactionId);
            patientAllergies = GetAllergies(dbClient, whereClause, patientAllergyParams);
         }

         // Reactions are always read on a fresh connection outside any smart transaction, for
         // every allergy of the person, with no enterprise or practice filter. GetReactionDesc
         // then picks out the rows for each allergy.
         IEnumerable<PatientAllergyReaction> allergyReactions = GetPatientAllergyReactions(personId);
         foreach (PatientAllergy item in patientAllergies)
         {
            // The stored rxn_desc value is replaced by text built from the reaction rows.
            item.RxnDesc = GetReactionDesc(item.UniqueId, allergyReactions);
            tdic[item.UniqueId] = item;
         }
         return tdic;
      }

      /// <summary>
      /// Loads one allergy by its unique id and returns null when no row matches. Unlike Get, it
      /// leaves RxnDesc as stored and does not rebuild it from reaction rows.
      /// </summary>
      public PatientAllergy GetByUniqueId(Guid uniqueId, Guid smartTransactionId)
      {
         List<SmartParam> patientAllergyParams = new List<SmartParam>();
         string whereClause = "pa.uniq_id = @uniqueId";
         patientAllergyParams.Add(new SmartParam("@uniqueId", uniqueId, ParameterDirection.Input));
         if (smartTransactionId == Guid.Empty)
         {
            using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
               return GetAllergies(dbClient, whereClause, patientAllergyParams).FirstOrDefault();
            }
         }
         else
         {
            DatabaseClient dbClient = SmartTransactionManager.GetDatabaseClient(smartTransactionId);
            return GetAllergies(dbClient, whereClause, patientAllergyParams).FirstOrDefault();
         }
      }

      /// <summary>
      /// Rewrites the allergy's main row, then replaces its reaction rows through Update2. With no
      /// shared transaction the two steps commit separately.
      /// </summary>
      [OperationBehavior(TransactionScopeRequired = false)]
      public void Update(PatientAllergy allergy, Guid smartTransactionId)
      {
         if (smartTransactionId == Guid.Empty)
         {
            using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
               dbClient.BeginSmartTransaction();
               Update(dbClient, allergy);
               dbClient.CommitSmartTransaction();
            }
         }
         else
         {
            DatabaseClient dbClient = SmartTransactionManager.GetDatabaseClient(smartTransactionId);
            Update(dbClient, allergy);
         }
         // Runs after the main row update, so the reaction rows are replaced even when the row
         // update matched nothing.
         Update2(allergy, smartTransactionId);
      }

      /// <summary>
      /// Replaces an allergy's reactions: it deletes every reaction row for the UniqueId, then
      /// inserts the current RxnDescList. With an empty transaction id the delete runs on its own
      /// connection with no smart transaction, and the inserts commit in a separate one.
      /// </summary>
      public void Update2(PatientAllergy allergy, Guid smartTransactionId)
      {
         Delete2(allergy.UniqueId, smartTransactionId);

         if (smartTransactionId == Guid.Empty)
         {
            using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
               dbClient.BeginSmartTransaction();
               Update2(dbClient, allergy);
               dbClient.CommitSmartTransaction();
            }
         }
         else
         {
            DatabaseClient dbClient = SmartTransactionManager.GetDatabaseClient(smartTransactionId);
            Update2(dbClient, allergy);
         }
      }
      /// <summary>
      /// Inserts the allergy row, then its reaction rows, as two phases. With no shared transaction
      /// each phase has its own connection and commit. Both phases overwrite the caller's audit
      /// fields on the allergy.
      /// </summary>
      [OperationBehavior(TransactionScopeRequired = false)]
      public void Add(PatientAllergy allergy, Guid smartTransactionId)
      {
         if (smartTransactionId == Guid.Empty)
         {
            using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
               dbClient.BeginSmartTransaction();
               Add(allergy, dbClient);
               dbClient.CommitSmartTransaction();
            }
         }
         else
         {
            DatabaseClient dbClient = SmartTransactionManager.GetDatabaseClient(smartTransactionId);
            Add(allergy, dbClient);
         }

         // Reaction rows are written only after the main row exists, which matches the order the
         // delete methods reverse.
         if (smartTransactionId == Guid.Empty)
         {
            using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
               dbClient.BeginSmartTransaction();
               Add2(allergy, dbClient);
               dbClient.CommitSmartTransaction();
            }
         }
         else
         {
            DatabaseClient dbClient = SmartTransactionManager.GetDatabaseClient(smartTransactionId);
            Add2(allergy, dbClient);
         }
      }
      /// <summary>
      /// Bulk form of Add. All main rows go in one transaction, then all reaction rows in a second.
      /// The allergies sequence is enumerated twice, so a deferred sequence is evaluated twice. An
      /// empty sequence writes nothing.
      /// </summary>
      [OperationBehavior(TransactionScopeRequired=false)]
      public void AddAllergies(IEnumerable<PatientAllergy> allergies, Guid smartTransactionId)
      {
         if (smartTransactionId == Guid.Empty)
         {
            using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
               dbClient.BeginSmartTransaction();
               foreach (PatientAllergy allergy in allergies)
               {
                  Add(allergy, dbClient);
               }
               dbClient.CommitSmartTransaction();
            }
         }
         else
         {
            DatabaseClient dbClient = SmartTransactionManager.GetDatabaseClient(smartTransactionId);
            foreach (PatientAllergy allergy in allergies)
            {
               Add(allergy, dbClient);
            }
         }
         // The second pass reads the audit fields that Add just set on each allergy, though Add2
         // sets them again with a newer server time.
         if (smartTransactionId == Guid.Empty)
         {
            using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
               dbClient.BeginSmartTransaction();
               foreach (PatientAllergy allergy in allergies)
               {
                  Add2(allergy, dbClient);
               }
               dbClient.CommitSmartTransaction();
            }
         }
         else
         {
            DatabaseClient dbClient = SmartTransactionManager.GetDatabaseClient(smartTransactionId);
            foreach (PatientAllergy allergy in allergies)
            {
               Add2(allergy, dbClient);
            }
         }
      }

      /// <summary>
      /// Deletes the allergy row, then its reaction rows through Delete2. With an empty transaction
      /// id each delete runs on its own connection without a smart transaction.
      /// </summary>
      [OperationBehavior(TransactionScopeRequired = false)]
      public void Delete(Guid personId, Guid uniqId, Guid smartTransactionId)
      {
         List<SmartParam> patientAllergyParams = new List<SmartParam>();
         string strSql = "DELETE FROM patient_allergy WHERE uniq_id = @uniqId";
         patientAllergyParams.Add(new SmartParam("@uniqId", uniqId, ParameterDirection.Input));
         if (smartTransactionId == Guid.Empty)
         {
            using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
               dbClient.ExecuteNonQuery(strSql, patientAllergyParams.ToArray());
            }
         }
         else
         {
            DatabaseClient dbClient = SmartTransactionManager.GetDatabaseClient(smartTransactionId);
            dbClient.ExecuteNonQuery(strSql, patientAllergyParams.ToArray());
         }
         Delete2(uniqId, smartTransactionId);
      }

      /// <summary>
      /// Removes every reaction row whose patient_allergy_id equals the id. An allergy with no
      /// reactions is left as it is.
      /// </summary>
      public void Delete2(Guid uniqId, Guid smartTransactionId)
      {
         List<SmartParam> patientAllergyParams = new List<SmartParam>();
         string strSql = "DELETE FROM patient_allergy_reactions WHERE patient_allergy_id = @uniqId";
         patientAllergyParams.Add(new SmartParam("@uniqId", uniqId, ParameterDirection.Input));
         if (smartTransactionId == Guid.Empty)
         {
            using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
               dbClient.ExecuteNonQuery(strSql, patientAllergyParams.ToArray());
            }
         }
         else
         {
            DatabaseClient dbClient = SmartTransactionManager.GetDatabaseClient(smartTransactionId);
            dbClient.ExecuteNonQuery(strSql, patientAllergyParams.ToArray());
         }
      }
      /// <summary>
      /// Marks each allergy as reviewed. All ids share one new audit id, so one review action
      /// groups its dur_audit rows. Each id is handled by ReviewOne on its own connection. The
      /// method returns true in every case that does not throw, including an empty list.
      /// </summary>
      [OperationBehavior(TransactionScopeRequired = false)]
      public bool ReviewAll(IEnumerable<Guid> uniqueIds)
      {
         Guid auditId = Guid.NewGuid();

         foreach (Guid uniqueId in uniqueIds)
         {
            ReviewOne(auditId, uniqueId);
         }
         return true;
      }
      /// <summary>
      /// Lists the provider's deletion reason texts, highest sort_order first. Because
      /// AddAllergyDeletionReason gives each new reason a higher number, the newest reason appears
      /// first.
      /// </summary>
      [OperationBehavior(TransactionScopeRequired = false)]
      public IEnumerable<string> GetReasonsByProviderId(Guid providerId)
      {
         List<SmartParam> patientParams = new List<SmartParam>();
         patientParams.Add(new SmartParam("@provider_id", providerId, ParameterDirection.Input));
         string strSql = "SELECT comments FROM allergy_delete_reason WHERE Provider_Id = @provider_id ORDER BY sort_order DESC";
         List<string> allergy_reasons = new List<string>();
         using(DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
         {
            using (SmartDataTable dt = new SmartDataTable(strSql, dbClient, patientParams.ToArray()))
            {
               foreach (SmartRow row in dt)
               {
                  allergy_reasons.Add(row["comments"].ToString());
               }
            }
         }
         return allergy_reasons;
      }

      /// <summary>
      /// Appends a deletion reason for the provider. The sort order is the provider's current
      /// reason count plus one. For example, a provider with 3 reasons gets sort_order 4. The count
      /// and the insert run on separate connections, and Session must be non-null for the user id.
      /// </summary>
      [OperationBehavior(TransactionScopeRequired = false)]
      public void AddAllergyDeletionReason(Guid providerId, string reason)
      {
         int sortOrder = GetSortOrderByProviderId(providerId);
         int userId = Session.UserId;
         string inUseInd = "Y";
         List<SmartParam> patientParams = new List<SmartParam>();
         patientParams.Add(new SmartParam("@provider_id1", providerId, ParameterDirection.Input));
         patientParams.Add(new SmartParam("@provider_id2", providerId, ParameterDirection.Input));
         patientParams.Add(new SmartParam("@reason", reason, ParameterDirection.Input));
         patientParams.Add(new SmartParam("@sort_order", sortOrder+1, ParameterDirection.Input));
         patientParams.Add(new SmartParam("@in_use_ind", inUseInd, ParameterDirection.Input));
         patientParams.Add(new SmartParam("@user_id1", userId, ParameterDirection.Input));
         patientParams.Add(new SmartParam("@user_id2", userId, ParameterDirection.Input));
         string strSql = " INSERT INTO allergy_delete_reason( ";
         strSql += " provider_id, comments, sort_order, in_use_ind, created_by, modified_by )";
         strSql += " VALUES ";
         strSql += "( @provider_id2,  @reason, @sort_order, @in_use_ind, @user_id1, @user_id2 )";

         using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
         {
            dbClient.ExecuteNonQuery(strSql, patientParams.ToArray());
         }
      }

      #endregion IPatientAllergyDataAccess Members

      #region Private Methods

      private IEnumerable<PatientAllergy> GetAllergies(DatabaseClient dbClient, string whereClause, List<SmartParam> parameters)
      {
         // The NOLOCK table hint is SQL Server syntax, so it is added only for that database type.
         // Other drivers get the plain table name.
         string withNolock = "";
         if (dbClient.DBType == DatabaseType.SqlServer)
         {
            withNolock = " WITH (NOLOCK) ";
         }

         string strSql = "SELECT pa.enterprise_id, pa.practice_id, pa.person_id, pa.enc_id, pa.allergy_id, ";
         strSql += "am.description, pa.date_onset, pa.date_resolved, pa.allergy_type, pa.allergy_comment, pa.location_id, pa.provider_id, ";
         // WhenReviewed and WhoReviewed come from the dur_audit row that ReviewOne wrote. That row
         // holds the review time and the reviewer's display name.
         strSql += "pa.uniq_id, pa.rxn_desc, pa.allergy_type_id, da.create_timestamp WhenReviewed, da.event_text WhoReviewed, ";
         strSql += "pa.source_product_id, pa.created_by, pa.modified_by, pa.create_timestamp_tz, pa.create_timestamp, pa.modify_timestamp_tz, ";
         strSql += "pa.modify_timestamp, pa.severity_code, pa.intolerance_ind, pa.causative_agent, pa.row_timestamp ";
         strSql += "FROM patient_allergy pa " + withNolock;
         strSql += "LEFT OUTER JOIN allergy_mstr am ON pa.allergy_id = am.allergy_id AND pa.allergy_type_id = am.allergy_type_id ";
         // A review row belongs to this allergy only when its audit_id matches and its event_data
         // holds the allergy's unique id as a 36-character string, which is how ReviewOne stores
         // it.
         strSql += "LEFT OUTER JOIN dur_audit da ON pa.audit_id = da.audit_id AND CAST(pa.uniq_id AS VARCHAR(36)) = da.event_data ";
         // The caller's fragment is pasted in as SQL text. Its values must arrive through the
         // matching SmartParam list, whose names must match the fragment's placeholders.
         strSql += "WHERE " + whereClause + " ";

         using (SmartDataTable patientAllergies = new SmartDataTable(strSql, dbClient, parameters.ToArray()))
         {
            // Each row of the result table is mapped to a PatientAllergy entity through
            // EntityHelper.
            return new EntityHelper<PatientAllergy>(patientAllergies);
         }
      }

      /// <summary>
      /// Loads one row per reaction for every allergy of the person. The left joins also give one
      /// row, with a null reaction, for an allergy that has no reactions, carrying the
      /// allergy-level severity code and its description.
      /// </summary>
      private IEnumerable<PatientAllergyReaction> GetPatientAllergyReactions(Guid PersonId)
      {
         using (var dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
         {
            List<SmartParam> patientAllergyParams = new List<SmartParam>();
            string withNolock = "";
            if (dbClient.DBType == DatabaseType.SqlServer)
            {
               withNolock = " WITH (NOLOCK) ";
            }
            string strSql = "SELECT pa.uniq_id as 'patient_allergy_id', pa.severity_code as allergy_severity_code,sev2.[description] as allergy_severity_desc,";
            strSql += " par.reaction_desc, par.severity_code,sev.[description] as severity_desc, par.rank ";
            strSql += " FROM patient_allergy pa " + withNolock;
            strSql += " LEFT JOIN patient_allergy_reactions par ON par.patient_allergy_id = pa.uniq_id";
            // Severity descriptions come from code_tables rows of the allergy severity type.
            // Separate joins resolve the reaction's own code and the allergy-level code.
            strSql += " LEFT JOIN code_tables sev ON sev.code = par.severity_code and sev.code_type=\u00A0'allergy_severity'\u00A0";
            strSql += " LEFT JOIN code_tables sev2 ON sev2.code = pa.severity_code and sev2.code_type=\u00A0'allergy_severity'\u00A0 ";
            strSql += "where pa.person_id = @PersonId";
            strSql += " order by par.severity_code";
            patientAllergyParams.Add(new SmartParam("@PersonId", PersonId, ParameterDirection.Input));
            using (SmartDataTable patientReactions = new SmartDataTable(strSql, dbClient, patientAllergyParams.ToArray()))
            {
               return (new EntityHelper<PatientAllergyReaction>(patientReactions));
            }
         }
      }

      /// <summary>
      /// Builds the display text for one allergy from the preloaded reaction rows, in three groups:
      /// normal entries, then entries with severity code 7, then entries with no severity. Each
      /// entry ends with ";" and the last ";" is removed. Example: Hives code 7 "D7", Rash code 3
      /// "D3", Cough code 0 with allergy code 0 gives "Rash (D3);Hives (D7);Cough".
      /// </summary>
      public string GetReactionDesc(Guid patientAllergyId, IEnumerable<PatientAllergyReaction> allergyReactions)
      {
         var patientAllergies = allergyReactions.Where(r => r.PatientAllergyId == patientAllergyId);
         string allergyReactionDescription = "";
         string SevereDesc = "";
         string NoneSeverity = "";
         // Sorting by severity code, highest first, fixes the order within each group, whatever
         // order the query returned.
         foreach (var item in patientAllergies.OrderByDescending(r => r.SeverityCode))
         {
            // A row with no reaction comes from an allergy with no reactions. It replaces, rather
            // than appends to, the normal group with the allergy-level severity, e.g. " (D2);",
            // whose leading space the later Trim removes.
            if (string.IsNullOrEmpty(item.ReactionDesc))
            {
               if (!string.IsNullOrEmpty(item.AllergySeverityDesc))
                  allergyReactionDescription = " (" + item.AllergySeverityDesc + ");";
            }
            else if (item.SeverityCode == 7)
            {
               SevereDesc = SevereDesc + item.ReactionDesc + " (" + item.SeverityDesc + ");";
            }
            else if (item.SeverityCode > 0)
            {
               allergyReactionDescription = allergyReactionDescription + item.ReactionDesc + " (" + item.SeverityDesc + ");";
            }
            else if(item.AllergySeverityCode == 7)
            {
               SevereDesc = SevereDesc + item.ReactionDesc + " (" + item.AllergySeverityDesc + ");";
            }
            else if (item.AllergySeverityCode > 0)
            {
               allergyReactionDescription = allergyReactionDescription + item.ReactionDesc + " (" + item.AllergySeverityDesc + ");";
            }
            else
            {
               NoneSeverity = NoneSeverity + item.ReactionDesc + ";";
            }
         }
         // Order of concatenation puts code-7 entries after the others no matter how they sorted.
         // An allergy with no matching rows yields an empty string, which skips the trim of the
         // trailing character.
         allergyReactionDescription = (allergyReactionDescription + SevereDesc + NoneSeverity).Trim();
         if (allergyReactionDescription.Length > 0)
            return allergyReactionDescription.Substring(0, allergyReactionDescription.Length - 1);
         return allergyReactionDescription;
      }
      /// <summary>
      /// Inserts the main patient_allergy row. It first stamps the entity's created and modified
      /// fields with the session user and the database server time in the session time zone. These
      /// values stay on the caller's object.
      /// </summary>
      private void Add(PatientAllergy allergy, DatabaseClient dbClient)
      {
         ServerDateTime dbTime = new ServerDateTime(dbClient.TimeZoneDbHelper, dbClient.TimeZoneDbHelper.ServerNow, Session.TimeZone);
         List<SmartParam> patientAllergyParams = new List<SmartParam>();

         allergy.CreatedBy = Session.UserId.ToString();
         allergy.CreatedWhen = dbTime.ServerTime;
         allergy.CreatedTimeZone = dbTime.ReferenceId;
         allergy.ModifiedWhen = allergy.CreatedWhen;
         allergy.ModifiedBy = Session.UserId.ToString();
         allergy.ModifiedTimeZone = dbTime.ReferenceId;

         string strSql = "INSERT INTO patient_allergy (uniq_id, enterprise_id, practice_id, person_id, enc_id, allergy_id, rxn_desc,date_onset, date_resolved, ";
         strSql += "allergy_type, allergy_comment, provider_id, location_id, created_by, create_timestamp, create_timestamp_tz, modified_by, ";
         strSql += "modify_timestamp, modify_timestamp_tz, allergy_type_id , source_product_id, intolerance_ind, causative_agent) ";
         strSql += "VALUES (@uniqId, @enterpriseId, @practiceId, @personId, @encounterId, @allergyId, @rxnDesc,@dateOnset, @dateResolved, ";
         strSql += "@allergyTP, @allergyComment, @providerId, @locationId, @createdBy, @createTimestamp, @createTimeZone, @modifiedBy, ";
         strSql += "@modifyTimestamp, @modifyTimeZone, @allergyTypeId, @sourceProductId, @intoleranceInd, @causativeAgent)";
         patientAllergyParams.Add(new SmartParam("@uniqId", allergy.UniqueId, ParameterDirection.Input));
         patientAllergyParams.Add(new SmartParam("@enterpriseId", allergy.EnterpriseId, ParameterDirection.Input));
         patientAllergyParams.Add(new SmartParam("@practiceId", allergy.PracticeId, ParameterDirection.Input));
         patientAllergyParams.Add(new SmartParam("@personId", allergy.PersonId, ParameterDirection.Input));
         patientAllergyParams.Add(new SmartParam("@encounterId", allergy.EncounterId, ParameterDirection.Input));
         patientAllergyParams.Add(new SmartParam("@allergyId", allergy.AllergyId, ParameterDirection.Input));
         patientAllergyParams.Add(new SmartParam("@rxnDesc", allergy.RxnDesc, ParameterDirection.Input));
         // Dates are stored as yyyyMMdd strings. DateTime.MinValue marks an unset date and is
         // written as an empty string.
         patientAllergyParams.Add(new SmartParam("@dateOnset", allergy.DateOnset == DateTime.MinValue ? "" : allergy.DateOnset.ToString("yyyyMMdd"), ParameterDirection.Input));
         patientAllergyParams.Add(new SmartParam("@dateResolved", allergy.DateResolved == DateTime.MinValue ? "" : allergy.DateResolved.ToString("yyyyMMdd"), ParameterDirection.Input));
         patientAllergyParams.Add(new SmartParam("@allergyTP", allergy.AllergyType ?? string.Empty, ParameterDirection.Input));
         patientAllergyParams.Add(new SmartParam("@allergyComment", allergy.AllergyComment, DBCommand.DbDataTypes.String, ParameterDirection.Input));
         patientAllergyParams.Add(new SmartParam("@providerId", allergy.ProviderId, ParameterDirection.Input));
         patientAllergyParams.Add(new SmartParam("@locationId", allergy.LocationId, ParameterDirection.Input));
         patientAllergyParams.Add(new SmartParam("@createdBy", allergy.CreatedBy, ParameterDirection.Input));
         patientAllergyParams.Add(new SmartParam("@createTimestamp", allergy.CreatedWhen, ParameterDirection.Input));
         patientAllergyParams.Add(new SmartParam("@createTimeZone", allergy.CreatedTimeZone, ParameterDirection.Input));
         patientAllergyParams.Add(new SmartParam("@modifiedBy", allergy.ModifiedBy, ParameterDirection.Input));
         patientAllergyParams.Add(new SmartParam("@modifyTimestamp", allergy.ModifiedWhen, ParameterDirection.Input));
         patientAllergyParams.Add(new SmartParam("@modifyTimeZone", allergy.ModifiedTimeZone, ParameterDirection.Input));
         // The allergy_type_id column is filled from LegacyTypeId. Get joins this column to
         // allergy_mstr, so the value decides whether the allergy is found again.
         patientAllergyParams.Add(new SmartParam("@allergyTypeId", allergy.LegacyTypeId, ParameterDirection.Input));
         patientAllergyParams.Add(new SmartParam("@sourceProductId", allergy.SourceProductId ?? string.Empty, DBCommand.DbDataTypes.String, ParameterDirection.Input));
         patientAllergyParams.Add(new SmartParam("@intoleranceInd", allergy.IntoleranceIndicator ?? "", DBCommand.DbDataTypes.String, ParameterDirection.Input));
         patientAllergyParams.Add(new SmartParam("@causativeAgent", allergy.CausativeAgent ?? string.Empty, DBCommand.DbDataTypes.String, ParameterDirection.Input));
         dbClient.ExecuteNonQuery(strSql, patientAllergyParams.ToArray());
      }

      /// <summary>
      /// Inserts one patient_allergy_reactions row per non-empty entry in RxnDescList, after
      /// restamping the audit fields with a fresh server time. RxnSeverityCodeList must have an
      /// entry at every index used, and a null RxnDescList inserts nothing.
      /// </summary>
      private void Add2(PatientAllergy allergy, DatabaseClient dbClient)
      {
         ServerDateTime dbTime = new ServerDateTime(dbClient.TimeZoneDbHelper, dbClient.TimeZoneDbHelper.ServerNow, Session.TimeZone);
         allergy.CreatedBy = Session.UserId.ToString();
         allergy.CreatedWhen = dbTime.ServerTime;
         allergy.CreatedTimeZone = dbTime.ReferenceId;
         allergy.ModifiedWhen = allergy.CreatedWhen;
         allergy.ModifiedBy = Session.UserId.ToString();
         allergy.ModifiedTimeZone = dbTime.ReferenceId;
         if (allergy.RxnDescList != null)
         {
            for (int i = 0; i < allergy.RxnDescList.Count; i++)
            {
               if (!string.IsNullOrEmpty(allergy.RxnDescList[i]))
               {
                  // The reaction code comes from the cached list of entries whose delete indicator
                  // is 'N', matched exactly by description. SingleOrDefault throws if two such
                  // entries share the description, and returns null when none match.
                  string snomedCode = ListCache.Lists.AllergyReactions.Where(ar => ar.DeleteIndicator.Equals('N') && ar.Description.Equals(allergy.RxnDescList[i])).Select(ar => ar.SnomedCode).SingleOrDefault();
                  if (snomedCode == null)
                  {
                     snomedCode = string.Empty;
                  }
                  List<SmartParam> patientAllergyParams = new List<SmartParam>();
                  string strSql = "";
                  // Rank follows the position in the list, including skipped empty entries. For
                  // example, ["Rash", "", "Hives"] gives ranks 1 and 3.
                  int rank = i + 1;
                  // An empty severity string or -1 means no severity, so the insert leaves out the
                  // severity_code column. Any other value must parse as an integer, or
                  // Convert.ToInt32 throws.
                  if (!string.IsNullOrEmpty(allergy.RxnSeverityCodeList[i]) && Convert.ToInt32(allergy.RxnSeverityCodeList[i]) != -1)
                  {
                     strSql = "INSERT INTO patient_allergy_reactions (patient_allergy_id, reaction_desc, reaction_code, ";
                     strSql += "created_by,  modified_by, create_timestamp, modify_timestamp, severity_code, rank ) ";
                     strSql += "VALUES (@patient_allergy_id, @reaction_desc, @reaction_code, @created_by,  @modified_by, @create_timestamp, @modify_timestamp,@severity_code,@rank)";
                     patientAllergyParams.Add(new SmartParam("@patient_allergy_id", allergy.UniqueId, ParameterDirection.Input));
                     patientAllergyParams.Add(new SmartParam("@reaction_desc", allergy.RxnDescList[i], ParameterDirection.Input));
                     patientAllergyParams.Add(new SmartParam("@reaction_code", snomedCode, ParameterDirection.Input));
                     patientAllergyParams.Add(new SmartParam("@created_by", allergy.CreatedBy, ParameterDirection.Input));
                     patientAllergyParams.Add(new SmartParam("@modified_by", allergy.ModifiedBy, ParameterDirection.Input));
                     patientAllergyParams.Add(new SmartParam("@create_timestamp", allergy.CreatedWhen, ParameterDirection.Input));
                     patientAllergyParams.Add(new SmartParam("@modify_timestamp", allergy.ModifiedWhen, ParameterDirection.Input));
                     patientAllergyParams.Add(new SmartParam("@rank", rank, ParameterDirection.Input));
                     patientAllergyParams.Add(new SmartParam("@severity_code", Convert.ToInt32(allergy.RxnSeverityCodeList[i]), ParameterDirection.Input));
                  }
                  else
                  {
                     strSql = "INSERT INTO patient_allergy_reactions (patient_allergy_id, reaction_desc, reaction_code, ";
                     strSql += "created_by,  modified_by, create_timestamp, modify_timestamp, rank ) ";
                     strSql += "VALUES (@patient_allergy_id, @reaction_desc, @reaction_code, @created_by,  @modified_by, @create_timestamp, @modify_timestamp,@rank)";
                     patientAllergyParams.Add(new SmartParam("@patient_allergy_id", allergy.UniqueId, ParameterDirection.Input));
                     patientAllergyParams.Add(new SmartParam("@reaction_desc", allergy.RxnDescList[i], ParameterDirection.Input));
                     patientAllergyParams.Add(new SmartParam("@reaction_code", snomedCode, ParameterDirection.Input));
                     patientAllergyParams.Add(new SmartParam("@created_by", allergy.CreatedBy, ParameterDirection.Input));
                     patientAllergyParams.Add(new SmartParam("@modified_by", allergy.ModifiedBy, ParameterDirection.Input));
                     patientAllergyParams.Add(new SmartParam("@create_timestamp", allergy.CreatedWhen, ParameterDirection.Input));
                     patientAllergyParams.Add(new SmartParam("@modify_timestamp", allergy.ModifiedWhen, ParameterDirection.Input));
                     patientAllergyParams.Add(new SmartParam("@rank", rank, ParameterDirection.Input));
                  }
                  dbClient.ExecuteNonQuery(strSql, patientAllergyParams.ToArray());
               }
            }
         }
      }

      /// <summary>
      /// Looks up the reaction code for a description directly in allergy_rxns_mstr. It returns the
      /// first matching row's value, or an empty string when no row matches.
      /// </summary>
      private string GetReactionCode(string reaction)
      {
         string code = string.Empty;
         string strSql = "SELECT snomed_code FROM allergy_rxns_mstr WHERE description = @description";
         using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
         {
            using (DBCommand dbCommand = dbClient.CreateDBCommand(strSql.ToString(), new SmartParam("@description", reaction)))
            {
               using (var reader = dbCommand.ExecuteReader(System.Data.CommandBehavior.Default))
               {
                  if (reader.Read())
                     code = reader[0].ToString();
               }
            }
         }
         return code;
      }

      /// <summary>
      /// Updates the editable fields of the allergy row: dates, reaction text, comment and
      /// intolerance flag. It always clears severity_code and stamps modified fields from the
      /// session and server time. Unlike Add, it does not write these audit values back to the
      /// entity.
      /// </summary>
      private void Update(DatabaseClient dbClient, PatientAllergy allergy)
      {
         ServerDateTime dbTime = new ServerDateTime(dbClient.TimeZoneDbHelper, dbClient.TimeZoneDbHelper.ServerNow, Session.TimeZone);
         List<SmartParam> patientAllergyParams = new List<SmartParam>();

         string strSql = "UPDATE patient_allergy SET date_onset=@dateOnset, date_resolved=@dateResolved, severity_code = null, rxn_desc=@rxnDesc,";
         strSql += "allergy_comment=@allergyComment, intolerance_ind=@intoleranceInd, ";
         strSql += "modified_by=@modifiedBy, modify_timestamp=@modifyTimestamp, modify_timestamp_tz=@modifyTimeZone ";
         strSql += "WHERE uniq_id = @uniqId";
         patientAllergyParams.Add(new SmartParam("@dateOnset", allergy.DateOnset == DateTime.MinValue ? "" : allergy.DateOnset.ToString("yyyyMMdd"), ParameterDirection.Input));
         patientAllergyParams.Add(new SmartParam("@dateResolved", allergy.DateResolved == DateTime.MinValue ? "" : allergy.DateResolved.ToString("yyyyMMdd"), ParameterDirection.Input));
         patientAllergyParams.Add(new SmartParam("@allergyComment", allergy.AllergyComment ?? "", ParameterDirection.Input));
         patientAllergyParams.Add(new SmartParam("@intoleranceInd", allergy.IntoleranceIndicator ?? "", ParameterDirection.Input));
         patientAllergyParams.Add(new SmartParam("@modifiedBy", Session.UserId, ParameterDirection.Input));
         patientAllergyParams.Add(new SmartParam("@modifyTimestamp", dbTime.ServerTime, ParameterDirection.Input));
         patientAllergyParams.Add(new SmartParam("@modifyTimeZone", dbTime.ReferenceId, ParameterDirection.Input));
         patientAllergyParams.Add(new SmartParam("@uniqId", allergy.UniqueId, ParameterDirection.Input));
         patientAllergyParams.Add(new SmartParam("@rxnDesc", allergy.RxnDesc, ParameterDirection.Input));
         dbClient.ExecuteNonQuery(strSql, patientAllergyParams.ToArray());
      }

      /// <summary>
      /// Re-inserts the allergy's current reaction rows. The caller must delete the old rows first,
      /// as the public Update2 does through Delete2, or the rows are duplicated.
      /// </summary>
      private void Update2(DatabaseClient dbClient, PatientAllergy allergy)
      {
         Add2(allergy, dbClient);
      }

      /// <summary>
      /// Writes one dur_audit review entry for an allergy, then points the allergy's audit_id at it
      /// so GetAllergies can join the reviewer and time. It runs on its own connection with no
      /// smart transaction.
      /// </summary>
      private bool ReviewOne(Guid auditId, Guid uniqueId)
      {
         using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
         {
            ServerDateTime dbTime = new ServerDateTime(dbClient.TimeZoneDbHelper, dbClient.TimeZoneDbHelper.ServerNow, Session.TimeZone);
            // The reviewer's name is built as first name, middle initial and last name, separated
            // by spaces, from the cached user list. If the session user is not cached the name is
            // null.
            string userName = ListCache.Lists.Users.Where(users => users.UserId == Session.UserId)
                                                    .Select(users => users.FirstName + " " + users.MiddleInitial + " " + users.LastName)
                                                    .SingleOrDefault();
            // Each audit row gets its own new id, while auditId is shared across the whole
            // ReviewAll batch.
            Guid uniqId = Guid.NewGuid();
            List<SmartParam> durAuditParams = new List<SmartParam>();
            string strSql = "INSERT INTO dur_audit (audit_id, uniq_id, created_by, modified_by, event_type_id, event_data, ";
            strSql += "event_text, dur_source, dur_action, causative_agent, override_text, create_timestamp_tz, modify_timestamp_tz) ";
            strSql += "VALUES (@auditId, @uniqId, @createdBy, @modifiedBy, @eventTypeId, @eventData, ";
            strSql += "@eventText, @durSource, @durAction, @causitiveAgent, @overrideText, @createTZ, @modifyTZ)";
            durAuditParams.Add(new SmartParam("@auditId", auditId, ParameterDirection.Input));
            durAuditParams.Add(new SmartParam("@uniqId", uniqId, ParameterDirection.Input));
            durAuditParams.Add(new SmartParam("@createdBy", Session.UserId, ParameterDirection.Input));
            durAuditParams.Add(new SmartParam("@modifiedBy", Session.UserId, ParameterDirection.Input));
            durAuditParams.Add(new SmartParam("@eventTypeId", 6, ParameterDirection.Input));
            // The allergy id stored as event_data is what GetAllergies compares against the string
            // form of uniq_id.
            durAuditParams.Add(new SmartParam("@eventData", uniqueId, ParameterDirection.Input));
            durAuditParams.Add(new SmartParam("@eventText", userName, ParameterDirection.Input));
            durAuditParams.Add(new SmartParam("@durSource", 2, ParameterDirection.Input));
            durAuditParams.Add(new SmartParam("@durAction", 1, ParameterDirection.Input));
            durAuditParams.Add(new SmartParam("@causitiveAgent", "NA", ParameterDirection.Input));
            durAuditParams.Add(new SmartParam("@overrideText", "NA", ParameterDirection.Input));
            durAuditParams.Add(new SmartParam("@createTZ", dbTime.ReferenceId, ParameterDirection.Input));
            durAuditParams.Add(new SmartParam("@modifyTZ", dbTime.ReferenceId, ParameterDirection.Input));

            // The allergy is linked to the audit row only if the insert reported an affected row.
            // A later review replaces the link, so only the latest review shows.
            if (dbClient.ExecuteNonQuery(strSql, durAuditParams.ToArray()) > 0)
            {
               List<SmartParam> paramList = new List<SmartParam>() { new SmartParam("@auditId", auditId, ParameterDirection.Input),
                                                                 new SmartParam("@uniqId", uniqueId, ParameterDirection.Input) };
               strSql = "UPDATE patient_allergy SET audit_id = @auditId WHERE uniq_id = @uniqId";
               dbClient.ExecuteNonQuery(strSql, paramList.ToArray());
            }
         }

         return true;
      }

      /// <summary>
      /// Counts the provider's existing deletion reasons. The caller adds one to this count to get
      /// the next sort order, and a provider with no reasons gives 0.
      /// </summary>
      private int GetSortOrderByProviderId(Guid providerId)
      {
         decimal sort_order = 0;
         List<SmartParam> patientParams = new List<SmartParam>();
         patientParams.Add(new SmartParam("@provider_id", providerId, ParameterDirection.Input));
         string strSql = "SELECT COUNT(provider_id) as sort_order FROM allergy_delete_reason WHERE Provider_Id = @provider_id";
         using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
         {
            // The COUNT result is read as a decimal and then converted to int for the caller.
            sort_order = dbClient.ExecuteScalar(strSql, patientParams.ToArray());
         }
         return Convert.ToInt32(sort_order);
      }
      #endregion
   }
}
