/*
 * Exposes alert operations of a service contract by handing every call to a data-access service.
 * Each method asks the base class for a fresh IAlertDataAccess, forwards its arguments unchanged,
 * and disposes that instance when the call ends. No data-access state is kept on the manager or
 * shared between calls. Reads return whatever the data-access layer yields, and writes return
 * nothing.
 */
using System;
using System.Collections.Generic;
using RenvoVo.Server;
using System.ServiceModel;

namespace GalraNo.Manager.Mobile.Alerts
{
    // Inside the namespace, so they win over the namespaces GalraNo.Contract and GalraNo.DataAccess.
    using Contract = GalraNo.Contract.Alerts;
    using DataAccess = GalraNo.DataAccess.Alerts;

    /// <summary>
    /// Implements the contract interface through the Contract alias declared above; the base class
    /// supplies CreateService and the Disposed flag used below.
    /// </summary>
    [IntranetServiceBehavior]
    public class AlertManager : ServiceBase, Contract.IAlertManager
    {
        /// <summary>
        /// Dispose of local resources.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public override void Dispose()
        {
            //
            // Only dispose if not already done so.
            //

            if (!Disposed)
            {
                // base.Dispose is reached only while Disposed is false, so a second Dispose call
                // does nothing here.
                base.Dispose();
            }
        }
        #region Methods
        public IEnumerable<Contract.Alert> Alerts(Guid personId)
        {
            // Created per call rather than held in a field, so the instance's lifetime ends with
            // this method.
            DataAccess.IAlertDataAccess dataAccess = base.CreateService<DataAccess.IAlertDataAccess>();
            // The cast yields null when the instance does not implement IDisposable, and a using
            // block over null skips disposal, so both kinds of implementation work here.
            using (dataAccess as IDisposable)
            {
                // The result is handed back as the using block exits, which disposes the
                // data-access instance.
                return dataAccess.Alerts(personId);
            }
        }
        public IEnumerable<Contract.EPMAlert> GetEPMAlerts(Guid personId)
        {
            DataAccess.IAlertDataAccess dataAccess = base.CreateService<DataAccess.IAlertDataAccess>();
            using (dataAccess as IDisposable)
            {
                return dataAccess.GetEPMAlerts(personId);
            }
        }

        public IEnumerable<Contract.AlertType> GetAlertTypes()
        {
            DataAccess.IAlertDataAccess dataAccess = base.CreateService<DataAccess.IAlertDataAccess>();
            using (dataAccess as IDisposable)
            {
                return dataAccess.GetAlertTypes();
            }
        }

        public IEnumerable<Contract.AlertMessage> GetAlertMessages()
        {
            DataAccess.IAlertDataAccess dataAccess = base.CreateService<DataAccess.IAlertDataAccess>();
            using (dataAccess as IDisposable)
            {
                return dataAccess.GetAlertMessages();
            }
        }



        /// <summary>
        /// Inserts, updates and removals pass the person id through with the alert; this layer does
        /// no checking of its own before forwarding.
        /// </summary>
        public void InsertAlert(Contract.Alert alert, Guid personId)
        {
            DataAccess.IAlertDataAccess dataAccess = base.CreateService<DataAccess.IAlertDataAccess>();
            using (dataAccess as IDisposable)
            {
                dataAccess.InsertAlert(alert, personId);
            }
        }
        public void InsertAlertMessage(Contract.AlertMessage message)
        {
            DataAccess.IAlertDataAccess dataAccess = base.CreateService<DataAccess.IAlertDataAccess>();
            using (dataAccess as IDisposable)
            {
                dataAccess.InsertAlertMessage(message);
            }
        }
        public void UpdateAlert(Contract.Alert alert, Guid personId)
        {
            DataAccess.IAlertDataAccess dataAccess = base.CreateService<DataAccess.IAlertDataAccess>();
            using (dataAccess as IDisposable)
            {
                dataAccess.UpdateAlert(alert, personId);
            }
        }
        public void RemoveAlert(Contract.Alert alert, Guid personId)
        {
            DataAccess.IAlertDataAccess dataAccess = base.CreateService<DataAccess.IAlertDataAccess>();
            using (dataAccess as IDisposable)
            {
                dataAccess.RemoveAlert( alert, personId);
            }
        }
        /// <summary>
        /// No argument is passed, so nothing here tells the data-access call which user is meant.
        /// </summary>
        public string GetUserRelationship()
        {
            DataAccess.IAlertDataAccess dataAccess = base.CreateService<DataAccess.IAlertDataAccess>();
            using (dataAccess as IDisposable)
            {
                return dataAccess.GetUserRelationship();
            }
        }

        /// <summary>
        /// Identifies the alert by id alone, with no person id, unlike the other write methods.
        /// </summary>
        public void Acknowledge(Guid alertId)
        {
            DataAccess.IAlertDataAccess dataAccess = base.CreateService<DataAccess.IAlertDataAccess>();
            using (dataAccess as IDisposable)
            {
                dataAccess.Acknowledge(alertId);
            }
        }

        /// <summary>
        /// Like GetUserRelationship, this passes no arguments to the data-access call.
        /// </summary>
        public bool GetEPMAlertsPreference()
        {
            DataAccess.IAlertDataAccess dataAccess = base.CreateService<DataAccess.IAlertDataAccess>();
            using (dataAccess as IDisposable)
            {
                return dataAccess.GetEPMAlertsPreference();
            }
        }
        #endregion
    }
}
