using GalraNo.iFX.Contract;
using System;
using System.ServiceModel;
using System.Collections.Generic;
using System.ServiceModel.Activation;
using System.Runtime.Remoting.Messaging;

namespace GalraNo.Contract.Alerts
{
    /// <summary>
    /// Provides various service operations to access alerts information which contains Alert Type,Alert Message,
    /// Alert details.
    /// </summary>
    [ServiceContract(Namespace = "http://www.galrano.example")]
    public interface IAlertManager : IService
    {
        /// <summary>
        /// Gets the alerts for the person.
        /// </summary>
        /// <param name="personId">The person identifier.</param>
        /// <returns>
        /// IEnumerable of Alert.
        /// </returns>
        [OperationContract]
        IEnumerable<Alert> Alerts(Guid personId);


        /// <summary>
        /// Gets the epm alerts for the person.no as such filter will be applied.Filter will be applied once data is consumed
        /// </summary>
        /// <param name="personId">The person identifier.</param>
        /// <returns>
        /// IEnumerable of Alerts.
        /// </returns>
        [OperationContract]
        IEnumerable<EPMAlert> GetEPMAlerts(Guid personId);

        /// <summary>
        /// Gets the alert types from the table.
        /// </summary>
        /// <returns>
        /// IEnumerable of AlertType.
        /// </returns>
        [OperationContract]
        IEnumerable<AlertType> GetAlertTypes();


        /// <summary>
        /// Gets the alert messages from the table.
        /// </summary>
        /// <returns>
        /// IEnumerable of AlertMessages.
        /// </returns>
        [OperationContract]
        IEnumerable<AlertMessage> GetAlertMessages();

        /// <summary>
        /// Inserts the alert.
        /// </summary>
        /// <param name="alert">The alert.</param>
        /// <param name="personId">The currentPerson Id.</param>
        [OperationContract]
        void InsertAlert(Alert alert, Guid personId);

        /// <summary>
        /// Inserts the alert message.
        /// </summary>
        /// <param name="message">The message.</param>
        [OperationContract]
        void InsertAlertMessage(AlertMessage message);


        /// <summary>
        /// Updates the alert
        /// </summary>
        /// <param name="alert">The alert.</param>
        /// <param name="personId">The currentPerson Id.</param>
        [OperationContract]
        void UpdateAlert(Alert alert, Guid personId);

        /// <summary>
        /// Removes the alert.
        /// </summary>
        /// <param name="alert">The alert.</param>
        /// <param name="personId">The currentPerson Id.</param>
        [OperationContract]
        void RemoveAlert(Alert alert, Guid personId);

        /// <summary>
        /// Gets the user's relationship type.
        /// </summary>
        /// <returns>
        ///   <c>Client</c> User is a client.
        /// <c>CSR</c> User is a CSR.
        /// <c>FA</c> User is a FA.
        /// </returns>
        [OperationContract]
        string GetUserRelationship();

        /// <summary>
        /// Acknowledges the alert.
        /// </summary>
        /// <param name="alertId">The alert id.</param>
        [OperationContract]
        void Acknowledge(Guid alertId);

        /// <summary>
        /// Gets EPM alert preference.
        /// </summary>
        /// <returns>
        ///   <c>true</c> display the EPM alert in Alert Center.
        ///   <c>false</c> don't display the EPM alert in Alert Center.
        /// </returns>
        [OperationContract]
        bool GetEPMAlertsPreference();
    }
}
