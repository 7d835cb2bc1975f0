/*
 * Reads and writes a patient's problem list, per-user tracking marks on problems, free-text notes
 * on problems, and diagnoses mapped from problem concepts, all as SQL run through a DatabaseClient
 * that each method opens for itself. The one exception is a transactional diagnosis save, which
 * runs on a client supplied for the transaction. Problem rows are soft-deleted rather than
 * removed. Insert, update and re-code also copy the full problem into a history table under the
 * next sequence number. User, enterprise and practice come from the session where one is present,
 * otherwise from fields set by the three-argument constructor. Most operations rethrow failures as
 * a plain Exception naming the operation and the row, with the original kept as inner exception.
 */
namespace GalraNo.DataAccess.PatientProblems
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Text;
    using StructureMap;
    using Core;
    using Data;
    using iFX.Cache;
    using iFX.Core;
    using iFX.Data;
    using iFX.Data.Entity;
    using RenvoVo.Server;
    using Contract.ClinicalChart;
    using Contract.PatientProblems;
    using System.ServiceModel;

    /// <summary>
    /// Service class whose public methods each open their own database client, so calls are
    /// independent and can be made in any order. ReCodePatientProblem and SaveDiagnosis also chain
    /// into private helpers, each of which opens yet another client.
    /// </summary>
    [IxlaTraAttribute]
    [InProcServiceBehaviorAttribute]
    public class PatientProblemsDataAccess : InProcServiceBase, IPatientProblemsDataAccess
    {
        /// <summary>
        /// Current user for the per-user tracked-problem join and for modified_by in
        /// ReCodePatientProblem. It stays -1 until the three-argument constructor or a
        /// session-reading method sets it.
        /// </summary>
        private int _userId = -1;
        /// <summary>
        /// Enterprise filter for the problem queries. It is empty until the constructor or a
        /// session read fills it.
        /// </summary>
        private string _enterpriseId = string.Empty;
        /// <summary>
        /// Practice filter, used only when GetPatientProblems is asked for a practice-level chart.
        /// ReCodePatientProblem does not refresh it.
        /// </summary>
        private string _practiceId = string.Empty;

        /// <summary>
        /// Leaves the identity fields at their defaults, so methods that read them depend on the
        /// session overwriting them first.
        /// </summary>
        [DefaultConstructor]
        public PatientProblemsDataAccess()
        {
        }

        /// <summary>
        /// Seeds identity for use without a session. GetPatientProblems and ReCodePatientProblem
        /// still replace these values from Session whenever Session is not null.
        /// </summary>
        [DefaultConstructor]
        public PatientProblemsDataAccess(int userId, string enterpriseId, string practiceId)
        {
            // Stored as given. No check is made here for -1 or empty strings.
            this._userId = userId;
            this._enterpriseId = enterpriseId;
            this._practiceId = practiceId;
        }

        /// <summary>
		/// GetPatientProblems
		/// </summary>
		/// <param name="patientId"></param>
		/// <param name="enterpriseChart"></param>
		/// <returns>List of patient problems</returns>
		[OperationBehavior(TransactionScopeRequired = false)]
		public IEnumerable<PatientProblemRecord> GetPatientProblems( Guid patientId, bool enterpriseChart )
        {

            // A live session takes precedence over constructor values, and the fields are
            // overwritten for this and later calls on the instance.
            if (this.Session != null)
            {
                this._userId = this.Session.UserId;
                this._enterpriseId = this.Session.EnterpriseId;
                this._practiceId = this.Session.PracticeId;
            }

			// Stays empty and is returned as such when the query matches no rows.
			List<PatientProblemRecord> lstPatientProblems = new List<PatientProblemRecord>();

			// The client is disposed at the end of the using block, after every row has been
			// materialised into the list.
			using ( DatabaseClient dbClient = new DatabaseClient( InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString ) )
			{
				// Parameters are matched by name, so adding p_PracticeId before the others does
				// not matter to the query.
				List<SmartParam> clsParamCollection = new List<SmartParam>();

				StringBuilder sb = new StringBuilder();
				// The column list must keep every alias that the row mapping below reads by name.
				// A column dropped here surfaces as a lookup failure inside the try.
				sb.Append( "SELECT uniq_id, enterprise_id, practice_id, pp.concept_id, description, fully_specified_name, " );
				sb.Append( "side_id, site, onset_date, last_addressed_date, resolved_date, resolved_reason, " );
				sb.Append( "resolved_by, problem_status_id, clinical_status_id, chronic_ind, secondary_condition_ind, location_id, provider_id, recorded_elsewhere_ind, recorded_elsewhere_source, " );
				sb.Append( "pp.created_by, pp.modified_by, pp.create_timestamp, pp.create_timestamp_tz, pp.modify_timestamp_tz, pp.modify_timestamp, " );
				// When the problem has no tracking row for this user, ISNULL supplies the all-zero
				// GUID text. The TrackedIndicator test below compares against that exact same
				// text.
				sb.Append( "concept_effdate, concept_expdate, ISNULL(xref.problem_id, '00000000-0000-0000-0000-000000000000') as trackedID  " );
				sb.Append( "FROM patient_problems pp " );
				// Inner join, so a problem whose concept_id has no matching extract_snomed_concept
				// row is not returned at all.
				sb.Append( "JOIN extract_snomed_concept esc on pp.concept_id = esc.conceptcode " );
				// The tracking join is limited to the current user. If user 5 tracks a problem and
				// user 7 asks, user 7 gets trackedID as the all-zero text and TrackedIndicator
				// "N".
				sb.Append( "LEFT OUTER JOIN tracked_problem_xref xref on pp.uniq_id = xref.problem_id AND xref.user_id = p_UserId " );
				// delete_ind = 'N' hides rows soft-deleted by DeletePatientProblem. A row whose
				// delete_ind is NULL is hidden as well.
				sb.Append( "WHERE person_id = p_PatientId AND delete_ind = 'N' AND pp.concept_id = esc.conceptcode " );

				sb.Append( "AND enterprise_id = p_EnterpriseId " );

				// With enterpriseChart true, the list spans every practice in the enterprise. With
				// false, it is narrowed to the session or constructor practice.
				if ( !enterpriseChart )
				{
					sb.Append( "AND practice_id = p_PracticeId " );
					clsParamCollection.Add( new SmartParam( "p_PracticeId", _practiceId ) );
				}

				// Patient, user and enterprise are always bound. The practice is bound only in the
				// branch above.
				clsParamCollection.Add( new SmartParam( "p_PatientId", patientId ) );
                clsParamCollection.Add(new SmartParam("p_UserId", _userId));
                clsParamCollection.Add(new SmartParam("p_EnterpriseId", _enterpriseId));

				try 
				{ 
					// Executes the built SQL with the collected parameters. Every returned row is
					// then enumerated inside this using block.
					using ( SmartDataTable patientProblems = new SmartDataTable( sb.ToString(), dbClient, clsParamCollection.ToArray() ) ) 
					{ 
						foreach ( SmartRow row in patientProblems ) 
						{ 
							// PersonId is copied from the patientId argument, not read from the
							// row. ResolvedBy becomes null only when the column is DB null.
							PatientProblemRecord problem = new PatientProblemRecord
							{
								Id = row[ "uniq_id" ].GetSysGuidSafe(),
								EnterpriseId = row[ "enterprise_id" ].GetString(),
								PracticeId = row[ "practice_id" ].GetString(),
								PersonId = patientId,
								ConceptId = row[ "concept_id" ].GetString(),
								Description = row[ "description" ].GetString(),
								FullySpecifiedName = row[ "fully_specified_name" ].GetString(),
								SideId = row[ "side_id" ].GetString(),
								Site = row[ "site" ].GetString(),
								DateOnset = row[ "onset_date" ].GetString(),
								LastAddressed = row[ "last_addressed_date" ].GetString(),
								DateResolved = row[ "resolved_date" ].GetString(),
								ResolvedReason = row[ "resolved_reason" ].GetString(),
								ResolvedBy = row[ "resolved_by" ].IsDBNull ? (int?) null : row[ "resolved_by" ].GetInt32Safe(),
								ProblemStatusId = row[ "problem_status_id" ].GetString(),
								ClinicalStatusId = row[ "clinical_status_id" ].GetSysGuidSafe(),
								ChronicIndicator = row[ "chronic_ind" ].GetString(),
								SecondaryConditionIndicator = row[ "secondary_condition_ind" ].GetString(),
								LocationId = row[ "location_id" ].GetSysGuidSafe(),
								ProviderId = row[ "provider_id" ].GetSysGuidSafe(),
								RecordedElsewhereIndicator = row[ "recorded_elsewhere_ind" ].GetString(),
								RecordedElsewhereSource = row[ "recorded_elsewhere_source" ].GetString(),
								CreatedBy = row[ "created_by" ].GetInt32Safe(),
								CreateTimestamp = row[ "create_timestamp" ].GetDateTimeSafe(),
								CreateTimestampTimeZone = row[ "create_timestamp_tz" ].GetInt32Safe(),
								ModifiedBy = row[ "modified_by" ].GetInt32(),
								ModifyTimestamp = row[ "modify_timestamp" ].GetDateTimeSafe(),
								ModifyTimestampTimeZone = row[ "modify_timestamp_tz" ].GetInt32Safe(),
								SnomedConceptEffectiveDate = row[ "concept_effdate" ].GetString(),
								SnomedConceptExpiredDate = row[ "concept_expdate" ].GetString(),
								TrackedIndicator = !String.IsNullOrEmpty(row["trackedID"].GetString()) && row["trackedID"].GetString().Trim() != "00000000-0000-0000-0000-000000000000" ? "Y" : "N"
							};
							// Resolves the resolving user's login from the cached user list. If no
							// cached user has that id, First throws and the catch below reports it
							// as a load failure.
							if (problem.ResolvedBy.HasValue)
							{
                                User user = ListCache.Lists.Users.First(u => u.UserId == problem.ResolvedBy.Value);
								problem.ResolvedByUserName = user.LoginId;
							}

							// Rows are appended in the order the query returns them. The SQL has
							// no ORDER BY.
							lstPatientProblems.Add( problem );
						}
					} 
				}
				catch ( Exception ex )
				{ 
					// The inner message is folded into the new message, and the inner exception is
					// also kept.
					throw new Exception( "Failed to load patient problems: " + ex.Message, ex );
				}
			}

			// Returned after the client is disposed, so callers get a fully built list rather than
			// a live reader.
			return lstPatientProblems; 
		}

		/// <summary>
		/// SearchProblems
		/// </summary>
		/// <param name="searchText"></param>
		/// <returns>List of snomed</returns>
		[OperationBehavior( TransactionScopeRequired = false )]
        public IEnumerable<Snomed> SearchProblems(string searchText)
        {
			// Get the data for the search from the database

			using ( DatabaseClient dbClient = new DatabaseClient( InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString ) )
			{
				// Reads Session directly with no null check, so this method needs a session. The
				// search text is passed through unchanged.
				List<SmartParam> paramCollection = new List<SmartParam> 
				{
					new SmartParam( "pi_search", searchText ),
					new SmartParam( "pi_user", this.Session.UserId ),
					new SmartParam( "pi_practice_id", this.Session.PracticeId )
				};

				// Runs the named command ng_search_snomed with the search, user and practice
				// parameters.
				using ( SmartDataTable searchTable = new SmartDataTable( "ng_search_snomed", dbClient, paramCollection.ToArray() ) )
				{
					// Take(20) caps the result at twenty Snomed entities, built by EntityHelper
					// from the table rows.
					return new EntityHelper<Snomed>( searchTable ).Take( 20 );
				}
			}
		}

		/// <summary>
		/// AddPatientProblems
		/// </summary>
		/// <param name="patientProblem"></param>
		/// <returns>returns a value to indicate success</returns>
		public int AddPatientProblem( PatientProblemRecord patientProblem)
        {
			// Inserts one problem row and, if it lands, one matching history row. Returns the
			// insert's affected-row count.
			using ( DatabaseClient dbClient = new DatabaseClient( InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString ) )
			{
				List<SmartParam> paramCollection = new List<SmartParam>();

				// ReferenceId of the server time in the session time zone is stored as both the
				// create and the modify time-zone value.
				ServerDateTime serverDateTime = new ServerDateTime( dbClient.TimeZoneDbHelper, dbClient.TimeZoneDbHelper.ServerNow, this.Session.TimeZone );

				// The key is supplied by the caller and is not generated here. The same Id later
				// keys the history row.
				paramCollection.Add( new SmartParam( "p_UniqueId", patientProblem.Id ) );
				paramCollection.Add( new SmartParam( "p_EnterpriseId", patientProblem.EnterpriseId ) );
				paramCollection.Add( new SmartParam( "p_PracticeId", patientProblem.PracticeId ) );
				paramCollection.Add( new SmartParam( "p_PersonId", patientProblem.PersonId ) );
				paramCollection.Add( new SmartParam( "p_ConceptId", patientProblem.ConceptId ) );
				paramCollection.Add( new SmartParam( "p_Description", patientProblem.Description ) );
				paramCollection.Add( new SmartParam( "p_FullySpecifiedName", patientProblem.FullySpecifiedName ) );
				paramCollection.Add( new SmartParam( "p_SideId", patientProblem.SideId ) );
				paramCollection.Add( new SmartParam( "p_Site", patientProblem.Site ) );
				paramCollection.Add( new SmartParam( "p_OnsetDate", patientProblem.DateOnset ) );
				// Replaces a null LastAddressed with an empty string. Empty and null both end up
				// stored as an empty string.
				paramCollection.Add(new SmartParam("p_LastAddressedDate", !string.IsNullOrEmpty(patientProblem.LastAddressed) ? patientProblem.LastAddressed : string.Empty));
				paramCollection.Add( new SmartParam( "p_ResolvedDate", patientProblem.DateResolved ) );
				paramCollection.Add( new SmartParam( "p_ResolvedReason", patientProblem.ResolvedReason ) );

				// A missing resolver is sent as an Int-typed DBNull, so the parameter carries a
				// type even without a value.
				if ( patientProblem.ResolvedBy.HasValue )
				{
					paramCollection.Add( new SmartParam( "p_ResolvedBy", patientProblem.ResolvedBy ) );
				}
				else
				{
					paramCollection.Add( new SmartParam( "p_ResolvedBy", DBNull.Value, DBCommand.DbDataTypes.Int, ParameterDirection.Input ) );
				}

				paramCollection.Add( new SmartParam( "p_ProblemStatusId", patientProblem.ProblemStatusId ) );

				// Guid.Empty stands for "no clinical status" and is written as a typed DB null
				// rather than as the empty GUID.
				if ( patientProblem.ClinicalStatusId != Guid.Empty )
				{
					paramCollection.Add( new SmartParam( "p_ClinicalStatusId", patientProblem.ClinicalStatusId ) );
				}
				else
				{
					paramCollection.Add( new SmartParam( "p_ClinicalStatusId", DBNull.Value, DBCommand.DbDataTypes.UniqueIdentifier, ParameterDirection.Input ) );
				}

				paramCollection.Add( new SmartParam( "p_ChronicIndicator", patientProblem.ChronicIndicator ) );
				paramCollection.Add( new SmartParam( "p_SecondaryConditionInd", patientProblem.SecondaryConditionIndicator ) );
				paramCollection.Add( new SmartParam( "p_LocationId", patientProblem.LocationId ) );
				paramCollection.Add( new SmartParam( "p_ProviderId", patientProblem.ProviderId ) );
				paramCollection.Add( new SmartParam( "p_RecordedElsewhereInd", patientProblem.RecordedElsewhereIndicator ) );
				paramCollection.Add( new SmartParam( "p_RecordedElsewhereSource", patientProblem.RecordedElsewhereSource ) );
				// Creator and modifier come from the record, not from the session, so the caller
				// must set them.
				paramCollection.Add( new SmartParam( "p_CreatedBy", patientProblem.CreatedBy ) );
				paramCollection.Add( new SmartParam( "p_ModifiedBy", patientProblem.ModifiedBy ) );
				// Both time-zone columns get the same ReferenceId, because create and modify
				// happen together on insert.
				paramCollection.Add( new SmartParam( "p_CreateTimeStampTimezone", serverDateTime.ReferenceId ) );
				paramCollection.Add( new SmartParam( "p_ModifyTimeStampTimezone", serverDateTime.ReferenceId ) );

				try 
				{ 
					// delete_ind is fixed to 'N' so the new row is visible to GetPatientProblems.
					// Both timestamps come from the ODBC {fn Now()} escape evaluated by the
					// database.
					int rowsAffected = dbClient.ExecuteNonQuery( @" INSERT INTO patient_problems ( 
						uniq_id,
						enterprise_id,
						practice_id,
						person_id,
						concept_id,
						description,
						fully_specified_name,
						side_id,
						site,
						onset_date,
						last_addressed_date,
						resolved_date,
						resolved_reason,
						resolved_by,
						problem_status_id,
						clinical_status_id,
						chronic_ind,
						secondary_condition_ind,
						delete_ind,
						location_id,
						provider_id,
						recorded_elsewhere_ind,
						recorded_elsewhere_source,
						created_by,
						create_timestamp,
						modified_by,
						modify_timestamp,
						create_timestamp_tz,
						modify_timestamp_tz
						) 
					VALUES( 
						p_UniqueId,
						p_EnterpriseId,
						p_PracticeId,
						p_PersonId,
						p_ConceptId,
						p_Description,
						p_FullySpecifiedName,
						p_SideId,
						p_Site,
						p_OnsetDate,
						p_LastAddressedDate,
						p_ResolvedDate,
						p_ResolvedReason,
						p_ResolvedBy,
						p_ProblemStatusId,
						p_ClinicalStatusId,
						p_ChronicIndicator,
						p_SecondaryConditionInd,
						'N',
						p_LocationId,
						p_ProviderId,
						p_RecordedElsewhereInd,
						p_RecordedElsewhereSource,
						p_CreatedBy,
						{fn Now()},
						p_ModifiedBy,
						{fn Now()},
						p_CreateTimeStampTimezone,
						p_ModifyTimeStampTimezone) ", paramCollection.ToArray() ); 

					// History is written only when the insert affected a row. The history call
					// sits inside this try, so its own failure is rewrapped with this method's
					// message.
					if ( rowsAffected > 0 )
					{
						AddProblemHistoryRow(patientProblem);
					}

					// Normally 1. Callers treat a value above zero as success.
					return rowsAffected;
				}
				catch ( Exception ex )
				{ 
					throw new Exception( "Failed to insert problem [" + patientProblem.Id + "] into database.", ex );
				}
			}
		}

        /// <summary>
        /// Appends a full copy of the problem to patient_problems_history, numbering rows per
        /// problem as 1, 2, 3 and so on. It opens its own client and uses Session.TimeZone, so a
        /// session must exist.
        /// </summary>
        private void AddProblemHistoryRow(PatientProblemRecord patientProblem)
        {
			using ( DatabaseClient dbClient = new DatabaseClient( InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString ) )
			{
				List<SmartParam> paramCollection = new List<SmartParam>();

				// Default used only if the sequence query returns no row. The aggregate query
				// normally yields one row.
				int seqNum = 1;

				paramCollection.Add( new SmartParam( "p_ProblemId", patientProblem.Id ) );

				// Next sequence number for this problem. With no history rows yet, ISNULL gives 0
				// and the result is 1. With rows 1 to 3 present, the result is 4.
				using ( SmartDataReader smartReader = new SmartDataReader( @"SELECT ISNULL(MAX(seq_num), 0) + 1 from patient_problems_history WHERE problem_id = p_ProblemId", 
					dbClient, 
					paramCollection.ToArray() ) )
				{
					// Reads the single aggregate value. The reader is closed before the insert
					// reuses the same client.
					if ( smartReader.Read() )
					{
						seqNum = smartReader[ 0 ].GetInt32();
					}
				}

				ServerDateTime serverDateTime = new ServerDateTime( dbClient.TimeZoneDbHelper, dbClient.TimeZoneDbHelper.ServerNow, this.Session.TimeZone );

				// The same list that already holds p_ProblemId is extended. The sequence query and
				// the insert therefore share that first parameter.
				paramCollection.Add( new SmartParam( "p_SeqNum", seqNum ) );
				paramCollection.Add( new SmartParam( "p_EnterpriseId", patientProblem.EnterpriseId ) );
				paramCollection.Add( new SmartParam( "p_PracticeId", patientProblem.PracticeId ) );
				paramCollection.Add( new SmartParam( "p_PersonId", patientProblem.PersonId ) );
				paramCollection.Add( new SmartParam( "p_ConceptId", patientProblem.ConceptId ) );
				paramCollection.Add( new SmartParam( "p_Description", patientProblem.Description ) );
				paramCollection.Add( new SmartParam( "p_FullySpecifiedName", patientProblem.FullySpecifiedName ) );
				paramCollection.Add( new SmartParam( "p_SideId", patientProblem.SideId ) );
				paramCollection.Add( new SmartParam( "p_Site", patientProblem.Site ) );
				paramCollection.Add( new SmartParam( "p_OnsetDate", patientProblem.DateOnset ) );
				paramCollection.Add( new SmartParam( "p_LastAddressedDate", !string.IsNullOrEmpty(patientProblem.LastAddressed) ? patientProblem.LastAddressed : string.Empty ) );
				paramCollection.Add( new SmartParam( "p_ResolvedDate", patientProblem.DateResolved ) );
				paramCollection.Add( new SmartParam( "p_ResolvedReason", patientProblem.ResolvedReason ) );

				if ( patientProblem.ResolvedBy.HasValue )
				{
					paramCollection.Add( new SmartParam( "p_ResolvedBy", patientProblem.ResolvedBy ) );
				}
				else
				{
					paramCollection.Add( new SmartParam( "p_ResolvedBy", DBNull.Value, DBCommand.DbDataTypes.Int, ParameterDirection.Input ) );
				}

				paramCollection.Add( new SmartParam( "p_ProblemStatusId", patientProblem.ProblemStatusId ) );

				if ( patientProblem.ClinicalStatusId != Guid.Empty )
				{
					paramCollection.Add( new SmartParam( "p_ClinicalStatusId", patientProblem.ClinicalStatusId ) );
				}
				else
				{
					paramCollection.Add( new SmartParam( "p_ClinicalStatusId", DBNull.Value, DBCommand.DbDataTypes.UniqueIdentifier, ParameterDirection.Input ) );
				}

				paramCollection.Add( new SmartParam( "p_ChronicIndicator", patientProblem.ChronicIndicator ) );
				paramCollection.Add( new SmartParam( "p_SecondaryConditionInd", patientProblem.SecondaryConditionIndicator ) );
				paramCollection.Add( new SmartParam( "p_LocationId", patientProblem.LocationId ) );
				paramCollection.Add( new SmartParam( "p_ProviderId", patientProblem.ProviderId ) );
				paramCollection.Add( new SmartParam( "p_RecordedElsewhereInd", patientProblem.RecordedElsewhereIndicator ) );
				paramCollection.Add( new SmartParam( "p_RecordedElsewhereSource", patientProblem.RecordedElsewhereSource ) );
				paramCollection.Add( new SmartParam( "p_CreatedBy", patientProblem.CreatedBy ) );
				paramCollection.Add( new SmartParam( "p_ModifiedBy", patientProblem.ModifiedBy ) );
				paramCollection.Add( new SmartParam( "p_CreateTimeStampTimezone", serverDateTime.ReferenceId ) );
				paramCollection.Add( new SmartParam( "p_ModifyTimeStampTimezone", serverDateTime.ReferenceId ) );

				try 
				{ 
					// Writes the snapshot with delete_ind 'N' and fresh {fn Now()} timestamps, so
					// each history row records when it was written. It does not copy the original
					// row's times.
					dbClient.ExecuteNonQuery( @" INSERT INTO patient_problems_history ( 
						problem_id,
						seq_num,
						enterprise_id,
						practice_id,
						person_id,
						concept_id,
						description,
						fully_specified_name,
						side_id,
						site,
						onset_date,
						last_addressed_date,
						resolved_date,
						resolved_reason,
						resolved_by,
						problem_status_id,
						clinical_status_id,
						chronic_ind,
						secondary_condition_ind,
						delete_ind,
						location_id,
						provider_id,
						recorded_elsewhere_ind,
						recorded_elsewhere_source,
						created_by,
						create_timestamp,
						modified_by,
						modify_timestamp,
						create_timestamp_tz,
						modify_timestamp_tz
						) 
					VALUES( 
						p_ProblemId,
						p_SeqNum,
						p_EnterpriseId,
						p_PracticeId,
						p_PersonId,
						p_ConceptId,
						p_Description,
						p_FullySpecifiedName,
						p_SideId,
						p_Site,
						p_OnsetDate,
						p_LastAddressedDate,
						p_ResolvedDate,
						p_ResolvedReason,
						p_ResolvedBy,
						p_ProblemStatusId,
						p_ClinicalStatusId,
						p_ChronicIndicator,
						p_SecondaryConditionInd,
						'N',
						p_LocationId,
						p_ProviderId,
						p_RecordedElsewhereInd,
						p_RecordedElsewhereSource,
						p_CreatedBy,
						{fn Now()},
						p_ModifiedBy,
						{fn Now()},
						p_CreateTimeStampTimezone,
						p_ModifyTimeStampTimezone) ", paramCollection.ToArray() ); 
				}
				catch ( Exception ex )
				{ 
					// Wraps any insert failure with the problem Id. Callers wrap it once more in
					// their own message.
					throw new Exception( "Failed to insert problem history [" + patientProblem.Id + "] into database.", ex );
				}
			}
		}

		/// <summary>
		/// UpdPatientProblems
		/// </summary>
		/// <param name="patientProblem"></param>
		/// <returns>returns a value to indicate success</returns>
		public int UpdatePatientProblem(PatientProblemRecord patientProblem)
        {
			// Updates only the clinical detail columns of one problem by uniq_id. If any row
			// changed, it writes a history snapshot.
			using ( DatabaseClient dbClient = new DatabaseClient( InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString ) )
			{
				List<SmartParam> paramCollection = new List<SmartParam>();

				ServerDateTime serverDateTime = new ServerDateTime( dbClient.TimeZoneDbHelper, dbClient.TimeZoneDbHelper.ServerNow, this.Session.TimeZone );

				// Concept, description, fully specified name, enterprise, practice, person and
				// creator are not in this update. Changing the concept goes through
				// ReCodePatientProblem instead.
				paramCollection.Add(new SmartParam("p_SideId", patientProblem.SideId));
				paramCollection.Add(new SmartParam("p_Site", patientProblem.Site));
				paramCollection.Add(new SmartParam("p_OnsetDate", patientProblem.DateOnset));
				paramCollection.Add(new SmartParam("p_LastAddressedDate", !string.IsNullOrEmpty(patientProblem.LastAddressed) ? patientProblem.LastAddressed : string.Empty));
				paramCollection.Add(new SmartParam("p_ResolvedDate", patientProblem.DateResolved));
				paramCollection.Add(new SmartParam("p_ResolvedReason", patientProblem.ResolvedReason));

				if ( patientProblem.ResolvedBy.HasValue )
				{
					paramCollection.Add( new SmartParam( "p_ResolvedBy", patientProblem.ResolvedBy ) );
				}
				else
				{
					paramCollection.Add( new SmartParam( "p_ResolvedBy", DBNull.Value, DBCommand.DbDataTypes.Int, ParameterDirection.Input ) );
				}

				paramCollection.Add( new SmartParam( "p_ProblemStatusId", patientProblem.ProblemStatusId ) );

				if ( patientProblem.ClinicalStatusId != Guid.Empty )
				{
					paramCollection.Add( new SmartParam( "p_ClinicalStatusId", patientProblem.ClinicalStatusId ) );
				}
				else
				{
					paramCollection.Add( new SmartParam( "p_ClinicalStatusId", DBNull.Value, DBCommand.DbDataTypes.UniqueIdentifier, ParameterDirection.Input ) );
				}

				paramCollection.Add( new SmartParam( "p_ChronicIndicator", patientProblem.ChronicIndicator ) );
				paramCollection.Add( new SmartParam( "p_SecondaryConditionInd", patientProblem.SecondaryConditionIndicator ) );
				paramCollection.Add( new SmartParam( "p_LocationId", patientProblem.LocationId ) );
				paramCollection.Add( new SmartParam( "p_ProviderId", patientProblem.ProviderId ) );
				paramCollection.Add( new SmartParam( "p_RecordedElsewhereInd", patientProblem.RecordedElsewhereIndicator ) );
				paramCollection.Add( new SmartParam( "p_RecordedElsewhereSource", patientProblem.RecordedElsewhereSource ) );
				paramCollection.Add( new SmartParam( "p_ModifiedBy", patientProblem.ModifiedBy ) );
				paramCollection.Add( new SmartParam( "p_ModifyTimeStampTimezone", serverDateTime.ReferenceId ) );
				// The key is bound last. Order does not matter because binding is by name.
				paramCollection.Add( new SmartParam( "p_UniqueId", patientProblem.Id ) );

				try 
				{ 
					// modify_timestamp comes from the database clock and the time zone from the
					// session. Every other new value comes from the record.
					int rowsAffected = dbClient.ExecuteNonQuery( @" UPDATE patient_problems
				         SET side_id = p_SideId,
				         site = p_Site,
				         onset_date = p_OnsetDate,
				         last_addressed_date = p_LastAddressedDate,
				         resolved_date = p_ResolvedDate,
				         resolved_reason = p_ResolvedReason,
				         resolved_by = p_ResolvedBy,
				         problem_status_id = p_ProblemStatusId,
				         clinical_status_id = p_ClinicalStatusId,
				         chronic_ind = p_ChronicIndicator,
				         secondary_condition_ind = p_SecondaryConditionInd,
				         location_id = p_LocationId,
				         provider_id = p_ProviderId,
				         recorded_elsewhere_ind = p_RecordedElsewhereInd,
				         recorded_elsewhere_source = p_RecordedElsewhereSource,
				         modified_by = p_ModifiedBy,
				         modify_timestamp = {fn Now()},
				         modify_timestamp_tz = p_ModifyTimeStampTimezone
				         WHERE uniq_id = p_UniqueId", paramCollection.ToArray() );

					// The snapshot is built from the caller's record, not re-read from the table.
					// Concept and description in history therefore are whatever the record
					// carried.
					if ( rowsAffected > 0 )
					{
						AddProblemHistoryRow( patientProblem );
					}

					return rowsAffected;
				}
				catch ( Exception ex )
				{ 
					throw new Exception( "Failed to update problem [" + patientProblem.Id + "] in database.", ex );
				}
			}
		}

		/// <summary>
		/// This method allows the problem to be re-coded, i.e. change their diagnosis.
		/// </summary>
		/// <param name="conceptId"></param>
		/// <param name="description"></param>
		/// <param name="fullySpecifiedName"></param>
		/// <param name="problemId"></param>
		/// <param name="patientId"></param>
		/// <returns>returns a value to indicate success</returns>
		public int ReCodePatientProblem( string conceptId, string description, string fullySpecifiedName, Guid problemId, Guid patientId )
        {
            // Refreshes user and enterprise from the session. _practiceId is left as it was,
            // because the re-read below does not filter by practice.
            if (this.Session != null)
            {
                this._userId = this.Session.UserId;
                this._enterpriseId = this.Session.EnterpriseId;
            }

            using ( DatabaseClient dbClient = new DatabaseClient( InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString ) )
			{
				List<SmartParam> paramCollection = new List<SmartParam>();

				// Uses Session.TimeZone directly, so this step needs a session even though the
				// field refresh above tolerates a null one.
				ServerDateTime serverDateTime = new ServerDateTime( dbClient.TimeZoneDbHelper, dbClient.TimeZoneDbHelper.ServerNow, this.Session.TimeZone );

				// These parameters use the @ prefix, matching the @-named placeholders in this
				// statement.
				paramCollection.Add( new SmartParam( "@concept_id", conceptId ) );
				paramCollection.Add( new SmartParam( "@description", description ) );
				paramCollection.Add( new SmartParam( "@fully_specified_name", fullySpecifiedName ) );
				// The modifier is the session user, or the constructor user when there is no
				// session.
				paramCollection.Add( new SmartParam( "@modified_by", this._userId ) );
				paramCollection.Add( new SmartParam( "@modify_timestamp_tz", serverDateTime.ReferenceId ) );
				paramCollection.Add( new SmartParam( "@uniq_id", problemId ) );

				try 
				{ 
					// Changes only the concept, its description, its fully specified name and the
					// modify stamp. Clinical fields are left intact.
					int rowsAffected = dbClient.ExecuteNonQuery( @" UPDATE patient_problems
				         SET concept_id = @concept_id,
				         description = @description,
				         fully_specified_name = @fully_specified_name,
				         modified_by = @modified_by,
				         modify_timestamp = {fn Now()},
				         modify_timestamp_tz = @modify_timestamp_tz
				         WHERE uniq_id = @uniq_id", paramCollection.ToArray() );

					// The problem is re-read from the table, so the history snapshot holds the new
					// concept alongside every unchanged column.
					if ( rowsAffected > 0 )
					{
						// Get the problem row with all of the description within it
						PatientProblemRecord patientProblem = GetPatientProblemOnProblemId( problemId, patientId, this._userId );

						AddProblemHistoryRow( patientProblem );
					}

					// A count of 0 means no row had that uniq_id. In that case no history is
					// written.
					return rowsAffected;
				}
				catch ( Exception ex )
				{ 
					throw new Exception( "Failed to update problem [" + problemId + "] in database.", ex );
				}
			}
		}

		/// <summary>
		/// DelPatientProblems
		/// </summary>
		/// <param name="problemId"></param>
		/// <returns>returns a value to indicate success</returns>
		public int DeletePatientProblem(Guid problemId)
        {
			// Soft delete: the row stays in patient_problems and GetPatientProblems stops
			// returning it. No history row is written, and the modify columns are not touched.
			using ( DatabaseClient dbClient = new DatabaseClient( InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString ) )
			{
				List<SmartParam> paramCollection = new List<SmartParam>();

				// The parameter name carries no @ prefix, while the statement refers to @uniqueId.
				paramCollection.Add(new SmartParam("uniqueId", problemId));

				try 
				{ 
					// Returns the number of rows marked, 0 when the id is unknown. Marking an
					// already deleted row again still counts.
					return dbClient.ExecuteNonQuery( @" UPDATE patient_problems
						SET delete_ind = 'Y'
						WHERE uniq_id = @uniqueId", paramCollection.ToArray() ); 
				}
				catch ( Exception ex )
				{ 
					throw new Exception( "Failed to delete problem [" + problemId + "] from database.", ex );
				}
			}
		}

		/// <summary>
		/// ResolvePatientProblem
		/// </summary>
		/// <param name="problemId"></param>
		/// <param name="userId"></param>
		/// <param name="reason"></param>
		/// <returns>returns a value to indicate success</returns>
		public int ResolvePatientProblem( Guid problemId, int userId, string reason )
        {
			// Marks a problem resolved by a given user for a given reason. No history row and no
			// modify stamp are written.
			using ( DatabaseClient dbClient = new DatabaseClient( InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString ) )
			{
				List<SmartParam> paramCollection = new List<SmartParam>();

				paramCollection.Add(new SmartParam("@uniqueId", problemId));
				// The resolve date comes from the application server's local clock, formatted as
				// an eight-character yyyyMMdd string, not from the database clock.
				paramCollection.Add(new SmartParam("@resolved_date", DateTime.Now.Date.ToString("yyyyMMdd")));
				paramCollection.Add(new SmartParam("@resolved_reason", reason));
				paramCollection.Add(new SmartParam("@resolved_by", userId));
				// A fixed problem status code is written with every resolve, whatever status the
				// row had before.
				paramCollection.Add( new SmartParam( "@statusId", "413322009" ) );

				try 
				{ 
					// Only these four columns change. The return value is the affected-row count,
					// 0 if the id matches nothing.
					return dbClient.ExecuteNonQuery( @" UPDATE patient_problems
				      SET resolved_date = @resolved_date
				      ,resolved_reason = @resolved_reason
				      ,resolved_by = @resolved_by
				      ,problem_status_id = @statusId
				      WHERE uniq_id = @uniqueId", paramCollection.ToArray() );
				}
				catch ( Exception ex )
				{ 
					throw new Exception( "Failed to resolve problem [" + problemId + "].", ex );
				}
			}
		}

		/// <summary>
		/// GetSnomedStatuses
		/// </summary>
		/// <returns>Dictionary of Snomed</returns>
		public Dictionary<string, string> GetSnomedStatuses()
        {
			// Maps status_id to description. It stays empty if the master table has no active
			// rows.
			Dictionary<string, string> dctSnomedCodes = new Dictionary<string, string>();

			using ( DatabaseClient dbClient = new DatabaseClient( InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString ) )
			{
				try 
				{
					// delete_ind <> 'Y' also leaves out rows whose delete_ind is NULL, since that
					// comparison is not true for NULL. The parameter array is empty because the
					// query has no placeholders.
					using ( SmartDataTable smartDTSnomedStatuses = new SmartDataTable( @"SELECT status_id, description FROM problem_clinical_status_mstr WHERE delete_ind <> 'Y' ORDER BY description ", 
						dbClient,
						new SmartParam[] { } ) )
					{
						foreach ( SmartRow row in smartDTSnomedStatuses )
						{
							//populate codes map
							string statusId = row[ "status_id" ].GetString();
							string description = row[ "description" ].GetString();

							// The indexer is used rather than Add, so a repeated status_id keeps
							// the last description read instead of throwing.
							dctSnomedCodes[ statusId ] = description;
						}
					}
				}
				catch ( Exception ex )
				{ 
					throw new Exception( "Failed to get problem status information from database.", ex );
				}
			}

			// Returned after the client is disposed. Callers look descriptions up by status id.
			return dctSnomedCodes; 
		}

		/// <summary>
		/// ManageTrackedProblems
		/// </summary>
		/// <param name="userId"></param>
		/// <param name="problemId"></param>
		/// <returns>returns a value to indicate success</returns>
		public int ManageTrackedProblems( int userId, Guid problemId )
        {
			// Toggles whether the given user tracks the problem. If a tracking row exists it is
			// deleted, otherwise one is inserted. Returns the affected-row count from whichever
			// branch ran.
			using ( DatabaseClient dbClient = new DatabaseClient( InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString ) )
			{
				List<SmartParam> paramCollection = new List<SmartParam>();
				// Stays 0 when no tracking row is found, which selects the insert branch.
				int trackedIndicator = 0;

				paramCollection.Add(new SmartParam("@x_ProblemId", problemId));
				paramCollection.Add(new SmartParam("@x_user_id", userId));

				// Selects the literal 1 when the user/problem pair exists. An empty result leaves
				// trackedIndicator at 0.
				using ( SmartDataReader smartReader = new SmartDataReader( @" SELECT 1 from tracked_problem_xref WHERE problem_id = @x_ProblemId AND user_id = @x_user_id; ", 
					dbClient, 
					paramCollection.ToArray() ) )
				{
					if ( smartReader.Read() )
					{
						// Reads the literal 1, so any existing tracking row makes trackedIndicator
						// non-zero.
						trackedIndicator = smartReader[ 0 ].GetInt32();
					}
				}

				// If exists, delete the problem else insert
				if ( trackedIndicator != 0 )
				{
					// The remove and add helpers each open their own client. The reader above is
					// already closed by this point.
					return RemoveFromTrackedProblems( userId, problemId );
				}

				// Reached only when no tracking row was found. AddToTrackedProblems records userId
				// as creator and modifier too.
				return AddToTrackedProblems( userId, problemId );
			}
		}

		/// <summary>
		/// GetNotes
		/// </summary>
		/// <param name="problemId">The ID of the problem whose notes are to be retrieved</param>
		/// <returns>A list of patient problem notes</returns>
		public IEnumerable<PatientProblemNote> GetNotes(Guid problemId)
        {
            // Filled in the query's order and returned empty when the problem has no active notes.
            List<PatientProblemNote> lst_patientProblemNotes = new List<PatientProblemNote>();

			using ( DatabaseClient dbClient = new DatabaseClient( InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString ) )
			{
				List<SmartParam> paramCollection = new List<SmartParam>();

				StringBuilder sb = new StringBuilder();
				sb.Append( " SELECT note_id, problem_id, note, created_by, create_timestamp, create_timestamp_tz, modified_by, modify_timestamp, modify_timestamp_tz  " );
				sb.Append( " FROM problem_note_xref p  " );
				// Excludes soft-deleted notes, including any with a NULL delete_ind, because of
				// how <> treats NULL.
				sb.Append( " WHERE p.problem_id = @problem_id AND delete_ind <> 'Y' " );
				// Newest note first, by creation time.
				sb.Append( " ORDER BY create_timestamp DESC " );

				paramCollection.Add( new SmartParam( "@problem_id", problemId ) );

				try 
				{ 
					using ( SmartDataTable patientProblemNotes = new SmartDataTable( sb.ToString(), dbClient, paramCollection.ToArray() ) ) 
					{ 
						foreach ( SmartRow row in patientProblemNotes ) 
						{ 
							// Each row is copied field by field. modified_by is read with GetInt32
							// rather than the Safe variant used for created_by.
							PatientProblemNote problemNotes = new PatientProblemNote
							{
								NoteId = row[ "note_id" ].GetSysGuidSafe(),
								ProblemId = row[ "problem_id" ].GetSysGuidSafe(),
								Note = row[ "note" ].GetString(),
								CreatedBy = row[ "created_by" ].GetInt32Safe(),
								CreateTimestamp = row[ "create_timestamp" ].GetDateTimeSafe(),
								CreateTimestampTimeZone = row[ "create_timestamp_tz" ].GetInt32Safe(),
								ModifiedBy = row[ "modified_by" ].GetInt32(),
								ModifyTimestamp = row[ "modify_timestamp" ].GetDateTimeSafe(),
								ModifyTimestampTimeZone = row[ "modify_timestamp_tz" ].GetInt32Safe()
							};

							lst_patientProblemNotes.Add( problemNotes );
						}
					} 
				}
				catch ( Exception ex )
				{ 
					throw new Exception( "Failed to load patient problems Notes: " + ex.Message, ex );
				}
			}

			// Returned after disposal, as a fully built list.
			return lst_patientProblemNotes; 
		}

		/// <summary>
		/// AddPatientProblemNote
		/// </summary>
		/// <param name="note"></param>
		/// <returns>Value that indicate success</returns>
		public int AddPatientProblemNote(PatientProblemNote note)
        {
			// Inserts one note. Creator, modifier and both time-zone values are forced from the
			// session, whatever the caller set.
			using ( DatabaseClient dbClient = new DatabaseClient( InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString ) )
			{
				ServerDateTime serverDateTime = new ServerDateTime( dbClient.TimeZoneDbHelper, dbClient.TimeZoneDbHelper.ServerNow, this.Session.TimeZone );

				// These assignments change the caller's note object, so the caller sees the
				// session user and time zone afterwards.
				note.CreateTimestampTimeZone = serverDateTime.ReferenceId;
				note.ModifyTimestampTimeZone = serverDateTime.ReferenceId;
				note.CreatedBy = this.Session.UserId;
				note.ModifiedBy = this.Session.UserId;

				List<SmartParam> paramCollection = new List<SmartParam>();
				// NoteId is taken from the caller and must already be set. It is the key that the
				// update and delete methods match on.
				paramCollection.Add( new SmartParam( "@noteId", note.NoteId ) );
				paramCollection.Add( new SmartParam( "@problemId", note.ProblemId ) );
				paramCollection.Add( new SmartParam( "@noteText", note.Note ) );
				paramCollection.Add( new SmartParam( "@created_by", note.CreatedBy ) );
				paramCollection.Add( new SmartParam( "@create_timestamp_tz", note.CreateTimestampTimeZone ) );
				paramCollection.Add( new SmartParam( "@modified_by", note.ModifiedBy ) );
				paramCollection.Add( new SmartParam( "@modify_timestamp_tz", note.ModifyTimestampTimeZone ) );

				try 
				{ 
					// create_timestamp and modify_timestamp are not in the column list. The
					// statement supplies only the ids, the text, the users and the time zones.
					return dbClient.ExecuteNonQuery( @" INSERT INTO problem_note_xref (
						note_id,
						problem_id,
						note,
						created_by,
						create_timestamp_tz,
						modified_by,
						modify_timestamp_tz
						)
					VALUES
						(@noteId,
						@problemId,
						@noteText,
						@created_by,
						@create_timestamp_tz,
						@modified_by,
						@modify_timestamp_tz
						) ", paramCollection.ToArray() );
				}
				catch ( Exception ex )
				{ 
					throw new Exception( "Failed to insert note to problem_note_xref [" + note.ProblemId + "].", ex );
				}
			}
		}
        
		/// <summary>
        /// This method Will Update a Patient Note/Comment for a problem
        /// </summary>
        /// <param name="note"></param>
        /// <returns>value that indicates success</returns>
		public int UpdatePatientProblemNote(PatientProblemNote note)
        {
			// Replaces a note's text and updates its modifier and time zone. Creator fields on the
			// caller's object are reset, but they are not written.
			using ( DatabaseClient dbClient = new DatabaseClient( InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString ) )
			{
				ServerDateTime serverDateTime = new ServerDateTime( dbClient.TimeZoneDbHelper, dbClient.TimeZoneDbHelper.ServerNow, this.Session.TimeZone );

				// The caller's note object is overwritten with the session user and time zone,
				// including its Created fields, even though the SQL below writes only the modify
				// ones.
				note.CreateTimestampTimeZone = serverDateTime.ReferenceId;
				note.ModifyTimestampTimeZone = serverDateTime.ReferenceId;
				note.CreatedBy = this.Session.UserId;
				note.ModifiedBy = this.Session.UserId;

				List<SmartParam> paramCollection = new List<SmartParam>();
				// Only the note id, the text, the modifier and the time zone are bound. That
				// matches the placeholders in the update.
				paramCollection.Add( new SmartParam( "@noteId", note.NoteId ) );
				paramCollection.Add( new SmartParam( "@noteText", note.Note ) );
				paramCollection.Add( new SmartParam( "@modified_by", note.ModifiedBy ) );
				paramCollection.Add( new SmartParam( "@modify_timestamp_tz", note.ModifyTimestampTimeZone ) );

				try 
				{ 
					// No delete_ind filter, so a soft-deleted note can still have its text
					// changed. Returns the count, 0 for an unknown id.
					return dbClient.ExecuteNonQuery( @" UPDATE problem_note_xref 
						SET note = @noteText, 
						modified_by = @modified_by, 
						modify_timestamp_tz = @modify_timestamp_tz 
						WHERE note_id = @noteId ", paramCollection.ToArray() );
				}
				catch ( Exception ex )
				{ 
					throw new Exception( "Failed to update problem to problem_note_xref [" + note.NoteId + "].", ex );
				}
			}
		}

		/// <summary>
        /// This method Will Delete a Note/Comment for a problem
        /// </summary>
        /// <param name="noteId"></param>
        /// <returns>Returns value that indicates success</returns>
		public int DeletePatientProblemNote( Guid noteId )
        {
			// Soft-deletes a note and stamps the session user and time zone. GetNotes stops
			// returning it afterwards.
			using ( DatabaseClient dbClient = new DatabaseClient( InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString ) )
			{
				ServerDateTime serverDateTime = new ServerDateTime( dbClient.TimeZoneDbHelper, dbClient.TimeZoneDbHelper.ServerNow, this.Session.TimeZone );

				// The values go into locals rather than onto a note object, since only the id is
				// passed in.
				int modify_timestamp_tz = serverDateTime.ReferenceId;
				int modified_by = this.Session.UserId;

				List<SmartParam> paramCollection = new List<SmartParam>();
				paramCollection.Add( new SmartParam( "@noteId", noteId ) );
				paramCollection.Add( new SmartParam( "@modified_by", modified_by ) );
				paramCollection.Add( new SmartParam( "@modify_timestamp_tz", modify_timestamp_tz ) );

				try 
				{ 
					// Sets delete_ind to 'Y' and keeps the row. Calling it twice still reports one
					// affected row.
					return dbClient.ExecuteNonQuery( @" UPDATE problem_note_xref 
						SET delete_ind = 'Y', 
						modified_by = @modified_by, 
						modify_timestamp_tz = @modify_timestamp_tz 
						WHERE note_id = @noteId ", paramCollection.ToArray() );
				}
				catch ( Exception ex )
				{ 
					throw new Exception( "Failed to delete problem to problem_note_xref [" + noteId + "].", ex );
				}
			}
		}

		/// <summary>
		/// This method loads the associated ICD code, if one exists, for the given SNOMED concept 
		/// </summary>
		/// <param name="conceptId"></param>
		/// <param name="encounterDate"></param>
		/// <returns>returns a value to indicate success</returns>
		public IEnumerable<ICDCode> MapSnomedToICD(string conceptId, string encounterDate)
        {
            // Asks ng_map_snomed_to_icd for every ICD code mapped to the concept for the
            // practice's diagnosis library and the encounter date. There is no try/catch here, so
            // failures surface as thrown.
            List<ICDCode> lst_icdCodes = new List<ICDCode>();

			using ( DatabaseClient dbClient = new DatabaseClient( InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString ) )
			{
				// The library lookup runs on its own client before this client is used. A practice
				// with no practice_misc row gets Guid.Empty.
				Guid diagnosisLibraryId = GetDiagnosisLibraryId();

				// Concept, library, encounter date, user and practice are all passed. User and
				// practice are read from Session without a null check.
				List<SmartParam> paramCollection = new List<SmartParam> 
				{
					new SmartParam( "pi_concept_id", conceptId ),
					new SmartParam( "pi_diag_lib_id", diagnosisLibraryId ),
					new SmartParam( "pi_encounter_date", encounterDate ),
					new SmartParam( "pi_user", this.Session.UserId ),
					new SmartParam( "pi_practice_id", this.Session.PracticeId )
				};

				// The reader is disposed at the end of the block, after all of its rows are
				// copied.
				using ( SmartDataReader reader = new SmartDataReader( "ng_map_snomed_to_icd", dbClient, paramCollection.ToArray() ) )
				{
					// One ICDCode per returned row, so several mappings or none are possible.
					while ( reader.Read() )
					{
						// Each nullable column becomes an empty string when it is DB null. Every
						// code is stamped with the library id used for the lookup.
						ICDCode code = new ICDCode
						{
							ICD = !reader[ "ICD" ].IsDBNull ? reader[ "ICD" ].GetString() : string.Empty,
							Term = !reader[ "TERM" ].IsDBNull ? reader[ "TERM" ].GetString() : string.Empty,
							NgHccId = !reader[ "NGHCC_ID" ].IsDBNull ? reader[ "NGHCC_ID" ].GetString() : string.Empty,
							NgRxHccId = !reader[ "NGRxHCC_ID" ].IsDBNull ? reader[ "NGRxHCC_ID" ].GetString() : string.Empty,
							DiagnosisLibraryId = diagnosisLibraryId
						};

						lst_icdCodes.Add( code );
					}
				}
			}

			// Returned after both reader and client are disposed.
			return lst_icdCodes;
		}

		/// <summary>
		/// SaveMappedSnomedToICD
		/// </summary>
		/// <param name="patientDiagnosis"></param>
		/// <param name="smartTransactionId"></param>
		/// <returns>returns a value to indicate success</returns>
		[OperationBehavior( TransactionScopeRequired = false )]
		public int SaveMappedSnomedToICD( PatientDiagnosis patientDiagnosis, Guid smartTransactionId )
        {
			// Stays 0 only if SaveDiagnosis inserted nothing on the own-client path.
			int rowsAffected = 0;

			// Guid.Empty means no ambient transaction. A fresh client is opened and disposed
			// around the save.
			if ( smartTransactionId == Guid.Empty )
			{
				using ( DatabaseClient dbClient = new DatabaseClient( InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString ) )
				{
					rowsAffected = SaveDiagnosis( dbClient, patientDiagnosis );
				}
			}
			else
			{
				// The client registered for that transaction id is used and is not disposed here.
				// The follow-up cross-reference writes in ManageSnomed still open their own
				// clients.
				return SaveDiagnosis( SmartTransactionManager.GetDatabaseClient( smartTransactionId ), patientDiagnosis );
			}

			return rowsAffected;
		}

		/// <summary>
		/// ManageSnomed
		/// </summary>
		/// <param name="conceptId"></param>
		/// <param name="personId"></param>
		/// <param name="icdCode"></param>
		private void ManageSnomed( string conceptId, Guid personId, string icdCode )
		{
			// Replaces the person's cross-reference for one concept with a single new row under a
			// freshly generated id.
			Guid uniqId = Guid.NewGuid();

			// Removes every existing row for this person and concept first, so repeated saves do
			// not pile up duplicate mappings.
			int rowsDeleted = DeletePatientSnomed( personId, conceptId );

			// A delete of zero rows also passes, so the first mapping for a person/concept pair is
			// inserted too. A failing delete throws and skips the insert.
			if ( rowsDeleted >= 0 )
			{
				InsertPatientSnomed( conceptId, personId, uniqId, icdCode );
			}
		}

		/// <summary>
		/// InsertPatientSnomed
		/// </summary>
		/// <param name="conceptId"></param>
		/// <param name="personId"></param>
		/// <param name="uniqId"></param>
		/// <param name="icdCode"></param>
		/// <returns>Returns value that indicates success</returns>
		private int InsertPatientSnomed( string conceptId, Guid personId, Guid uniqId, string icdCode )
        {
			// Inserts one patient_snomed_icd_xref row, with creator and modifier taken from the
			// session user.
			using ( DatabaseClient dbClient = new DatabaseClient( InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString ) )
			{
				List<SmartParam> paramCollection = new List<SmartParam>();

				// Every parameter is marked Input explicitly. Binding is still by name.
				paramCollection.Add( new SmartParam( "@p_uniq_id", uniqId, ParameterDirection.Input ) );
				paramCollection.Add( new SmartParam( "@p_person_id", personId, ParameterDirection.Input ) );
				paramCollection.Add( new SmartParam( "@p_snomed_concept_id", conceptId, ParameterDirection.Input ) );
				paramCollection.Add( new SmartParam( "@p_icd_code", icdCode, ParameterDirection.Input ) );
				paramCollection.Add( new SmartParam( "@p_created_by", this.Session.UserId, ParameterDirection.Input ) );
				paramCollection.Add( new SmartParam( "@p_modified_by", this.Session.UserId, ParameterDirection.Input ) );

				try
				{
					// Returns the affected-row count. The statement supplies no timestamp columns.
					return dbClient.ExecuteNonQuery( @" INSERT INTO patient_snomed_icd_xref (
																			uniq_id,
																			person_id,
																			snomed_concept_id,
																			icd_code,
																			created_by,
																			modified_by
																			)
																			VALUES
																			( @p_uniq_id,
																				@p_person_id,
																				@p_snomed_concept_id,
																				@p_icd_code,
																				@p_created_by,
																				@p_modified_by)
																				",
					paramCollection.ToArray() );
				}
				catch ( Exception ex )
				{
					// The message names both the person and the concept, for tracing which pair
					// failed.
					throw new Exception( "Failed to insert patient_snomed_icd_xref " +
					" [ person_id = " + personId + " snomed_concept_id = " + conceptId + " ].", ex );
				}
			}
		}

		/// <summary>
		/// DeletePatientSnomed
		/// </summary>
		/// <param name="personId"></param>
		/// <param name="conceptId"></param>
		/// <returns>Returns value that indicates success</returns>
		private int DeletePatientSnomed( Guid personId, string conceptId )
        {
			// Removes all cross-reference rows for a person/concept pair. It returns how many
			// went, which can be 0.
			using ( DatabaseClient dbClient = new DatabaseClient( InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString ) )
			{
				List<SmartParam> paramCollection = new List<SmartParam>();

				paramCollection.Add( new SmartParam( "p_person_id", personId ) );
				paramCollection.Add( new SmartParam( "p_snomed_concept_id", conceptId ) );

				try
				{
					// The filter matches on both columns, so mappings for the person's other
					// concepts stay.
					return dbClient.ExecuteNonQuery( @" DELETE FROM patient_snomed_icd_xref 
						WHERE person_id = p_person_id 
						AND snomed_concept_id = p_snomed_concept_id ",
						paramCollection.ToArray() );
				}
				catch ( Exception ex )
				{
					throw new Exception( "Failed to delete patient_snomed_icd_xref " +
						" [ person_id = " + personId + " snomed_concept_id = " + conceptId + " ].", ex );
				}
			}
		}

        /// <summary>
        /// Retrieves the diagnosis library ID. This can be be default
        /// </summary>
        /// <returns>Guid.Empty for the default library, otherwise the practice's library</returns>
        private Guid GetDiagnosisLibraryId()
        {
            // Read without a null check, so a session is required.
            string practice_Id = this.Session.PracticeId;

            //default library
            Guid diag_lib_id = Guid.Empty;

			using ( DatabaseClient dbClient = new DatabaseClient( InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString ) )
			{
				List<SmartParam> clsParamCollection = new List<SmartParam>();
				clsParamCollection.Add( new SmartParam( "@practiceId", practice_Id ) );

				using ( SmartDataReader clsReader = new SmartDataReader( @" SELECT 
																	          diagnosis_code_lib_id 
																	        FROM practice_misc 
																	        WHERE practice_id = @practiceId", 
					dbClient, 
					clsParamCollection.ToArray() ) )
				{
					// Only the first returned row is read. With no row for the practice, the
					// Guid.Empty default set above is returned.
					if ( clsReader.Read() )
					{
						diag_lib_id = clsReader[ 0 ].GetSysGuidSafe();
					}
				}
			}

			return diag_lib_id;
		}

		/// <summary>
		/// AddToTrackedProblems
		/// </summary>
		/// <param name="userId"></param>
		/// <param name="problemId"></param>
		/// <returns>Returns value that indicates success</returns>
		private int AddToTrackedProblems( int userId, Guid problemId )
        {
			// Inserts the user/problem tracking row that ManageTrackedProblems toggles. It does
			// not check for an existing row itself.
			using ( DatabaseClient dbClient = new DatabaseClient( InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString ) )
			{
				List<SmartParam> paramCollection = new List<SmartParam>();

				paramCollection.Add(new SmartParam("@problemId", problemId ));
				paramCollection.Add(new SmartParam("@userId", userId ));
				// The tracking user is also recorded as the creator and the modifier.
				paramCollection.Add(new SmartParam("@created_by", userId));
				paramCollection.Add(new SmartParam("@modified_by", userId));

				try 
				{ 
					return dbClient.ExecuteNonQuery(@" INSERT INTO tracked_problem_xref (
																			user_id,
																			problem_id,
																			created_by,
																			modified_by	)
																	VALUES
																			(@userId,
																			@problemId,
																			@created_by,
																			@modified_by)
																	",
				paramCollection.ToArray() );
				}
				catch ( Exception ex )
				{ 
					throw new Exception( "Failed to insert problem to tracked_problem_xref [" + problemId + "].", ex );
				}
			}
		}

		/// <summary>
		/// RemoveFromTrackedProblems
		/// </summary>
		/// <param name="userId"></param>
		/// <param name="problemId"></param>
		/// <returns>Returns value that indicates success</returns>
		private int RemoveFromTrackedProblems( int userId, Guid problemId )
        {
			// Deletes the tracking row for exactly this user and problem. Other users' tracking of
			// the same problem is kept.
			using ( DatabaseClient dbClient = new DatabaseClient( InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString ) )
			{
				List<SmartParam> paramCollection = new List<SmartParam>();

				paramCollection.Add(new SmartParam("@problem_id", problemId ));
				paramCollection.Add(new SmartParam("@user_id", userId ));

				try 
				{ 
					return dbClient.ExecuteNonQuery( @" DELETE FROM tracked_problem_xref 
						WHERE problem_id = @problem_id
						AND user_id = @user_id ",
					paramCollection.ToArray() );
				}
				catch ( Exception ex )
				{ 
					throw new Exception( "Failed to delete problem from tracked_problem_xref [" + problemId + "].", ex );
				}
			}
		}

		/// <summary>
		/// GetPatientProblemOnProblemId
		/// </summary>
		/// <param name="problemId"></param>
		/// <param name="patientId"></param>
		/// <param name="userId"></param>
		/// <returns>The patient problem, or null if none was found</returns>
		private PatientProblemRecord GetPatientProblemOnProblemId(Guid problemId, Guid patientId, int userId)
        {
			// Holds at most the rows for one uniq_id. Only the first one is returned.
			List<PatientProblemRecord> lstPatientProblems = new List<PatientProblemRecord>();

			using ( DatabaseClient dbClient = new DatabaseClient( InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString ) )
			{
				List<SmartParam> clsParamCollection = new List<SmartParam>();

				StringBuilder sb = new StringBuilder();
				sb.Append( "SELECT uniq_id, enterprise_id, practice_id, pp.concept_id, description, fully_specified_name, " );
				sb.Append( "side_id, site, onset_date, last_addressed_date, resolved_date, resolved_reason, " );
				sb.Append( "resolved_by, problem_status_id, clinical_status_id, chronic_ind, secondary_condition_ind, location_id, provider_id, recorded_elsewhere_ind, recorded_elsewhere_source, " );
				sb.Append( "pp.created_by, pp.modified_by, pp.create_timestamp, pp.create_timestamp_tz, pp.modify_timestamp_tz, pp.modify_timestamp, " );
				sb.Append( "concept_effdate, concept_expdate, ISNULL(xref.problem_id, '00000000-0000-0000-0000-000000000000') as trackedID  " );
				sb.Append( "FROM patient_problems pp " );
				sb.Append( "JOIN extract_snomed_concept esc on pp.concept_id = esc.conceptcode " );
				sb.Append( "LEFT OUTER JOIN tracked_problem_xref xref on pp.uniq_id = xref.problem_id AND xref.user_id = @p_UserId " );
				sb.Append( "WHERE person_id = @p_PatientId AND delete_ind = 'N' AND pp.concept_id = esc.conceptcode " );

				// Same filters as GetPatientProblems, narrowed to one problem id. No practice
				// filter is applied.
				sb.Append( "AND enterprise_id = @p_EnterpriseId AND pp.uniq_id = @p_problemId");

				clsParamCollection.Add( new SmartParam( "@p_PatientId", patientId ) );
				// The tracking join uses the _userId field. The userId argument appears only in
				// the error message below.
				clsParamCollection.Add( new SmartParam( "@p_UserId", _userId ) );
				clsParamCollection.Add( new SmartParam( "@p_EnterpriseId", _enterpriseId ) );
				clsParamCollection.Add( new SmartParam( "@p_problemId", problemId ) );

				try
				{
					using ( SmartDataTable dstPatientProblems = new SmartDataTable( sb.ToString(), dbClient, clsParamCollection.ToArray() ) ) 
					{ 
						foreach ( SmartRow row in dstPatientProblems ) 
						{ 
							PatientProblemRecord problem = new PatientProblemRecord
							{
								Id = row[ "uniq_id" ].GetSysGuidSafe(),
								EnterpriseId = row[ "enterprise_id" ].GetString(),
								PracticeId = row[ "practice_id" ].GetString(),
								PersonId = patientId,
								ConceptId = row[ "concept_id" ].GetString(),
								Description = row[ "description" ].GetString(),
								FullySpecifiedName = row[ "fully_specified_name" ].GetString(),
								SideId = row[ "side_id" ].GetString(),
								Site = row[ "site" ].GetString(),
								DateOnset = row[ "onset_date" ].GetString(),
								LastAddressed = row[ "last_addressed_date" ].GetString(),
								DateResolved = row[ "resolved_date" ].GetString(),
								ResolvedReason = row[ "resolved_reason" ].GetString(),
								ResolvedBy = row[ "resolved_by" ].IsDBNull ? (int?) null : row[ "resolved_by" ].GetInt32Safe(),
								ProblemStatusId = row[ "problem_status_id" ].GetString(),
								ClinicalStatusId = row[ "clinical_status_id" ].GetSysGuidSafe(),
								ChronicIndicator = row[ "chronic_ind" ].GetString(),
								SecondaryConditionIndicator = row[ "secondary_condition_ind" ].GetString(),
								LocationId = row[ "location_id" ].GetSysGuidSafe(),
								ProviderId = row[ "provider_id" ].GetSysGuidSafe(),
								RecordedElsewhereIndicator = row[ "recorded_elsewhere_ind" ].GetString(),
								RecordedElsewhereSource = row[ "recorded_elsewhere_source" ].GetString(),
								CreatedBy = row[ "created_by" ].GetInt32Safe(),
								CreateTimestamp = row[ "create_timestamp" ].GetDateTimeSafe(),
								CreateTimestampTimeZone = row[ "create_timestamp_tz" ].GetInt32Safe(),
								ModifiedBy = row[ "modified_by" ].GetInt32(),
								ModifyTimestamp = row[ "modify_timestamp" ].GetDateTimeSafe(),
								ModifyTimestampTimeZone = row[ "modify_timestamp_tz" ].GetInt32Safe(),
								SnomedConceptEffectiveDate = row[ "concept_effdate" ].GetString(),
								SnomedConceptExpiredDate = row[ "concept_expdate" ].GetString(),
								TrackedIndicator = !String.IsNullOrEmpty( row[ "trackedID" ].GetString() ) && row[ "trackedID" ].GetString().Trim() != "00000000-0000-0000-0000-000000000000" ? "Y" : "N"
							};

							// Same cache lookup as in GetPatientProblems. A resolver id missing
							// from the cache throws and is reported by the catch below.
							if ( problem.ResolvedBy.HasValue )
							{
								User user = ListCache.Lists.Users.First( u => u.UserId == problem.ResolvedBy.Value);
								problem.ResolvedByUserName = user.LoginId;
							}

							lstPatientProblems.Add( problem );
						}
					} 
				}
				catch ( Exception ex )
				{ 
					throw new Exception( "Failed to get patient problems from GetPatientProblemOnProblemId method for problemId [" 
						+ problemId.ToString() + "] patientId [" + patientId.ToString() + "] and userId [" + userId.ToString() + "] : " + ex.Message, ex );
				}
			}

			// Null when the problem is deleted, belongs to another patient or enterprise, or has a
			// concept missing from extract_snomed_concept.
			return lstPatientProblems.FirstOrDefault();
		}

		/// <summary>
		/// Save Diagnosis
		/// </summary>
		/// <param name="dbClient"></param>
		/// <param name="patientDiagnosis"></param>
		/// <returns>Returns value that indicates success</returns>
		private int SaveDiagnosis( DatabaseClient dbClient, PatientDiagnosis patientDiagnosis)
		{
			// This second client is used only to read the server time. The insert itself runs on
			// the dbClient passed in.
			using ( DatabaseClient dbClientServerDateTime = new DatabaseClient( InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString ) )
			{
				ServerDateTime serverDateTime = new ServerDateTime( dbClientServerDateTime.TimeZoneDbHelper, dbClientServerDateTime.TimeZoneDbHelper.ServerNow, this.Session.TimeZone );
				// Stamps the caller's diagnosis object with the session user and time zone before
				// binding, so the caller sees these values afterwards.
				patientDiagnosis.CreateTimestampTz = serverDateTime.ReferenceId;
				patientDiagnosis.ModifyTimestampTz = serverDateTime.ReferenceId;
				patientDiagnosis.CreatedBy = this.Session.UserId;
				patientDiagnosis.ModifiedBy = this.Session.UserId;

				List<SmartParam> paramCollection = new List<SmartParam> 
				{ 
					new SmartParam( "@p_UniqueId", patientDiagnosis.UniqueId, ParameterDirection.Input ),
					new SmartParam( "@p_EnterpriseId", patientDiagnosis.EnterpriseId, ParameterDirection.Input ),
					new SmartParam( "@p_PracticeId", patientDiagnosis.PracticeId, ParameterDirection.Input ),
					new SmartParam( "@p_PersonId", patientDiagnosis.PersonId, ParameterDirection.Input ),
					new SmartParam( "@p_EncId", patientDiagnosis.EncounterId, ParameterDirection.Input ),
					new SmartParam( "@p_EncounterId", patientDiagnosis.EncounterId, ParameterDirection.Input ),
					new SmartParam( "@p_DiagnosisCodeId", patientDiagnosis.DiagnosisCodeId, ParameterDirection.Input ),
					new SmartParam( "@p_IcdCodeId", patientDiagnosis.IcdCodeId, ParameterDirection.Input ),
					new SmartParam( "@p_DiagnosisCodeLibId", patientDiagnosis.DiagnosisCodeLibId, ParameterDirection.Input ),
					new SmartParam( "@p_Description", patientDiagnosis.Description, ParameterDirection.Input ),
					new SmartParam( "@p_DateOnsetSymptoms", patientDiagnosis.DateOnsetSympt == DateTime.MinValue ? "" : patientDiagnosis.DateOnsetSympt.ToString( "yyyyMMdd" ), ParameterDirection.Input ),
					new SmartParam( "@p_DateDiagnosed", patientDiagnosis.DateDiagnosed == DateTime.MinValue ? "" : patientDiagnosis.DateDiagnosed.ToString( "yyyyMMdd" ), ParameterDirection.Input ),
					new SmartParam( "@p_DateResolved", patientDiagnosis.DateResolved == DateTime.MinValue ? "" : patientDiagnosis.DateResolved.ToString( "yyyyMMdd" ), ParameterDirection.Input ),
					new SmartParam( "@p_LocationId", patientDiagnosis.LocationId, ParameterDirection.Input ),
					new SmartParam( "@p_ProviderId", patientDiagnosis.ProviderId, ParameterDirection.Input ),
					new SmartParam( "@p_Note", patientDiagnosis.Note, DBCommand.DbDataTypes.VarChar, ParameterDirection.Input ),
					new SmartParam( "@p_StatusId", patientDiagnosis.StatusId, ParameterDirection.Input ),
					new SmartParam( "@p_SeverityId", patientDiagnosis.SeverityId, ParameterDirection.Input ),
					new SmartParam( "@p_DxPriority", patientDiagnosis.DxPriority, DBCommand.DbDataTypes.TinyIntUnsigned, ParameterDirection.Input ),
					new SmartParam( "@p_ChronicInd", patientDiagnosis.ChronicInd, ParameterDirection.Input ),
					new SmartParam( "@p_RecordedElsewhereInd", patientDiagnosis.RecordedElsewhereInd, ParameterDirection.Input ),
					new SmartParam( "@p_NgHccId", patientDiagnosis.NgHccId, ParameterDirection.Input ),
					new SmartParam( "@p_NgRxHccId", patientDiagnosis.NgRxHccId, ParameterDirection.Input ),
					new SmartParam( "@p_SourceProductId", patientDiagnosis.SourceProductId, DBCommand.DbDataTypes.VarChar, ParameterDirection.Input ),
					new SmartParam( "@p_CreatedBy", patientDiagnosis.CreatedBy, ParameterDirection.Input ),
					new SmartParam( "@p_CreateTimeStampTimezone", patientDiagnosis.CreateTimestampTz, ParameterDirection.Input ),
					new SmartParam( "@p_ModifiedBy", patientDiagnosis.ModifiedBy, ParameterDirection.Input ),
					new SmartParam( "@p_ModifyTimeStampTimezone", patientDiagnosis.ModifyTimestampTz, ParameterDirection.Input )
				};

				try
				{
					// INSERT ... SELECT with a bare MAX aggregate yields exactly one row even when
					// the encounter has no diagnoses yet. encounter_dx_priority is therefore 1 for
					// the first diagnosis, and 3 when priorities 1 and 2 already exist.
					int rowsAffected = dbClient.ExecuteNonQuery(
						@" INSERT INTO patient_diagnosis 
					(  encounter_dx_priority
					 , uniq_id
					 , enterprise_id
					 , practice_id
					 , person_id
					 , enc_id
					 , diagnosis_code_id
					 , icd9cm_code_id
					 , diagnosis_code_lib_id
					 , description
					 , date_onset_sympt
					 , date_diagnosed
					 , date_resolved
					 , location_id
					 , provider_id
					 , note
					 , status_id
					 , severity_id
					 , dx_priority
					 , chronic_ind
					 , recorded_elsewhere_ind
					 , nghcc_id
					 , ngrxhcc_id
					 , created_by
					 , create_timestamp
					 , modified_by
					 , modify_timestamp
					 , source_product_id
					 , create_timestamp_tz
					 , modify_timestamp_tz
					 ) 
					 SELECT ISNULL(MAX(encounter_dx_priority), 0) + 1
					 , @p_UniqueId
					 , @p_EnterpriseId
					 , @p_PracticeId
					 , @p_PersonId
					 , @p_EncId
					 , @p_DiagnosisCodeId
					 , @p_IcdCodeId
					 , @p_DiagnosisCodeLibId
					 , @p_Description
					 , @p_DateOnsetSymptoms
					 , @p_DateDiagnosed
					 , @p_DateResolved
					 , @p_LocationId
					 , @p_ProviderId
					 , @p_Note
					 , @p_StatusId
					 , @p_SeverityId
					 , @p_DxPriority
					 , @p_ChronicInd
					 , @p_RecordedElsewhereInd
					 , @p_NgHccId
					 , @p_NgRxHccId
					 , @p_CreatedBy
					 , {fn Now()}
					 , @p_ModifiedBy
					 , {fn Now()}
					 , @p_SourceProductId
					 , @p_CreateTimeStampTimezone
					 , @p_ModifyTimeStampTimezone
					 FROM patient_diagnosis 
					 where enc_id = @p_EncounterId ",
						paramCollection.ToArray() );

					// After a successful insert, the person's SNOMED-to-ICD cross-reference for
					// this concept is replaced with the diagnosis's ICD code.
					if ( rowsAffected > 0 )
					{
						ManageSnomed( patientDiagnosis.SnomedConceptId, patientDiagnosis.PersonId, patientDiagnosis.IcdCodeId );
					}

					return rowsAffected;
				}
				catch ( Exception ex )
				{
					// A failure in either the insert or the cross-reference update is reported
					// under this message with the diagnosis UniqueId.
					throw new Exception( "Failed to insert note to patient_diagnosis [" + patientDiagnosis.UniqueId + "].", ex );
				}
			}
		}
	}
}
