/*
 * Declares the service operations for a patient's charges: listing procedures, adding procedures,
 * reading, updating and deleting encounters, building a new charge and fetching modifiers. Add is
 * the only operation here that declares a PatientSafetyException fault, so callers should expect
 * that typed fault only from Add.
 */
using GalraNo.Contract.ModifierMaster;
using GalraNo.iFX.Contract;
using GalraNo.iFX.Core;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using GalraNo.Contract.ClinicalChart;

namespace GalraNo.Contract.Mobile.ClinicalChart
{
    [ServiceContract(Namespace = "http://www.galrano.com")]
    public interface IPatientChargeManager : IService
    {
        [OperationContract]
        IEnumerable<PatientProcedureListing> GetSummary(Boolean showAllMyRecords, Guid selectedLocationId);

        [OperationContract]
        IEnumerable<PatientProcedureListing> GetPatientProcedures();

        [OperationContract]
        [FaultContract(typeof(PatientSafetyException))]
        ClinicalChartResultMobile Add(List<PatientProcedure> patientProcedures);

        /// <summary>
        /// Takes the person id alongside the encounter id and reports the outcome as a Boolean
        /// rather than through a declared fault.
        /// </summary>
        [OperationContract]
        Boolean DeleteEncounter(Guid personId, Guid encounterId);

        [OperationContract]
        Boolean UpdateEncounter(PatientEncounter patientEncounter);

        [OperationContract]
        PatientEncounter GetPatientEncounter(Guid encounterId);

        [OperationContract]
        NewPatientChargeResult GetNewPatientCharge(PatientChargeNewRequest newChargeRequest);

        [OperationContract]
        IEnumerable<ModifierMaster.ModifierMaster> GetModifiers();
    }
}
