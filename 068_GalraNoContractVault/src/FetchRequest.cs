/*
 * Describes what to fetch from file storage, with every field sent as a message header.
 */
namespace GalraNo.Contract.Vault
{
	using System;
	using System.Runtime.Serialization;
	using System.ServiceModel;
	using GalraNo.Contract.ImageProcessor;

	[MessageContract]
	public class FetchRequest : IExtensibleDataObject
	{
		[MessageHeader] public Guid									EntityId;
		[MessageHeader] public int									FrameNbr;
		[MessageHeader] public FileFormat						ContentFormat;
		/// <summary>
		/// DocumentRepository has alias members that share values, so several names select the same
		/// repository here.
		/// </summary>
		[MessageHeader] public DocumentRepository	repository;
		public ExtensionDataObject ExtensionData { get; set; }
	}
}
