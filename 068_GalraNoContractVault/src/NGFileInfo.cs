/*
 * Describes one stored file and its owner as a WCF message. Enterprise, practice, app and user
 * ids, along with file key, name, description, format, length, page count and paths, go as
 * headers, and the content streams as the body.
 */
namespace GalraNo.Contract.Vault
{
	using System;
	using System.Runtime.Serialization;
	using System.ServiceModel;
	using GalraNo.Contract.ImageProcessor;
	using System.IO;

	[MessageContract]
	public class NGFileInfo : IExtensibleDataObject
	{
		[MessageHeader] public string			EnterpriseId;
		[MessageHeader] public string			PracticeId;
		[MessageHeader] public string			AppId;
		[MessageHeader] public string			UserId;

		[MessageHeader] public Guid				FileKey;
		[MessageHeader] public string			FileName;
		[MessageHeader] public string			BinaryDescription;
		[MessageHeader] public FileFormat		BinaryType;
		[MessageHeader] public long				Length;
		[MessageHeader] public int				TotalPages;
		[MessageHeader] public string			BasePath;
		[MessageHeader] public string			SourceFilePath;
		[MessageBodyMember] public Stream		FileByteStream;
		public ExtensionDataObject ExtensionData { get; set; }
	}
}
