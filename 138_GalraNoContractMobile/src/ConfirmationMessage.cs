using System;
using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile
{
    /// <summary>
    /// Data structure used to send a message to a client
    /// </summary>
    [DataContract()]
    public class ConfirmationMessage
    {
        /// <summary>
        ///  True if this item may be selected, false if this item should be displayed in a disabled state
        /// </summary>
        [DataMember()]
        public bool ItemSelectable { get; set; }

        /// <summary>
        /// The id of the item being updated
        /// </summary>
        [DataMember()]
        public Guid ItemId { get; set; }

        /// <summary>
        /// The description of the item being updated
        /// </summary>
        [DataMember()]
        public string ItemDescription { get; set; }

        /// <summary>
        /// The action that was performed on this item
        /// </summary>
        [DataMember()]
        public ConfirmationAction ConfirmationAction { get; set; }
    }
}
