/*
 * Declares the mobile patient WCF service, which returns settings, adds a patient from a request
 * wrapper and updates a patient from a bare Person.
 */
using System.ServiceModel;
using GalraNo.Contract.Mobile.ClinicalChart;
using GalraNo.Contract.Persons;
using GalraNo.iFX.Contract;
using GalraNo.iFX.Core;

namespace GalraNo.Contract.Mobile.Patient
{
    [ServiceContract(Namespace = "http://www.galrano.com")]
    public interface IPatientManager : IService
    {
        [OperationContract]
        PatientSettings GetSettings();

        /// <summary>
        /// Add and Update may return a PatientSafetyException fault.
        /// </summary>
        [FaultContract(typeof(PatientSafetyException))]
        [OperationContract]
        PatientAddResult Add(PatientAddRequest patientAddRequest);

        [OperationContract]
        [FaultContract(typeof(PatientSafetyException))]
        ClinicalChartResultMobile Update(Person person);
    }
}
