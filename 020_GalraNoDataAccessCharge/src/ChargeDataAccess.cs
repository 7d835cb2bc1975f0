/*
 * Stores and removes rows in the pending_charge table, and reads a person's procedures together
 * with provider, diagnosis and modifier descriptions. The two write operations pick their database
 * client the same way. A non-empty transaction id looks up a client already registered with
 * SmartTransactionManager, while Guid.Empty makes a fresh client on the main database that is
 * disposed when the call ends. Both branches of the public AddPendingCharge go through the private
 * overload, which builds the INSERT and stamps the server time. The read always opens its own
 * client and maps the query result through EntityHelper into PatientProcedureListing items.
 */
#region NameSpaces

using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Threading;

using GalraNo.Core;
using GalraNo.Core.Logging;
using GalraNo.iFX.Core;
using GalraNo.iFX.Data;
using GalraNo.Data;
using GalraNo.iFX.Data.Entity;
using GalraNo.Contract.Mobile.ClinicalChart;
using RenvoVo.Server;

#endregion

namespace GalraNo.DataAccess.Charge
{
    #region Entity

    /// <summary>
    /// Entity definition of a pending charge
    /// </summary>
    [DataContract]
    public class PendingCharge
    {
        /// <summary>
        /// Practice id
        /// </summary>
        [DataMember]
        public string PracticeId { get; set; }
        /// <summary>
        /// Unique id
        /// </summary>
        [DataMember]
        public Guid UniqueId { get; set; }
        /// <summary>
        /// Encounter id
        /// </summary>
        [DataMember]
        public Guid EncounterId {get;set;}
        /// <summary>
        /// Created by
        /// </summary>
        [DataMember]
        public int CreatedBy { get; set; }
        /// <summary>
        /// Modified by
        /// </summary>
        [DataMember]
        public int ModifiedBy { get; set; }
    }
    #endregion

    #region DataAccess Functions

    /// <summary>
    /// This class provides the data access functionalities
    /// </summary>
    [IxlaTra]
    [InProcServiceBehavior]
    public class ChargeDataAccess : InProcServiceBase, IChargeDataAccess
    {
        #region AddPendingCharge

        /// <summary>
        /// Adds a pending charge
        /// </summary>
        /// <param name="pendingCharge">pendingCharge</param> 
        /// <param name="transactionId">transactionId</param> 
        /// <returns>flag indicating whether the pending charge has been added or not</returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public bool AddPendingCharge(PendingCharge pendingCharge, Guid transactionId)
        {
            try
            {
                // Guid.Empty means the caller has no open transaction; any other value makes the
                // insert run on the same client as the caller's other work in that transaction.
                if (transactionId != Guid.Empty)
                {
                    // The client belongs to the transaction and is not wrapped in using here, so
                    // it stays open for later calls that share the same transaction id.
                    DatabaseClient dbClient = SmartTransactionManager.DbClients[transactionId];
                    AddPendingCharge(pendingCharge, dbClient);
                }
                else
                {
                    // Without a transaction this method owns the client, and the using block
                    // disposes it as soon as the single insert finishes.
                    using (DatabaseClient dbClient =
                        new DatabaseClient(InstanceMgr.ProcessInstance,
                                           Settings.MainDbDriver,
                                           Settings.MainDbConnectionString))
                    {
                        AddPendingCharge(pendingCharge, dbClient);
                    }
                }
                // The result is true whenever no exception escapes; a failed lookup or insert
                // reaches the caller as an exception, not as false.
                return true;
            }
            catch (Exception)
            {
                // throw without an operand rethrows the same exception and keeps its original
                // stack trace.
                throw;
            }
        }
        #endregion

