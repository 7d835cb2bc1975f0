/*
 * A WCF service that answers every request with the same cross-domain policy XML. The policy is
 * returned as a UTF-8 stream with an XML content type.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.ServiceModel.Web;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using FrameworkConfiguration = GalraNo.iFX.Core.Settings;

namespace RenvoVo.Server
{
    /// <summary>
    /// One object serves all calls and calls may run in parallel. The class has no fields, so
    /// concurrent calls share no data.
    /// </summary>
    [ServiceBehavior(
       InstanceContextMode = InstanceContextMode.Single,
       ConcurrencyMode = ConcurrencyMode.Multiple
    )]
    public class DomainPolicyRetriever : IDomainPolicyRetriever
    {
        #region Private Function

        private Stream StringToStream(string result)
        {
            // WebOperationContext.Current exists only while handling a call over a web binding.
            // The content type must be set before the stream is returned.
            WebOperationContext.Current.OutgoingResponse.ContentType = "application/xml";

            return new MemoryStream(Encoding.UTF8.GetBytes(result));
        }

        #endregion

        #region IDomainPolicyRetriever Members

        [OperationBehavior(TransactionScopeRequired = false)]
        public Stream GetDomainPolicy()
        {
            // The policy lets any domain send any request header.
            string result = "<?xml version=\"1.0\"?> " +
                "<!DOCTYPE cross-domain-policy SYSTEM \"http://www.macromedia.com/xml/dtds/cross-domain-policy.dtd\">" +
                "<cross-domain-policy>" +
                "   <allow-http-request-headers-from domain=\"*\" headers=\"*\"/>" +
                "</cross-domain-policy>";

            return StringToStream(result);
        }


        #endregion

    }
}
