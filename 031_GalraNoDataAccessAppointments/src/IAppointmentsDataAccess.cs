/*
 * Declares the appointment data-access operations as a WCF service contract, so each method marked
 * as an operation can be called across a service boundary. Reads return one Appointment or
 * sequences of them, filtered by resource ids and a date or date range, with flags for EHR detail
 * and for showing cancelled appointments. Writes add, update or delete appointments by id.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using GalraNo.iFX.Contract;
using GalraNo.Contract.Appointments;

namespace GalraNo.DataAccess.Appointments
{
    [ServiceContract(Namespace = "http://www.galrano.example")]
    public interface IAppointmentsDataAccess : IService
    {
        [OperationContract]
        Appointment GetAppointment(Guid apptId, bool ehrDetailOverride);

        [OperationContract]
        IEnumerable<Appointment> GetAppointments(IEnumerable<Guid> resources, DateTime apptDate, bool ehrDetailOverride, bool showCancelled);

        [OperationContract]
        IEnumerable<Appointment> GetAppointmentsInRange(IEnumerable<Guid> resources, DateTime startDate, DateTime endDate, bool ehrDetailOverride, bool showCancelled);

        /// <summary>
        /// Resource ids travel beside the appointment instead of inside it; UpdateAppointment takes
        /// no such list.
        /// </summary>
        [OperationContract]
        void AddAppointment(Appointment appt, IEnumerable<Guid> resourceIds);

        [OperationContract]
        void UpdateAppointment(Appointment appt);

        [OperationContract]
        void DeleteAppointment(Guid apptId);

        [OperationContract]
        int GetAppointmentCount(Guid resourceId);

        [OperationContract]
        IEnumerable<Guid> GetApptResources(Guid apptId);

        [OperationContract]
        int GetAssociatedTasksCount(Guid apptId, Guid personId);

        [OperationContract]
        int GetLinkedEncountersCount(Guid apptId);

        [OperationContract]
        int GetAssociatedNotesCount(Guid apptId);

        /// <summary>
        /// The action is a plain string, and the contract fixes no set of allowed values.
        /// </summary>
        [OperationContract]
        void UpdateSlotFromAppt(Guid apptId, string action);

        [OperationContract]
        IEnumerable<Appointment> GetNextAndLastAppointments(IEnumerable<Guid> resources, Guid personId, bool ehrDetailOverride, bool showCancelled);
    }
}
