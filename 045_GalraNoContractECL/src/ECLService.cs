/*
 * Defines the serializable shapes exchanged by the electronic content service. FileLocation and
 * Storage describe where content is stored. FetchRequest asks for a file, StoreImageRequest
 * submits one, and DataFile carries the returned file metadata. The types hold no behaviour:
 * DataContractSerializer maps each [DataMember] by its member name, so renaming a property or
 * field changes the wire format. Types implementing IExtensibleDataObject keep unrecognised
 * incoming members in ExtensionData and write them back out, so peers on different contract
 * versions can round-trip each other's messages.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GalraNo.Contract.ECL
{
  #region "Data Contracts"
  /// <summary>
  /// Holds file-share fields (Location, SubLocation, FileName) and database fields (DSN,
  /// ConnectionString, TableName, ColumnName, RowID) side by side, alongside a StorageType value.
  /// </summary>
  [DataContract(Namespace = "GalraNo.Contract.ECL", Name = "FileLocation")]
  public class FileLocation: IExtensibleDataObject
  {
    [DataMember]
    public System.Guid ID { get; set; }
    [DataMember]
    public string Location { get; set; }
    [DataMember]
    public string SubLocation { get; set; }
    [DataMember]
    public string FileName { get; set; }
		[DataMember]
		public string DSN { get; set; }
		[DataMember]
		public string UID { get; set; }
		[DataMember]
		public string PWD { get; set; }
		[DataMember]
		public string ConnectionString { get; set; }
		[DataMember]
		public string TableName { get;set; }
		[DataMember]
		public string ColumnName { get;set; }
    [DataMember]
    public string RowID { get; set; }
    [DataMember]
    public long FileSize { get; set; }
    [DataMember]
    public FileFormat FileFormat { get; set; }
    [DataMember]
    public StrorageType StorageType { get; set; }
    /// <summary>
    /// Not a [DataMember]; the serializer fills and reads it through IExtensibleDataObject to carry
    /// unknown members.
    /// </summary>
    public ExtensionDataObject ExtensionData { get; set; }
    
  }

  [DataContract(Namespace = "GalraNo.Contract.ECL",Name = "FetchRequest")]
  public class FetchRequest : IExtensibleDataObject
  {
    /// <summary>
    /// Uses public fields rather than properties; DataContractSerializer serializes either kind
    /// once it is marked [DataMember].
    /// </summary>
    [DataMember]
    public FileFormat ContentFormat;
    [DataMember]
    public System.Guid EntityId;
    [DataMember]
    public int FrameNbr;
    [DataMember]
    public DocumentRepository repository;
    public ExtensionDataObject ExtensionData { get; set; }
  }

  /// <summary>
  /// Published under the contract name "Image", so clients see that name rather than DataFile; it
  /// lacks IExtensibleDataObject, so unknown incoming members are dropped.
  /// </summary>
  [DataContract(Namespace = "GalraNo.Contract.ECL", Name = "Image")]
  public class DataFile
  {
    [DataMember]
    public System.Guid FileID { get; set; }
    [DataMember]
    public string HashCode { get; set; }
    [DataMember]
    public long FileSize { get; set; }
    [DataMember]
    public FileFormat FileDataFormat { get; set; }
    [DataMember]
    public string UNCPath { get; set; }
  }

  [DataContract(Namespace = "GalraNo.Contract.ECL", Name = "Storage")]
  public class Storage : IExtensibleDataObject
  {
    [DataMember]
    public System.Guid StorageID { get; set; }
    [DataMember]
    public System.Guid WorkgroupID { get; set; }
    [DataMember]
    public string Description { get; set; }
    [DataMember]
    public string ConnectionInfo { get; set; }
    /// <summary>
    /// The address is carried as an unsigned 64-bit number, not as text.
    /// </summary>
    [DataMember]
    public ulong IPAddress { get; set; }
    [DataMember]
    public StrorageType StorageType { get; set; }
    [DataMember]
    public string Note { get; set; }
    [DataMember]
    public bool IsImportEnabled { get; set; }
    public ExtensionDataObject ExtensionData { get; set; }

  }

  [DataContract(Namespace = "GalraNo.Contract.ECL", Name = "StrorageType")]
  public enum StrorageType
  {
    /// <summary>
    /// The EnumMember Value strings are what goes on the wire, so they must stay stable even if the
    /// C# member names change.
    /// </summary>
    [EnumMember(Value = "File")]File,
    [EnumMember(Value = "Database")]Database
  }

  [DataContract(Namespace="GalraNo.Contract.ECL",Name="FileFormat")]
  public enum FileFormat
  {
    [EnumMember(Value = "Doc")]Doc,
    [EnumMember(Value = "DocX")]DocX,
    [EnumMember(Value = "Rtf")]Rtf,
    [EnumMember(Value = "Jp2")]Jp2,
	[EnumMember(Value = "Hed")]Hed,
    /// <summary>
    /// The wire value "Pdf" differs in case from the member name PDF.
    /// </summary>
    [EnumMember(Value = "Pdf")]PDF,
    [EnumMember(Value = "Jpeg")]Jpeg,
    [EnumMember(Value = "Tiff")]Tiff,
    [EnumMember(Value = "Gif")]Gif,
    [EnumMember(Value = "Bmp")]Bmp,
    [EnumMember(Value = "Png")]Png,
    /// <summary>
    /// Serialized as "nge", not as the member name NGEncrypted.
    /// </summary>
    [EnumMember(Value = "nge")]NGEncrypted,
    [EnumMember(Value = "Pcx")]Pcx,
    [EnumMember(Value = "Asc")]Asc,
    [EnumMember(Value = "Unknown")]Unknown
  }

  /// <summary>
  /// Has no [DataContract], so the serializer writes the member names themselves; renaming or
  /// removing a member breaks peers that still send the old name.
  /// </summary>
  public enum DocumentRepository
  {
	ICS,
	EHRDocument,
	EHRImage,
	EHRAudio,
	EHREmail,
	EHREquipment,
	EHRNote,
	EPM
  }
  #endregion

  #region "Messages"

	/// <summary>
	/// Uses a different XML namespace from the contracts above, so its elements are qualified
	/// differently on the wire.
	/// </summary>
	[DataContract(Name = "StoreImageRequest", Namespace = "GalraNo.Contract.Api.ElectronicContentLib")]
	public class StoreImageRequest : IExtensibleDataObject
	{
		/// <summary>
		/// No Order is set on any member, so the serializer writes these fields alphabetically
		/// rather than in declaration order.
		/// </summary>
		[DataMember]
		public List<System.Guid> Categories;
		[DataMember]
		public Int32 TimeZone;
		[DataMember]
		public Int32 CreatedBy;
		[DataMember]
		public Int32 ModifiedBy;
		[DataMember]
		public String ItemTypeDescription;
		[DataMember]
		public Guid personId;
		[DataMember]
		public String EnterpriseId;
		[DataMember]
		public String PracticeId;
		[DataMember]
		public String AppId;
		[DataMember]
		public String UserId;
		[DataMember]
		public Guid FileKey;
		[DataMember]
		public String FileName;
		[DataMember]
    public FileFormat BinaryType;
		[DataMember]
		public Int64 Length;
		[DataMember]
		public Int32 TotalPages;
		[DataMember]
		public String BasePath;
		[DataMember]
		public DocumentRepository repository;
		/// <summary>
		/// File content travels as a string, not a byte array.
		/// </summary>
		[DataMember]
		public String FileBytes;
		[DataMember]
		public Guid EncounterId;
		[DataMember]
		public String ImageDescription;
		[DataMember]
		public String OrigImageFile;
		public ExtensionDataObject ExtensionData { get; set; }
	}
	#endregion
}
