using System;
using System.ServiceModel;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using GalraNo.iFX.Contract;
using GalraNo.iFX.Data.Entity;
using GalraNo.iFX.Data;

namespace GalraNo.Contract.Alerts
{
    /// <summary>
    /// Alert implements IExtensibleDataObject so unknown members from a newer contract version
    /// survive a round trip through this type.
    /// </summary>
    [DataContract(Name = "Alert", Namespace = "GalraNo.Contract.Alerts")]
    public class Alert : IExtensibleDataObject
    {
        #region [ Extensible Data ]
        /// <summary>
        /// Holds members this version does not know about; leave it untouched so they are written
        /// back out unchanged.
        /// </summary>
        public ExtensionDataObject ExtensionData
        {
            get;
            set;
        }
        #endregion
        /// <summary>
        /// Construct a new Alert object
        /// </summary>
        public Alert()
        {
            // These defaults apply when an Alert is built in code; DataContractSerializer does not
            // run constructors, so deserialized alerts keep whatever the message carries.
            IsFlagged = false;
            ShouldAcknowledge = false;
            // 'P' means the primary client, or a CSR or advisor on their behalf, acknowledges; the
            // other codes listed on ShouldAcknowledgedBy are 'C', 'A' and 'N'.
            ShouldAcknowledgedBy = 'P';
        }

        /// <summary>
        /// Gets/Sets the Alert type description
        /// </summary>
        /// <value>
        /// The AlertTypeDescription.
        /// </value>
        [DataMember]
        [Column("alerttype_description")]
        public string AlertTypeDescription
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets a new Alert type id
        /// </summary>
        /// <value>
        /// The AlertTypeId.
        /// </value>
        [DataMember]
        [Column("alerttype_id")]
        public Guid AlertTypeId
        {
            get;
            set;
        }
        
        /// <summary>
        /// Gets/sets a new Message id
        /// </summary>
        /// <value>
        /// The MessageId.
        /// </value>
        [DataMember]
        [Column("message_id")]
        public Guid MessageId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/sets a new Message Description associated to the alert
        /// </summary>
        /// <value>
        /// The Alert Message description.
        /// </value>
        [Column("description")]
        [DataMember]
        public string Description
        {
            get;
            set;
        }
        
        /// <summary>
        /// Gets/sets a new Alert Comment
        /// </summary>
        /// <value>
        /// The comment.
        /// </value>
        [Column("comment")]
        [DataMember]
        public string Comment
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/sets a unique identification code for each alert
        /// </summary>
        /// <value>
        /// The Alert id.
        /// </value>
        [Column("alert_id")]
        [DataMember]
        public Guid AlertId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/sets a new Flaged Indicator which signifies that this alert is a flagged alert
        /// </summary>
        /// <value>
        ///   <c>true</c> flag indicator is true; otherwise, <c>false</c>.
        /// </value>
        [Column("flag_ind")]
        [DataMember]
        public bool IsFlagged
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/sets a new ShouldAcknowledge Indicator which signifies that this alert is a disruptive alert which requires  Acknowledge action by the person/Relationship to whom it is alerted
        /// </summary>
        /// <value>
        ///   <c>true</c> ShouldAcknowledge indicator is true; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        [Column("disruptive_ind")]
        public bool ShouldAcknowledge
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/sets a char code value which signifies that this alert is a disruptive alert which requires Acknowledge action by the person/Relationship to whom it is alerted
        /// </summary>
        /// <value>
        /// <c>[C]</c> Only CSR/Financial Advisor needs to Acknowledge
        /// <c>[P]</c> Either Primary client or the CSR/Financial Advisor on client's behalf needs to Acknowledge
        /// <c>[A]</c> All clients need to Acknowledge
        /// <c>[N]</c> None of the clients need to Acknowledge
        /// </value>
        [DataMember]
        [Column("acknowledge_by")]
        public char ShouldAcknowledgedBy
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/sets AcknowledgedBy value which signifies that who has acknowledged the alert
        /// </summary>
        /// <value>
        /// Name of the user who acknowledged the Alert
        /// </value>
        [DataMember]
        [Column("Acknowledgement_By")]
        public string AcknowledgedBy
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/sets IsDeleted value which signifies that this alert is soft deleted 
        /// </summary>
        [Column("delete_ind")]
        [DataMember]
        public char IsDeleted
        {
            // IsDeleted is a char from the delete_ind column, not a bool, so callers must compare
            // against a code value.
            get;
            set;
        }

        /// <summary>
        /// Gets/sets isCustomAlert value which signifyies whether this is a custom alert
        /// </summary>
        [DataMember]
        public bool isCustomAlert
        {
            // isCustomAlert, UserDescription and IsEdited have no Column attribute, so they travel
            // over the wire but are not mapped to a table column.
            get;
            set;
        }

        /// <summary>
        /// Gets/sets Userdefined alert description  value which signifies this is the userdefined alert description used by CustomAlerts
        /// </summary>
        [DataMember]
        public string UserDescription
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/sets IsEdited value which signifies whether Description of Userdefined alerts has been edited while acknowledging
        /// </summary>
        [DataMember]
        public bool IsEdited
        {
            get;
            set;
        }
    }
}
