using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using GalraNo.Contract.Alerts;


namespace GalraNo.DataAccess.Alerts
{
    /// <summary>
    /// Service contract for patient alert data. All operations act within the caller's session
    /// practice.
    /// </summary>
    [ServiceContract(Namespace = "http://www.healthvendor.example")]
    public interface IAlertDataAccess
    {
        /// <summary>
        /// Gets all Alerts
        /// </summary>
        /// <param name="personId">Person Identifier</param>
        /// <returns>Enumerable list of Alerts objects</returns>
        [OperationContract]
        IEnumerable<Alert> Alerts(Guid personId);

        /// <summary>
        /// Billing-side alerts for the person, each with a display type name and message text.
        /// </summary>
        [OperationContract]
        IEnumerable<EPMAlert> GetEPMAlerts(Guid personId);

        /// <summary>
        /// Gets All Alert Mesages types
        /// </summary>
        /// <returns>Enumerable list of Alerts objects</returns>
        [OperationContract]
        IEnumerable<AlertMessage> GetAlertMessages();

        /// <summary>
        /// Gets All Alert Types
        /// </summary>
        /// <returns>Enumerable list of Alerts objects</returns>
        [OperationContract]
        IEnumerable<AlertType> GetAlertTypes();

        /// <summary>
        /// Inser Alert
        /// </summary>
        /// <param name="alert"></param>
        /// <param name="personId"></param>
        /// <returns></returns>
        [OperationContract]
        void InsertAlert(Alert alert, Guid personId);

        /// <summary>
        /// Insert Alert Message
        /// </summary>
        /// <param name="message"></param>
        [OperationContract]
        void InsertAlertMessage(AlertMessage message);

        /// <summary>
        /// Update Alert
        /// </summary>
        /// <param name="alert"></param>
        /// <param name="personId"></param>
        /// <returns></returns>
        [OperationContract]
        void UpdateAlert(Alert alert, Guid personId);

        /// <summary>
        /// Delete an Alert
        /// </summary>
        /// <param name="alert"></param>
        /// <param name="personId"></param>
        /// <returns></returns>
        [OperationContract]
        void RemoveAlert(Alert alert, Guid personId);

        /// <summary>
        /// Current user's provider relationship description, or empty when none is on file.
        /// </summary>
        [OperationContract]
        string GetUserRelationship();

        /// <summary>
        /// This method is responsible to update acknowledgement status
        /// </summary>
        /// <param name="alertId"></param>
        [OperationContract]
        void Acknowledge(Guid alertId);

        /// <summary>
        /// True unless the practice setting is explicitly "N".
        /// </summary>
        [OperationContract]
        bool GetEPMAlertsPreference();
    }
}