        #region DeletePendingCharge
        /// <summary>
        /// Deletes a pending charge
        /// </summary>
        /// <param name="procedureUniqueId">procedureUniqueId</param> 
        /// <param name="transactionId">transactionId</param> 
        /// <returns>flag indicating whether the pending charge has been deleted or not</returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public bool DeletePendingCharge(Guid procedureUniqueId, Guid transactionId)
        {
            try
            {
                // The row is matched on uniq_id, so procedureUniqueId must be the UniqueId the
                // charge was added with; the affected row count is not checked, so a value that
                // matches no row still returns true.
                string deleteSQL = "DELETE pending_charge WHERE uniq_id = @UniqueId ";
                if (transactionId != Guid.Empty)
                {
                    // Same client choice as AddPendingCharge: a transaction's shared client is
                    // borrowed and left open, while the else branch creates and disposes its own.
                    DatabaseClient dbClient = SmartTransactionManager.DbClients[transactionId];
                    dbClient.ExecuteNonQuery(deleteSQL, new SmartParam[] { new SmartParam("@UniqueId", procedureUniqueId) });
                }
                else
                {
                    using (DatabaseClient dbClient =
                        new DatabaseClient(InstanceMgr.ProcessInstance,
                                           Settings.MainDbDriver,
                                           Settings.MainDbConnectionString))
                    {
                        dbClient.ExecuteNonQuery(deleteSQL, new SmartParam[] { new SmartParam("@UniqueId", procedureUniqueId) });
                    }
                }
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion

        #region GetPatientProcedureListing
        /// <summary>
        /// Gets the list of procedures for a patient
        /// </summary>
        /// <param name="personId">person ID</param>
        /// <returns>List of procedures for a patient</returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<PatientProcedureListing> GetPatientProcedureListing(Guid personId)
        {
            // The start and end trace lines carry the managed thread id so the two can be paired
            // in the log when calls overlap.
            Logger.Trace(String.Format("Thread {0} loading PatientProcedureListing", Thread.CurrentThread.ManagedThreadId));
            IEnumerable<PatientProcedureListing> retVal = null;

            // Params
            List<SmartParam> smartParamList = new List<SmartParam>();

            // Where clauses
            string personIdWhereClause = "p.person_id = @personid";
            // The person id is sent as a parameter and is never concatenated into the SQL text.
            smartParamList.Add(new SmartParam("@personid", personId, ParameterDirection.Input));

            using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance,
                                                                Settings.MainDbDriver,
                                                                Settings.MainDbConnectionString))
            {
                // Inner joins drop any procedure whose encounter or provider row is missing, while
                // the left joins keep the procedure and leave a description null when a diagnosis
                // or modifier slot is empty or unmatched. Diagnosis rows must match on both code
                // id and library id.
                string sql = @"SELECT	
	                                p.person_id,
	                                e.enc_id,
	                                e.enc_timestamp,
	                                p.uniq_id,
	                                p.create_timestamp,
	                                p.service_item_id,
	                                p.service_item_desc,
	                                p.service_date,
	                                p.provider_id,	
	                                prvd.[description] AS provider_description,
	                                p.diagnosis_code_id_1,dcm1.[description] AS diagnosis_description_1,
	                                p.modifier_id_1, mm1.[description] AS modifier_description_1,
	                                p.diagnosis_code_id_2, dcm2.[description] AS diagnosis_description_2,
	                                p.modifier_id_2, mm2.[description] AS modifier_description_2,
	                                p.diagnosis_code_id_3, dcm3.[description] AS diagnosis_description_3,
	                                p.modifier_id_3, mm3.[description] AS modifier_description_3, 
	                                p.diagnosis_code_id_4, dcm4.[description] AS diagnosis_description_4,
	                                p.modifier_id_4, mm4.[description] AS modifier_description_4	
                            FROM dbo.patient_procedure p
                            INNER JOIN dbo.patient_encounter e ON p.enc_id = e.enc_id
                            INNER JOIN dbo.provider_mstr prvd ON p.provider_id = prvd.provider_id

                            LEFT OUTER JOIN diagnosis_code_mstr dcm1 ON p.diagnosis_code_id_1 = dcm1.diagnosis_code_id AND p.diagnosis_code_lib_id_1 = dcm1.diagnosis_code_lib_id 
                            LEFT OUTER JOIN diagnosis_code_mstr dcm2 ON p.diagnosis_code_id_2 = dcm2.diagnosis_code_id AND p.diagnosis_code_lib_id_2 = dcm2.diagnosis_code_lib_id 
                            LEFT OUTER JOIN diagnosis_code_mstr dcm3 ON p.diagnosis_code_id_3 = dcm3.diagnosis_code_id AND p.diagnosis_code_lib_id_3 = dcm3.diagnosis_code_lib_id 
                            LEFT OUTER JOIN diagnosis_code_mstr dcm4 ON p.diagnosis_code_id_4 = dcm4.diagnosis_code_id AND p.diagnosis_code_lib_id_4 = dcm4.diagnosis_code_lib_id 

                            LEFT OUTER JOIN modifier_mstr mm1 ON p.modifier_id_1 = mm1.modifier_id
                            LEFT OUTER JOIN modifier_mstr mm2 ON p.modifier_id_2 = mm2.modifier_id
                            LEFT OUTER JOIN modifier_mstr mm3 ON p.modifier_id_3 = mm3.modifier_id
                            LEFT OUTER JOIN modifier_mstr mm4 ON p.modifier_id_4 = mm4.modifier_id WHERE ";

                // The query text above ends in WHERE, so the person filter has to be appended
                // first, before the delete filter and the ORDER BY.
                sql += personIdWhereClause;
                // Both letter cases of the delete flag are excluded; under SQL comparison rules a
                // NULL delete_ind fails both tests, so those rows are left out as well.
                sql += " AND (p.delete_ind <> 'Y' AND p.delete_ind <> 'y')  ";
                // Newest procedures come first.
                sql += " ORDER BY p.create_timestamp DESC ";
                // The entity list is built while both the table and the client are still inside
                // their using blocks.
                using (SmartDataTable smartDataTable = new SmartDataTable(sql, dbClient, smartParamList.ToArray()))
                {
                    // Build retVal from the Smart table
                    retVal = new EntityHelper<PatientProcedureListing>(smartDataTable);
                }
            }
            Logger.Trace(String.Format("Thread {0} loaded PatientProcedureListing", Thread.CurrentThread.ManagedThreadId));
            // retVal is set by this point, because an exception from the query leaves the method
            // before it is reached.
            return retVal;
        }
        #endregion

