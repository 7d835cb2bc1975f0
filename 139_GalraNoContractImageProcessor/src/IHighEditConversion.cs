/*
 * WCF contract with one operation converting a file given by path.
 */
using System.ServiceModel;

namespace GalraNo.Contract.ImageProcessor
{
    [ServiceContract]
    public interface IHighEditConversion
    {
        [OperationContract]
        bool ConvertImage( string fileToConvert );
    }
}
