using System;
using System.Collections.Generic;
using System.Data;
using System.ServiceModel;

using GalraNo.iFX.Core;
using GalraNo.iFX.Data;

using GalraNo.Contract.Common;

using GalraNo.Core;
using GalraNo.Data;

using RenvoVo.Server;

namespace GalraNo.DataAccess.ClinicalChart
{
    [InProcServiceBehavior]
    [IxlaTra]
    public class ActiveModulesDataAccess : InProcServiceBase, IActiveModules
    {
        #region implementation of IActiveModules
        /// <summary>
        /// When a user opens a chart (chart editable mode)
        /// then Active Module Table should be updated.
        /// </summary>
        /// <param name="personId">the person being accessed</param>
        /// <param name="sessionId">workstation_id (sessionId)</param>
        /// <param name="sourceApplication">module_id (source application in which session is open)</param>
        /// <returns>True or False</returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public bool EditMode(Guid personId, string sessionId, string sourceApplication)
        {
            // Guid.Empty stands for no patient; the method returns before any connection is opened
            // or row written.
            if (Guid.Empty == personId)
            {
                return false;
            }

            // Both timestamps use the database server's GetDate(), so they follow the server
            // clock, not the client's.
            string sql = "INSERT INTO active_modules" +
                  " (" +
                  "  active_module_id," +
                  "  user_id," +
                  "  person_id," +
                  "  workstation_id," +
                  "  module_id," +
                  "  created_by," +
                  "  modified_by," +
                  "  create_timestamp," +
                  "  modify_timestamp" +
                  "  )" +
                  " VALUES" +
                  " (" +
                  " @active_module_id," +
                  " @user_id," +
                  " @person_id," +
                  " @workstation_id," +
                  " @module_id," +
                  " @created_by," +
                  " @modified_by," +
                  " GetDate()," +
                  " GetDate()" +
                  "  )";

            using (DatabaseClient db = new DatabaseClient(
                InstanceMgr.ProcessInstance,
                Settings.MainDbDriver,
                Settings.MainDbConnectionString))
            {
                List<SmartParam> paramList = new List<SmartParam>();

                var activeModuleId = Guid.NewGuid();

                paramList.Add(new SmartParam("@active_module_id", activeModuleId, ParameterDirection.Input));
                // The acting user comes from the service session, not from the caller, and the
                // same id fills user_id, created_by and modified_by.
                paramList.Add(new SmartParam("@user_id", Session.UserId, ParameterDirection.Input));
                paramList.Add(new SmartParam("@person_id", personId, ParameterDirection.Input));
                paramList.Add(new SmartParam("@workstation_id", sessionId, ParameterDirection.Input));
                paramList.Add(new SmartParam("@module_id", sourceApplication, ParameterDirection.Input));
                paramList.Add(new SmartParam("@created_by", Session.UserId, ParameterDirection.Input));
                paramList.Add(new SmartParam("@modified_by", Session.UserId, ParameterDirection.Input));

                // Each call inserts a new row with a fresh active_module_id, so opening the same
                // chart twice from the same workstation and module leaves two rows; nothing here
                // checks for an existing entry.
                db.ExecuteNonQuery(sql, paramList.ToArray());
            }
            // The result is true once the insert has run, so callers can use the return value to
            // tell success from the empty-person case.
            return true;
        }

        /// <summary>
        /// When a user closes the chart (Read only mode)
        /// </summary>
        /// <param name="personId">the person being accessed</param>
        /// <returns>True or False</returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public bool ReadOnlyMode(Guid personId)
        {
            if (Guid.Empty == personId)
            {
                return false;
            }

            // The connection is opened and disposed with nothing run against it, so closing a
            // chart leaves its active_modules rows in place.
            using (DatabaseClient db = new DatabaseClient(
                InstanceMgr.ProcessInstance,
                Settings.MainDbDriver,
                Settings.MainDbConnectionString))
            {
            }
            return false;
        }
        #endregion
    }
}
