/*
 * Declares the service contract through which callers get a patient's details for a given person
 * and age, and the fixed thresholds used to judge vital-sign readings.
 */
namespace GalraNo.Engine.PatientVitalSigns
{
    using System;
    using System.ServiceModel;

    using GalraNo.Contract.PatientVitalSigns;

    [ServiceContract(Namespace = "http://services.vitals.example")]
    public interface IPatientVitalSignsEngine
    {
        #region PatientDetails

        [OperationContract]
        PatientDetails GetPatientDetails(Guid personId, int patientAge);

        #endregion
        #region settings

        [OperationContract]
        PatientVitalSignsSettings GetPatientVitalSignsSettings();

        #endregion
    }
}
