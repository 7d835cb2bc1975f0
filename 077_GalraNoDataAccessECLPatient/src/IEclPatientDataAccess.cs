/*
 * Declares the WCF service contract through which clients list a person's documents and images,
 * fetch single pages and page counts, read annotation preferences and add signature annotations to
 * images. The contract Namespace and Name, and each operation's Name, are the identities clients
 * bind to. Renaming a C# method therefore leaves the wire contract unchanged, but changing a Name
 * breaks existing clients. Overloads get distinct operation names because WCF requires unique
 * operation names within one contract.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using GalraNo.Contract.ElectronicContentLib;

namespace GalraNo.DataAccess.ECLPatient
{
    #region IEclPatientDataAccess

    /// <summary>
    /// Data Access interface for Patient ICS/HCS and EMR images
    /// </summary>
    [ServiceContract(
        Namespace = "GalraNo.DataAccess.ECLPatient",
        Name = "IEclPatientDataAccess")]
    public interface IEclPatientDataAccess
    {
        #region Patient Documents:
        [OperationContract]
        IEnumerable<PatientDocument> GetPatientDocuments(Guid personId);

        /// <summary>
        /// The Name is required because WCF rejects two operations with the same name in a
        /// contract. This overload is exposed as GetPatientDocumentsEx, while the one-argument form
        /// keeps the method name.
        /// </summary>
        [OperationContract(
            Name = "GetPatientDocumentsEx")]
        IEnumerable<PatientDocument> GetPatientDocuments(
            Guid personId, 
            string enterpriseId, 
            string practiceId);

        #endregion // Patient Documents:

        #region Patient Images:
        /// <summary>
        /// Gets the list of Integrated Chart and EMR patient images
        /// </summary>
        /// <param name="personId">Current person Guid</param>
        /// <param name="enterpriseChart">Flag indicating Enterprise combined chart</param>
        /// <returns>Collection of PatientIcsDocument objects</returns>
        [OperationContract]
        IEnumerable<PatientIcsDocument> GetPatientIcsDocuments(
            Guid personId, 
            bool enterpriseChart);

        /// <summary>
        /// Gets the list of Integrated Chart and EMR patient images
        /// </summary>
        /// <param name="personId">Current person Guid</param>
        /// <param name="allowedDocTypeIds">Restricted documents type Ids</param>
        /// <returns>Collection of PatientIcsDocument objects</returns>
        [OperationContract(
            Name = "GetPatientIcsDocumentsEx")]
        IEnumerable<PatientIcsDocument> GetPatientIcsDocuments(
            Guid personId, 
            IEnumerable<Guid> allowedDocTypeIds);

        [OperationContract]
        IEnumerable<PatientImage> GetPatientImages(Guid personId);

        /// <summary>
        /// Same pattern as the document overloads: the enterprise and practice variant is exposed
        /// as GetPatientImagesEx.
        /// </summary>
        [OperationContract(
            Name = "GetPatientImagesEx")]
        IEnumerable<PatientImage> GetPatientImages(
            Guid personId, 
            string enterpriseId, 
            string practiceId);

        /// <summary>
        /// The two GetPage overloads need distinct Names. This one finds a page by its own Guid.
        /// </summary>
        [OperationContract(
            Name = "GetICSPageById")]
        FileProperty GetPage(Guid pageId);
        /// <summary>
        /// Finds a page by its document and a sequence number. The contract does not say whether
        /// sequence starts at zero or one.
        /// </summary>
        [OperationContract(
            Name = "GetICSPageByDocumentId")]
        FileProperty GetPage(Guid documentId, int sequence);
        #endregion // Patient Images:

        #region EHR Provider Signature:
        /// <summary>
        /// Clients call this as AddProviderSignatureImageAnnotation, not by the C# method name. It
        /// takes a preference string rather than raw annotation bytes.
        /// </summary>
        [OperationContract(
            Name = "AddProviderSignatureImageAnnotation")]
        void AddEmrImageSignatureAnnotation(Guid imageId, string preferenceString);

        /// <summary>
        /// Unlike the EMR variant, the annotation bytes are passed directly and the target is
        /// addressed by both document and page.
        /// </summary>
        [OperationContract(
            Name = "AddIcsImageSignatureAnnotation")]
        void AddIcsImageSignatureAnnotation(
            Guid documentId,
            Guid pageId,
            byte[] annotationBlob);

        /// <summary>
        /// Returns the time as a string, so its format is fixed by the implementation, not by this
        /// contract.
        /// </summary>
        [OperationContract(
            Name = "GetServerDateTime")]
        string GetServerDateTime();

        #region ProviderSignature Object Methods
        [OperationContract(
            Name = "GetAnnotationPreferences")]
        AnnotationPreferences GetAnnotationPreferences();

        [OperationContract(
            Name = "GetEHRProviderSignaturePreference")]
        string GetEHRProviderSignaturePreference(Guid imageId);

        #endregion // ProviderSignature Object Methods

        #endregion // EHR Provider Signature:

        #region Integrated Chart Specific Behaviors:
        [OperationContract(
            Name = "GetPageCount")]
        int GetPageCount(Guid documentId);

        #endregion // Integrated Chart Specific Behaviors:
    }
    #endregion // IEclPatientDataAccess
}
