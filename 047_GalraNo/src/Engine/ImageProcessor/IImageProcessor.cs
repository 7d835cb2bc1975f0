namespace GalraNo.Engine.ImageProcessor
{
    using System.ServiceModel;
    using GalraNo.Contract.ElectronicContentLib;
    using GalraNo.Contract.ImageProcessor;
    using GalraNo.iFX.Contract;

    /// <summary>
    /// Document and image conversions for the content managers; ImageProcessor is found for it by
    /// name.
    /// </summary>
    [ServiceContract(Namespace = "http://www.galrano.com")]
    public interface IImageProcessor : IService
    {
        [OperationContract]
        ConversionOutput ConvertFormat(ConversionInfo cInfo);

        [OperationContract]
        ConversionOutput ApplyEHRAnnotation(EHRDocumentPageConversionInfo annInfo);

        [OperationContract]
        ConversionOutput ApplyICSAnnotation(EHRDocumentPageConversionInfo annInfo);

        [OperationContract]
        EHRDocumentPageOutput ConvertDocumentPageToImage(EHRDocumentPageConversionInfo convertInfo);

        [OperationContract]
        EHRDocumentPageOutput ConvertDocumentForFaxing(EHRDocumentPageConversionInfo convertInfo);
    }

    /// <summary>
    /// The signature text and annotation blobs the signature helper program makes for documents.
    /// </summary>
    [ServiceContract(Namespace = "http://www.galrano.com")]
    public interface ISignatureAnnotationHelper : IService
    {
        [OperationContract]
        string GetEmrSignaturePreferenceString(string filePath, AnnotationPreferences annotationPreferences, string text);

        [OperationContract]
        byte[] GetIcsImageSignatureAnnotationsBlob(string filePath, AnnotationPreferences annotationPreferences, string text);
    }
}
