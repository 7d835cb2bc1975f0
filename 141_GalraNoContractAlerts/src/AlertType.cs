using System;
using System.ServiceModel;

using System.Runtime.Serialization;
using GalraNo.iFX.Contract;
using GalraNo.iFX.Data.Entity;
using GalraNo.iFX.Data;

namespace GalraNo.Contract.Alerts
{
    /// <summary>
    /// Allows various Interested Services to access Alert Type metadata. Contains the Alert Type Metadata for the Alerts
    /// that can be issued in the Framework.
    /// </summary>

    [DataContract(Name = "AlertType", Namespace = "GalraNo.Contract.Alerts")]
    public class AlertType : IExtensibleDataObject
    {
        #region [ Extensible Data ]
        /// <summary>
        /// Holds members this version does not know about so a newer AlertType survives a round
        /// trip through this type.
        /// </summary>
        public ExtensionDataObject ExtensionData
        {
            get;
            set;
        }
        #endregion

        /// <summary>
        /// Constructor of Alert type metadata to access the alert id and description
        /// </summary>
        public AlertType()
        {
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
            // AlertTypeId is the key that Alert.AlertTypeId and AlertMessage.AlertTypeId refer to
            // through the shared alerttype_id column.
            get;
            set;
        }

        /// <summary>
        /// Alert type description. 
        /// </summary>
        /// <value>
        /// The Alert  type description.
        /// </value>
        [DataMember]
        [Column("alerttype_description")]
        public String AlertTypeDescription
        {
            get;
            set;
        }
    }
}
