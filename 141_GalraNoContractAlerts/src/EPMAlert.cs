/*
 * Carries one alert's message type and text, each read from a named column and sent as a data
 * member.
 */
using GalraNo.iFX.Data.Entity;
using System.ComponentModel;
using System.Runtime.Serialization;


namespace GalraNo.Contract.Alerts
{
    [DataContract(Name = "EPMAlert", Namespace = "GalraNo.Contract.Alerts")]
    public class EPMAlert
    {
        public EPMAlert()
        {
        }

        /// <summary>
        /// Read from the msg_type column and kept as free text; nothing here limits its values.
        /// </summary>
        [Column("msg_type")]
        [DataMember]
        public string AlertMessageType { get; set; }
        /// <summary>
        /// Description of alert
        /// </summary>
        /// <value>
        /// Alert Description
        /// </value>
        [DataMember]
        [Column("alertmessage")]
        public string AlertMessage { get; set; }
    }
}
