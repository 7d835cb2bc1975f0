using System;
using System.ServiceModel;
using GalraNo.Core;
using GalraNo.Data;
using GalraNo.iFX.Core;
using RenvoVo.Server;

namespace GalraNo.DataAccess.PersonAccessibility
{
    /// <summary>
    /// Reads the access rules of a person from the person table.
    /// </summary>
    [IxlaTra]
    [InProcServiceBehavior]
    public class PersonRules : InProcServiceBase, IPersonRules
    {
        /// <summary>
        /// The person row of the enterprise carries the chart indicator (enterprise_chart_ind,
        /// set when the patient is added or the person saved); an unknown person, another
        /// enterprise's person or any indicator other than 'Y' gives a practice chart.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public bool IsEnterpriseChart(string enterpriseId, Guid personId)
        {
            const string sql = "SELECT COUNT(*) FROM person WHERE person_id = @personId AND enterprise_id = @enterpriseId AND enterprise_chart_ind = 'Y'";
            using (var client = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                return ((NGValue)client.ExecuteSmartValue(sql, new SmartParam("@personId", personId), new SmartParam("@enterpriseId", enterpriseId))).GetInt32() > 0;
            }
        }
    }
}
