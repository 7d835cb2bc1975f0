using System;
using System.Collections.Generic;
using System.ServiceModel;
using GalraNo.iFX.Contract;

namespace GalraNo.Contract.PatientVitalSigns
{
    /// <summary>
    /// Vital signs of the patient in the mobile context.
    /// </summary>
    [ServiceContract(Namespace = "http://www.galrano.com")]
    public interface IPatientVitalSignsManager : IService
    {
        [OperationContract]
        IEnumerable<PatientVitalSigns> GetVitalSigns(Guid personId, bool enterpriseChart);

        /// <summary>Saves the vital signs; null when the user may not add vital signs.</summary>
        [OperationContract]
        IEnumerable<string> Add(PatientVitalSignsAddRequest patientVitalSignsAddRequest);

        [OperationContract]
        PatientVitalSignsSettings GetPatientVitalSignsSettings();

        [OperationContract]
        PatientDetails GetPatientDetails(Guid personId);

        [OperationContract]
        string GetFullMeasuredByName();

        /// <summary>Last height in "CentiMeters", "Feet" and "Inches".</summary>
        [OperationContract]
        Dictionary<string, double?> GetCarriedForwardHeight(Guid personId);

        [OperationContract]
        int GetGestationalWeeks(Guid encounterId, Guid personId);

        [OperationContract]
        string GetLMP(Guid encounterId, Guid personId);

        [OperationContract]
        string GetMenopausalStage(Guid encounterId, Guid personId);

        [OperationContract]
        string GetLastMeasuredHeightDate(Guid personId);

        [OperationContract]
        bool Is57DBNewColumnsAllowed();
    }
}
