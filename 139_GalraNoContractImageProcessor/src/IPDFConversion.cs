/*
 * WCF contract offering two message-contract conversions and a terminate operation.
 */
using System.ServiceModel;

namespace GalraNo.Contract.ImageProcessor
{
    [ServiceContract]
    public interface IPDFConversion
    {
        /// <summary>
        /// Returns the converted output as a stream along with the total page count.
        /// </summary>
        [OperationContract]
        ngIGConversionDataReturn ConvertPdf(ngIGConversionData _ngIGConversionData);

        [OperationContract]
        ConversionOutput ConvertUsingIG(ConversionInfo cInfo);

        [OperationContract]
        void SigTerminate();
   

    }
}