        #region AddPendingCharge private method
        /// <summary>
        /// AddPendingCharge private method
        /// Adds a pending charge 
        /// </summary>
        private void AddPendingCharge(PendingCharge pendingCharge, DatabaseClient dbClient)
        {
            // ServerDateTime combines the database server's current time, read through this
            // client's time-zone helper, with the session's time zone.
            ServerDateTime serverDateTime = new ServerDateTime(dbClient.TimeZoneDbHelper, dbClient.TimeZoneDbHelper.ServerNow, Session.TimeZone);
            List<SmartParam> smartParamList = new List<SmartParam>();
            string sqlCmd = "INSERT INTO pending_charge (uniq_id, practice_id, enc_id, ";
            sqlCmd += "created_by, create_timestamp, modified_by, modify_timestamp) ";
            sqlCmd += "VALUES (@uniqId, @practiceId, @encounterId, ";
            sqlCmd += "@createdBy, @createTimestamp, @modifiedBy, @modifyTimestamp)";
            // UniqueId comes from the caller and is not generated here; it is the value
            // DeletePendingCharge later matches against uniq_id.
            smartParamList.Add(new SmartParam("@uniqId", pendingCharge.UniqueId, ParameterDirection.Input));
            smartParamList.Add(new SmartParam("@practiceId", pendingCharge.PracticeId, ParameterDirection.Input));
            smartParamList.Add(new SmartParam("@encounterId", pendingCharge.EncounterId, ParameterDirection.Input));
            smartParamList.Add(new SmartParam("@createdBy", pendingCharge.CreatedBy, ParameterDirection.Input));
            // create_timestamp and modify_timestamp both get this same ServerTime value, so a new
            // row has equal created and modified times.
            smartParamList.Add(new SmartParam("@createTimestamp", serverDateTime.ServerTime, ParameterDirection.Input));
            smartParamList.Add(new SmartParam("@modifiedBy", pendingCharge.ModifiedBy, ParameterDirection.Input));
            smartParamList.Add(new SmartParam("@modifyTimestamp", serverDateTime.ServerTime, ParameterDirection.Input));
            // Nothing is returned here; the public overload reports success only by reaching its
            // return true.
            dbClient.ExecuteNonQuery(sqlCmd, smartParamList.ToArray());
        }
        #endregion
    }
    #endregion
}
