/*
 * Define the data contracts the content-library service returns for EHR documents, EHR images and
 * Ics images. A summary pairs a ViewAllowed flag with a sequence of listings, and each page detail
 * carries one page as bytes. There are also counts for the settings call and an annotation
 * outcome. Every class here implements IExtensibleDataObject, so members it doesn't know are kept
 * in ExtensionData and written back out when the same object is sent again. No DataMember sets
 * Name or Order, so each property name is its wire name, and members go out in the serializer's
 * default alphabetical order.
 */
namespace GalraNo.Contract.Mobile.ElectronicContentLib
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.Serialization;

	/// <summary>
	/// Serialized as ClinicalChartSummary rather than by its class name, so renaming the class
	/// alone leaves the wire contract unchanged.
	/// </summary>
	[DataContract(Name = "ClinicalChartSummary", Namespace = "GalraNo.Contract.Mobile.ElectronicContentLib")]
	public class ElectronicContentLibSummary : IExtensibleDataObject
	{
		/// <summary>
		/// GetSettings returns this type; its three counts cover the kinds that have their own
		/// summary calls.
		/// </summary>
		[DataMember]
		public bool ViewImagesAllowed { get; set; }

		[DataMember]
		public int EhrDocumentsCount { get; set; }

		[DataMember]
		public int IcsDocumentsCount { get; set; }

		[DataMember]
		public int EhrImagesCount { get; set; }

		/// <summary>
		/// Not a DataMember: the serializer stores unrecognized elements here and writes them back
		/// on output, which is why it needs a setter.
		/// </summary>
		public ExtensionDataObject ExtensionData { get; set; }
	}

	[DataContract(Name = "PatientDocumentSummary", Namespace = "GalraNo.Contract.Mobile.ElectronicContentLib")]
	public class PatientDocumentSummary : IExtensibleDataObject
	{
		[DataMember]
		public bool ViewAllowed { get; set; }

		[DataMember]
		public IEnumerable<PatientDocumentListing> Documents { get; set; }

		public ExtensionDataObject ExtensionData { get; set; }
	}

	[DataContract(Name = "PatientDocumentListing", Namespace = "GalraNo.Contract.Mobile.ElectronicContentLib")]
	public class PatientDocumentListing : IExtensibleDataObject
	{
		[DataMember]
		public Guid Id { get; set; }

		[DataMember]
		public List<string> Categories { get; set; }

		/// <summary>
		/// The time zone travels as a separate abbreviation string beside the DateTime, not inside
		/// it.
		/// </summary>
		[DataMember]
		public DateTime EncounterDateTime { get; set; }

		[DataMember]
		public string EncounterTimeZoneAbbreviation { get; set; }

		[DataMember]
		public Guid PersonId { get; set; }

		[DataMember]
		public Guid EncounterId { get; set; }

		/// <summary>
		/// ItemName, Format and ItemFile are text only; page content arrives through the
		/// page-detail calls as bytes.
		/// </summary>
		[DataMember]
		public string ItemName { get; set; }

		[DataMember]
		public string Format { get; set; }

		[DataMember]
		public string ItemFile { get; set; }

		[DataMember]
		public string Description { get; set; }

		[DataMember]
		public string AppCreatedBy { get; set; }

		[DataMember]
		public bool ViewAllowed { get; set; }

		public ExtensionDataObject ExtensionData { get; set; }

	}

	[DataContract(Name = "PatientImageSummary", Namespace = "GalraNo.Contract.Mobile.ElectronicContentLib")]
	public class PatientImageSummary : IExtensibleDataObject
	{
		[DataMember]
		public bool ViewAllowed { get; set; }

		[DataMember]
		public IEnumerable<PatientImageListing> Images { get; set; }

		public ExtensionDataObject ExtensionData { get; set; }
	}

	/// <summary>
	/// Same members as PatientDocumentListing except ViewAllowed; for images that flag sits only on
	/// the summary and the page detail.
	/// </summary>
	[DataContract(Name = "PatientImageListing", Namespace = "GalraNo.Contract.Mobile.ElectronicContentLib")]
	public class PatientImageListing : IExtensibleDataObject
	{
		[DataMember]
		public Guid Id { get; set; }

		[DataMember]
		public List<string> Categories { get; set; }

		[DataMember]
		public DateTime EncounterDateTime { get; set; }

		[DataMember]
		public string EncounterTimeZoneAbbreviation { get; set; }

		[DataMember]
		public Guid EncounterId { get; set; }

		[DataMember]
		public Guid PersonId { get; set; }

		[DataMember]
		public string ItemName { get; set; }

		[DataMember]
		public string Format { get; set; }

		[DataMember]
		public string ItemFile { get; set; }

		[DataMember]
		public string Description { get; set; }

		[DataMember]
		public string AppCreatedBy { get; set; }

		public ExtensionDataObject ExtensionData { get; set; }

	}

	[DataContract(Name = "PatientIcsSummary", Namespace = "GalraNo.Contract.Mobile.ElectronicContentLib")]
	public class PatientIcsSummary : IExtensibleDataObject
	{
		[DataMember]
		public bool ViewAllowed { get; set; }

		[DataMember]
		public IEnumerable<PatientIcsImageListing> IcsImages { get; set; }

		public ExtensionDataObject ExtensionData { get; set; }
	}

	/// <summary>
	/// Has no ItemName, Format or ItemFile; it carries TotalPages, PageOneId, and a CreateTimestamp
	/// with its own zone abbreviation.
	/// </summary>
	[DataContract(Name = "PatientIcsImageListing", Namespace = "GalraNo.Contract.Mobile.ElectronicContentLib")]
	public class PatientIcsImageListing : IExtensibleDataObject
	{
		[DataMember]
		public Guid Id { get; set; }

		[DataMember]
		public List<string> Categories { get; set; }

		[DataMember]
		public DateTime EncounterDateTime { get; set; }

		[DataMember]
		public string EncounterTimeZoneAbbreviation { get; set; }

		[DataMember]
		public Guid EncounterId { get; set; }

		[DataMember]
		public int TotalPages { get; set; }

		[DataMember]
		public Guid PageOneId { get; set; }

		[DataMember]
		public Guid PersonId { get; set; }

		[DataMember]
		public string Description { get; set; }

		[DataMember]
		public string AppCreatedBy { get; set; }

		[DataMember]
		public DateTime CreateTimestamp { get; set; }

		[DataMember]
		public string CreateTimeZoneAbbreviation { get; set; }

		public ExtensionDataObject ExtensionData { get; set; }
	}

	/// <summary>
	/// GetDocumentPageDetail returns this for one pageNumber, and FaxDocument takes the same object
	/// back.
	/// </summary>
	[DataContract(Name = "PatientDocumentPageDetail", Namespace = "GalraNo.Contract.Mobile.ElectronicContentLib")]
	public class PatientDocumentPageDetail : IExtensibleDataObject
	{
		[DataMember]
		public bool ViewAllowed { get; set; }

		[DataMember]
		public int TotalPages { get; set; }

		[DataMember]
		public int CurrentPage { get; set; }

		[DataMember]
		public byte[] FileBytes { get; set; }

		[DataMember]
		public bool FaxAllowed { get; set; }

		public ExtensionDataObject ExtensionData { get; set; }
	}

	/// <summary>
	/// Has no FaxAllowed member, unlike the document and image page details, though FaxIcsImage
	/// still accepts it.
	/// </summary>
	[DataContract(Name = "PatientIcsPageDetail", Namespace = "GalraNo.Contract.Mobile.ElectronicContentLib")]
	public class PatientIcsPageDetail : IExtensibleDataObject
	{
		[DataMember]
		public bool ViewAllowed { get; set; }

		[DataMember]
		public int TotalPages { get; set; }

		[DataMember]
		public int CurrentPage { get; set; }

		[DataMember]
		public byte[] FileBytes { get; set; }

		public ExtensionDataObject ExtensionData { get; set; }
	}

	/// <summary>
	/// Serialized as PatientImageDetail, a name that differs from the class name.
	/// </summary>
	[DataContract(Name = "PatientImageDetail", Namespace = "GalraNo.Contract.Mobile.ElectronicContentLib")]
	public class PatientImagePageDetail : IExtensibleDataObject
	{
		[DataMember]
		public bool ViewAllowed { get; set; }

		[DataMember]
		public int TotalPages { get; set; }

		[DataMember]
		public int CurrentPage { get; set; }

		[DataMember]
		public byte[] FileBytes { get; set; }

		[DataMember]
		public bool FaxAllowed { get; set; }

		public ExtensionDataObject ExtensionData { get; set; }
	}

	/// <summary>
	/// CreateEmrDocumentSignatureAnnotation returns this, reporting its outcome as data through
	/// Successful and ErrorMessage.
	/// </summary>
	[DataContract(Name = "AnnotationResult", Namespace = "GalraNo.Contract.Mobile.ElectronicContentLib")]
	public class AnnotationResult : IExtensibleDataObject
	{
		[DataMember]
		public bool Successful { get; set; }

		[DataMember]
		public string ErrorMessage { get; set; }

		public ExtensionDataObject ExtensionData { get; set; }
	}
}
