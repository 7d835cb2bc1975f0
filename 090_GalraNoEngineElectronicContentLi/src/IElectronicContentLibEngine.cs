using System;
using System.ServiceModel;

using GalraNo.iFX.Contract;
using GalraNo.Contract.Mobile.ElectronicContentLib;

namespace GalraNo.Engine.ElectronicContentLib
{
    /// <summary>
    /// Service contract for adding signature annotations
    /// to stored documents.
    /// </summary>
    [ServiceContract(Namespace = "GalraNo.Engine.ElectronicContentLib", Name = "ElectronicContentLibEngine")]
    public interface IElectronicContentLibEngine : IService
    {
        /// <summary>
        /// Returns Successful false with ErrorMessage set when the document cannot be signed.
        /// </summary>
        [OperationContract]
        AnnotationResult CreateEmrDocumentSignatureAnnotation(Guid signOffProviderId, Guid documentId);
    }
}
