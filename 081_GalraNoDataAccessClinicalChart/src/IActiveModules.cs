/*
 * WCF contract with two boolean checks on a person: EditMode also takes a session id and a source
 * application, ReadOnlyMode only the person id.
 */
using System;
using System.ServiceModel;

namespace GalraNo.DataAccess.ClinicalChart
{
    [ServiceContract(Namespace = "http://www.galrano.com")]
    public interface IActiveModules
    {
        [OperationContract]
        bool EditMode(Guid personId, string sessionId, string sourceApplication);

        [OperationContract]
        bool ReadOnlyMode(Guid personId);
    }
}
