/*
 * Answers order queries against the chart held in the session's ClinicalContext, limiting what is
 * seen to the session's practice unless the chart is an enterprise chart. IsReadOnly checks both
 * ids, finds the order by its OrderNumber, and reports a foreign-practice order in a
 * non-enterprise chart as read-only. Otherwise it requires the order's encounter to exist before
 * returning false. Get returns the chart's orders that the current practice may see.
 */
using System;
using System.Linq;
using RenvoVo.Server;
using GalraNo.Contract.ClinicalChart;
using GalraNo.Contract.EHR;
using System.Collections.Generic;
using System.ServiceModel;
using GalraNo.Engine.PatientOrders.Properties;

namespace GalraNo.Engine.PatientOrders
{
    /// <summary>
    ///     In-proc implementation of a service that get patient order data.
    /// </summary>
    [InProcServiceBehavior]
    [IxlaTra]
    public class PatientOrderEngine : InProcServiceBase, IPatientOrderEngine
    {
        /// <summary>
        ///     Get's a flag indicating that the patient's orders are readonly in this person's practice.
        /// </summary>
        /// <param name="personID"></param>
        /// <param name="orderID"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"/>
        /// <exception cref="ApplicationException"/>
        [OperationBehavior(TransactionScopeRequired = false)]
        public bool IsReadOnly(Guid personID, Guid orderID)
        {
            if (personID == Guid.Empty) 
                throw new ArgumentException(Resources.EmptyPersonGuid1);
            if (orderID == Guid.Empty) 
                throw new ArgumentException(Resources.EmptyOrderGuid1);

            var chart = Session.GetContext<ClinicalContext>().Chart;
            var orders = from o in chart.Orders
                         where o.OrderNumber == orderID
                         select o;
            // Takes the first order with a matching OrderNumber, or null when none matches; any
            // later matches are ignored.
            var order = orders.ElementAtOrDefault<PatientOrder>(0);
            if (null == order) 
                throw new ApplicationException(string.Format(Resources.OrderNotFound1, orderID));
            // This runs before the encounter lookup, so another practice's order returns true even
            // if its encounter is missing from the chart.
            if (!chart.EnterpriseChart && order.PracticeID != Session.PracticeId) 
                return true;

            var encounters = from e in chart.Encounters
                             where e.EncounterId == order.EncounterID
                             select e;

            // The encounter is looked up only to confirm that it exists; none of its fields affect
            // the result.
            var encounter = encounters.ElementAtOrDefault<PatientEncounter>(0);
            if (encounter == null)
                throw new ApplicationException(string.Format(Resources.EncounterNotFound1, order.EncounterID));

            return false;
        }

        /// <summary>
        ///     Get the person's orders.
        /// </summary>
        /// <param name="personID"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"/>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<PatientOrder> Get(Guid personID)
        {
            if (personID == Guid.Empty) 
                throw new ArgumentException(Resources.EmptyPersonGuid1);

            var chart = Session.GetContext<ClinicalContext>().Chart;

            // The query is deferred, so the chart and Session.PracticeId are read when the caller
            // enumerates it. The group join with DefaultIfEmpty keeps orders that have no matching
            // encounter, and each order yields one row per matching encounter.
            return from s in chart.Orders
                   join e in chart.Encounters on s.EncounterID equals e.EncounterId into temp
                   from t in temp.DefaultIfEmpty()
                   where Session.PracticeId == s.PracticeID
                       || chart.EnterpriseChart
                   select s;
        }

        public void Dispose()
        {
        }
    }
}
