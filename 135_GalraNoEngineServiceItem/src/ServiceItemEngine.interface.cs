/*
 * Declares the service contract whose single operation takes a patient procedure and encounter and
 * returns the Sim records priced for that procedure.
 */
namespace GalraNo.Engine.ServiceItem
{
    using System.Collections.Generic;
    using System.ServiceModel;
    using GalraNo.iFX.Contract;

    using DataContract = GalraNo.Contract.ServiceItem;

    [ServiceContract(Namespace = "http://services.example")]
    public interface IServiceItemEngine : IService
    {
        [OperationContract]
        IEnumerable<DataContract.Sim> GetSimInfo(GalraNo.Contract.ClinicalChart.PatientProcedure procedure, GalraNo.Contract.ClinicalChart.PatientEncounter encounter);
    }
}
