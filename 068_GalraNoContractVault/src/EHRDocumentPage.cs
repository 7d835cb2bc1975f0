/*
 * Carries one page of a document as a WCF message, used as a request or reply body for paged
 * transfer. The document id, page count, page position and stream length travel as SOAP headers,
 * and the page bytes stream as the body.
 */
namespace GalraNo.Contract.Vault
{
	using System;
	using System.IO;
	using System.Runtime.Serialization;
	using System.ServiceModel;

	/// <summary>
	/// This entity represents a particular page under a document
	/// </summary>
	[MessageContract]
	public class EHRDocumentPage : IExtensibleDataObject
	{
		public ExtensionDataObject ExtensionData { get; set; }

		[MessageHeader] public Guid DocumentId { get; set; }
		[MessageHeader] public int TotalPages { get; set; }
 		[MessageHeader] public int CurrentPage { get; set; }
		[MessageHeader] public long PageStreamLength { get; set; }
		[MessageBodyMember] public Stream PageStream { get; set; }
	}
}
