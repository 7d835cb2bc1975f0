using System.Runtime.Serialization;

namespace GalraNo.Contract.ElectronicContentLib
{
    /// <summary>
    /// Where a file is stored; the storage preference reads '1' for the database.
    /// </summary>
    [DataContract(Name = "StorageType", Namespace = "GalraNo.Contract.ElectronicContentLib")]
    public enum StorageType
    {
        /// <summary>On a file share.</summary>
        [EnumMember]
        FileSystem = 0,

        /// <summary>In a database.</summary>
        [EnumMember]
        Database = 1,

        /// <summary>The file vault's name for FileSystem.</summary>
        FIleVault = FileSystem,

        /// <summary>The file vault's name for Database.</summary>
        VaultDB = Database
    }
}
