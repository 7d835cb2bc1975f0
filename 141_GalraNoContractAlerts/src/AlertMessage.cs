using System;
using System.ServiceModel;
using System.Runtime.Serialization;
using GalraNo.iFX.Contract;
using GalraNo.iFX.Data.Entity;
using GalraNo.iFX.Data;


namespace GalraNo.Contract.Alerts
{
    /// <summary>
    /// Allows various Interested Services to access Alert Message metadata. 
    /// Contains the Alert Message types that can be issued in the Framework.
    /// </summary>

    [DataContract(Name = "AlertMessage", Namespace = "GalraNo.Contract.Alerts")]
    public class AlertMessage : IExtensibleDataObject
    {
        #region [ Extensible Data ]
        /// <summary>
        /// Holds members this version does not know about so a newer AlertMessage survives a round
        /// trip through this type.
        /// </summary>
        public ExtensionDataObject ExtensionData
        {
            get;
            set;
        }
        #endregion

        /// <summary>
        /// Unique id for the Alert message.
        /// </summary>
        /// <value>
        /// The Alert message id.
        /// </value>
        [Column("message_id")]
        [DataMember]
        public Guid MessageId
        {
            // MessageId shares the message_id column name with Alert.MessageId, which links an
            // alert to its message.
            get;
            set;
        }

        /// <summary>
        /// Alert message description. 
        /// </summary>
        /// <value>
        /// The Alert message description.
        /// </value>
        [DataMember]
        [Column("description")]
        public String MessageDescription
        {
            // The CLR name MessageDescription differs from the description column it maps to, so
            // the Column attribute carries the mapping.
            get;
            set;
        }

        /// <summary>
        /// Unique id for the Alert type .
        /// </summary>
        /// <value>
        /// The Alert  type id.
        /// </value>
        [DataMember]
        [Column("alerttype_id")]
        public Guid AlertTypeId
        {
            get;
            set;
        }

        /// <summary>
        /// This constructor sets nothing; Guid members default to Guid.Empty until they are
        /// assigned.
        /// </summary>
        public AlertMessage()
        {
        }
    }
}
