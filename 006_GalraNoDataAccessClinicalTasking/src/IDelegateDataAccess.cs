/*
 * Declares the WCF contract that DelegateDataAccess implements, for reading the user and provider
 * delegate authorizations of the session user.
 */
using System.Collections.Generic;
using System.ServiceModel;
using GalraNo.Contract.ClinicalTasking;

namespace GalraNo.DataAccess.ClinicalTasking
{
    [ServiceContract(Namespace = "http://tasking.example")]
    public interface IDelegateDataAccess
    {
        [OperationContract]
        IEnumerable<UserDelegateAuthorizer> GetUserDelegateAuthorizers();

        [OperationContract]
        IEnumerable<ProviderDelegateAuthorizer> GetProviderDelegateAuthorizers();
    }
}
