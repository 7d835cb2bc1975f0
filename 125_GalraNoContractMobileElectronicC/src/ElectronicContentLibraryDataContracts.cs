/*
 * Define the wire shapes of the combined content-library view for a mobile client: a per-person
 * summary that wraps a sequence of listings, and a single-page payload for one item. A listing's
 * Id and ItemType line up with the imageId and itemType arguments of GetECLItemPageDetail.
 * FaxECLDocument takes a listing and a page detail together.
 */
namespace GalraNo.Contract.Mobile.ElectronicContentLib
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.Serialization;

	using FileProcessor = GalraNo.Contract.Vault;

	/// <summary>
	/// Unlike the classes in the other contract file, these do not implement IExtensibleDataObject,
	/// so any members sent by a newer peer are dropped on receipt instead of being kept for a round
	/// trip.
	/// </summary>
	[DataContract(Name = "PatientECLSummary", Namespace = "GalraNo.Contract.Mobile.ElectronicContentLib")]
	public class PatientECLSummary
	{
		[DataMember]
		public bool ViewAllowed { get; set; }

		[DataMember]
		public Guid PersonId { get; set; }

		[DataMember]
		public IEnumerable<PatientECLListing> Items { get; set; }

	}

	[DataContract(Name = "PatientECLListing", Namespace = "GalraNo.Contract.Mobile.ElectronicContentLib")]
	public class PatientECLListing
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
		public DateTime CreateTimestamp { get; set; }

		[DataMember]
		public string CreateTimeZoneAbbreviation { get; set; }

		[DataMember]
		public Guid EncounterId { get; set; }

		[DataMember]
		public string Description { get; set; }

		/// <summary>
		/// Typed by DocumentRepository from the aliased Vault namespace, the same type
		/// GetECLItemPageDetail takes as itemType.
		/// </summary>
		[DataMember]
		public FileProcessor.DocumentRepository ItemType { get; set; }
		
		[DataMember]
		public bool ViewAllowed { get; set; }

	}

	[DataContract(Name = "ECLItemPageDetail", Namespace = "GalraNo.Contract.Mobile.ElectronicContentLib")]
	public class ECLItemPageDetail
	{
		[DataMember]
		public bool ViewAllowed { get; set; }

		[DataMember]
		public FileProcessor.DocumentRepository ItemType { get; set; }

		[DataMember]
		public int TotalPages { get; set; }

		[DataMember]
		public int CurrentPage { get; set; }

		[DataMember]
		public byte[] FileBytes { get; set; }

		[DataMember]
		public bool FaxAllowed { get; set; }

		[DataMember]
		public Guid PersonId { get; set; }

	}

}
