/*
 * WCF contract that reads a person's histories. Get returns all of them together as
 * PatientHistories, and separate reads return family, medical, tobacco usage, social and
 * employment history, each keyed by Guid and taking an enterpriseChart flag.
 */
using GalraNo.Contract.ClinicalChart;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using GalraNo.Contract.Mobile.ClinicalChart;

namespace GalraNo.DataAccess.ClinicalChart
{
    [ServiceContract(Namespace = "http://www.galrano.com")]
    public interface IPatientHistoriesDataAccess
    {
        [OperationContract]
        Dictionary<Guid, PatientHistories> Get(Guid personId, bool enterpriseChart);

        [OperationContract]
        Dictionary<Guid, PatientFamilyHistory> GetFamilyHistory(Guid personId, bool enterpriseChart);

        [OperationContract]
        Dictionary<Guid, PatientMedicalHistory> GetMedicalHistory(Guid personId, bool enterpriseChart);

        /// <summary>
        /// The WCF operation name defaults to the method name, so clients depend on
        /// GetTobaccoUsgeHistory exactly as spelled.
        /// </summary>
        [OperationContract]
        Dictionary<Guid, TobaccoUsageType> GetTobaccoUsgeHistory(Guid personId, bool enterpriseChart);

        [OperationContract]
        Dictionary<Guid, PatientSocialHistory> GetSocialHistory(Guid personId, bool enterpriseChart);

        [OperationContract]
        Dictionary<Guid, PatientEmploymentHistory> GetEmploymentHistory(Guid personId, bool enterpriseChart);
    }
}
