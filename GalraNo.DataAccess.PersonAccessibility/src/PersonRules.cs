using System;
using System.ServiceModel;
using GalraNo.Contract.PersonLookup;
using GalraNo.Core;
using GalraNo.Data;
using GalraNo.iFX.Cache;
using GalraNo.iFX.Core;
using RenvoVo.Server;

namespace GalraNo.DataAccess.PersonAccessibility
{
    /// <summary>
    /// Reads the access rules of a person from the person table and sets the limits of a person search.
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

        /// <summary>
        /// The user's share type narrows the patients found (see PatientShareType); the secure lookup
        /// permission lifts it, and the add-to-inclusion permission lifts the need to be included (the
        /// user finds patients to include), excluded patients staying hidden. The privacy level always
        /// applies. The portal is enrolled per practice, so a portal search counts this practice's
        /// charts only.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public Rules GetRules(FilterCriteria criteria, bool isGaldaRelEnabled)
        {
            PatientShareType share = criteria.HasSecureLookupPermission
                ? PatientShareType.None
                : UserFilterHelper.GetPatientShareType(Session.EnterpriseId, Session.PracticeId, Session.UserId);
            if (criteria.HasAdd2InclusionPermission && (share == PatientShareType.IncludeProviders || share == PatientShareType.BothStaffAndProvider))
            {
                share = PatientShareType.ExcludeProviders;
            }
            return new Rules
            {
                EnterpriseId = Session.EnterpriseId,
                PracticeId = Session.PracticeId,
                UserId = Session.UserId,
                PrivacyLevel = criteria.PrivacyLevel,
                ShareType = share,
                EnterpriseCharts = !isGaldaRelEnabled
            };
        }
    }
}
