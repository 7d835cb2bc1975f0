/*
 * Declares the WCF service through which a mobile client lists a person's content (documents,
 * images, Ics images and the combined ECL view), fetches single pages and faxes an item. It also
 * records signature annotations. Each list call has an Item variant that takes one extra id and
 * returns the same summary type. Each page call takes the item's id and a page number. The fax
 * calls take back the page detail and listing the client already holds, together with FaxDetails.
 */
namespace GalraNo.Contract.Mobile.ElectronicContentLib
{
	using System;
	using System.Collections.Generic;
	using System.ServiceModel;

	using GalraNo.Contract.Fax;
	using GalraNo.iFX.Contract;

	using FileProcessor = GalraNo.Contract.Vault;

	/// <summary>
	/// No operation sets IsOneWay, so every call is request-reply: the void fax and annotation
	/// calls still wait for the service's reply and receive its faults.
	/// </summary>
	[ServiceContract(Namespace = "http://www.galrano.com")]
	public interface IElectronicContentLibManager : IService
	{
		// Mobile API's
		[OperationContract]
		PatientECLSummary GetPatientECLSummary(Guid personId);

		[OperationContract]
		ECLItemPageDetail GetECLItemPageDetail(Guid personId, Guid imageId, FileProcessor.DocumentRepository itemType, int pageNumber);

		[OperationContract]
		PatientDocumentSummary GetPatientDocumentSummary(Guid personId);

		[OperationContract]
		PatientDocumentSummary GetPatientDocumentSummaryItem(Guid personId, Guid documentId);

		[OperationContract]
		PatientImageSummary GetPatientImageSummary(Guid personId);

		[OperationContract]
		PatientImageSummary GetPatientImageSummaryItem(Guid personId, Guid imageId);

		[OperationContract]
		PatientIcsSummary GetPatientIcsSummary(Guid personId);

		[OperationContract]
		PatientIcsSummary GetPatientIcsSummaryItem(Guid personId, Guid icsImageId);

		[OperationContract]
		PatientDocumentPageDetail GetDocumentPageDetail(Guid personId, Guid documentId, int pageNumber);

		[OperationContract]
		PatientImagePageDetail GetImagePageDetail(Guid personId, Guid imageId, int pageNumber);

		[OperationContract]
		PatientIcsPageDetail GetIcsPageDetail(Guid personId, Guid icsImageId, int pageNumber);

		[OperationContract]
		ElectronicContentLibSummary GetSettings(Guid personId);

		[OperationContract]
		void FaxImage(Guid imageId, PatientImagePageDetail imagePageDetail, FaxDetails faxDetails, PatientImageListing patientImageListing);

		[OperationContract]
		IEnumerable<ConfirmationMessage> GetConfirmationMessages();

		[OperationContract]
		void FaxIcsImage(Guid icsImageId, PatientIcsPageDetail patientIcsPageDetail, FaxDetails faxDetails, PatientIcsImageListing patientIcsImageListing);

		[OperationContract]
		void FaxDocument(Guid documentId, PatientDocumentPageDetail documentPageDetail, FaxDetails faxDetails, PatientDocumentListing patientDocumentListing);

		[OperationContract]
		void FaxECLDocument(Guid itemid, FaxDetails faxDetails, ECLItemPageDetail itemPageDetail, PatientECLListing patientECLListing);

		[OperationContract]
		FaxPreferences GetFaxUniversalPreferences();

		/// <summary>
		/// The two image annotation calls return nothing. The document annotation call below
		/// returns an AnnotationResult and takes no personId, and its provider id comes first.
		/// </summary>
		[OperationContract]
		void CreateEmrImageSignatureAnnotation(Guid personId, Guid signOffProviderId, Guid imageId);

		[OperationContract]
		void CreateIcsImageSignatureAnnotation(Guid personId, Guid icsImageId, Guid pageId, Guid signOffProviderId);

		[OperationContract]
		AnnotationResult CreateEmrDocumentSignatureAnnotation(Guid signoffProviderId, Guid documentId);
	}
}
