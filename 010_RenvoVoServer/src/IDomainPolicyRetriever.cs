using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace RenvoVo.Server
{
    /// <summary>
    /// The Domain Policy Retriever Service Contract
    /// </summary>
    [ServiceContract(Namespace = "http://www.galrano.com")]
    public interface IDomainPolicyRetriever
    {
        /// <summary>
        /// Returns the file stream for the domain policy.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "/crossdomain.xml")]
        Stream GetDomainPolicy();
    }
}
