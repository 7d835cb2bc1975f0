using GalraNo.Contract.ElectronicContentLib;
using System.ServiceModel;

namespace GalraNo.Contract.ImageProcessor
{
    /// <summary>
    /// WCF contract that builds signature annotation output for a file from preferences and text.
    /// </summary>
    [ServiceContract]
    public interface ISignatureAnnotation
    {
        [OperationContract]
        string GetEmrSignaturePreferenceString(string filePath, AnnotationPreferences annotationPreferences, string text);

        /// <summary>
        /// Takes the same inputs as the string operation but returns the result as raw bytes.
        /// </summary>
        [OperationContract]
        byte[] GetIcsImageSignatureAnnotationsBlob(string filePath, AnnotationPreferences annotationPreferences, string text);
    }
}
