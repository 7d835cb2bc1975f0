/*
 * Declares the appointment service contract that AppointmentsEngine implements: reading
 * appointments for resources over a date range, adding, updating and deleting them, and checking
 * whether a patient is restricted for the current user.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using GalraNo.Contract.Appointments;
using GalraNo.iFX.Contract;

namespace GalraNo.Engine.Appointments
{
    [ServiceContract(Namespace = "http://www.galrano.com")]
    public interface IAppointmentsEngine : IService
    {
        [OperationContract]
        IEnumerable<Appointment> Get(IEnumerable<Guid> resources, DateTime startDate, DateTime stopDate, bool showCancelled);

        [OperationContract]
        Appointment Add(Appointment appt, IEnumerable<Guid> resourceIds);

        [OperationContract]
        void Update(Appointment appt);

        /// <summary>
        /// A refused delete is reported through Result, while invalid or unknown ids throw.
        /// </summary>
        [OperationContract]
        Result Delete(Guid apptId);

        [OperationContract]
        bool IsPatientRestricted(int privacyLevel, string includeInd, string excludeInd);

    }
}
