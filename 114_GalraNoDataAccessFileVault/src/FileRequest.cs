/*
 * Describes one vault lookup as a WCF message contract, with every field sent as a header. DBVault
 * reads Repository, EntityId, Dsn and FileName, while FileVault reads only FileName.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace GalraNo.DataAccess.FileVault
{
    [MessageContract]
    public class FileRequest : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }
        [MessageHeader]
        public string Dsn;
        [MessageHeader]
        public Guid EntityId;
        [MessageHeader]
        public string FileName;
        [MessageHeader]
        public string Pwd;
        [MessageHeader]
        public Contract.Vault.DocumentRepository Repository;
        [MessageHeader]
        public string Uid;
    }
}
