/*
 * WCF contract with a single operation that adds a PatientOrder and returns nothing.
 */
using GalraNo.Contract.ClinicalChart;
using System.ServiceModel;

namespace GalraNo.DataAccess.ClinicalChart
{
    [ServiceContract(Namespace = "http://www.galrano.com")]
    public interface IPatientOrderCrud
    {
        [OperationContract]
        void AddOrder(PatientOrder order);
    }

}
