/*
 * Names one page of one document for a request. Both values travel as SOAP message headers, and
 * there is no body member.
 */
namespace GalraNo.Contract.Vault
{
	using System;
	using System.Runtime.Serialization;
	using System.ServiceModel;

	/// <summary>
	/// Page Reference for Each Documents
	/// </summary>
	[MessageContract]
	public class EHRDocumentPageRequest : IExtensibleDataObject
	{
		[MessageHeader] public Guid DocumentId;
		[MessageHeader] public int PageNumber;
		public ExtensionDataObject ExtensionData { get; set; }
	}
}
