/*
 * Declares the service contract that the tablet appointments engine implements, exposing the two
 * appointment-list queries, the privacy check and the status color list as service operations.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using GalraNo.Contract.Appointments;
using GalraNo.Contract.Tablet.Appointments;
using GalraNo.iFX.Contract;
using Appointment = GalraNo.Contract.Tablet.Appointments.Appointment;

namespace GalraNo.Engine.Tablet.Appointments
{
    [ServiceContract(Namespace = "http://contracts.example")]
    public interface IAppointmentsEngine : IService
    {
        [OperationContract]
        IEnumerable<Appointment> GetAppointmentsByResource(bool onlyForCurrentProvider, DateTime startDate, DateTime stopDate, bool showCancelled);

        [OperationContract]
        IEnumerable<Appointment> GetAppointmentsByProvider(bool onlyForCurrentProvider, DateTime startDate, DateTime stopDate, bool showCancelled);

        /// <summary>
        /// Takes an appointment's privacy level and its include and exclude indicators, where only
        /// "Y" counts as set; true means the patient is restricted for the session user.
        /// </summary>
        [OperationContract]
        bool IsPatientRestricted(int privacyLevel, string includeInd, string excludeInd);
        [OperationContract]
        IEnumerable<StatusColor> GetStatusColors();
    }
}
