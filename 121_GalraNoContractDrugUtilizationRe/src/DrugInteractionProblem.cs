/*
 * Describes one warning raised by a drug review as a WCF data contract. It holds severity,
 * description, cause, warning text and detail, its WarningType and EventType, override text,
 * creator and monograph. The constructor puts every member except practiceId into a known empty
 * state of false, 0, string.Empty or None.
 */
using System;
using System.Runtime.Serialization;

namespace GalraNo.Contract.DrugUtilizationReview
{
    #region DrugInteractionProblem
    [DataContract(Name = "DrugInteractionProblem", Namespace = "GalraNo.Contract.DrugUtilizationReview")]
    public class DrugInteractionProblem : IExtensibleDataObject
    {
        #region IExtensibleDataObject Members

        public ExtensionDataObject ExtensionData { get; set; }

        #endregion

        public DrugInteractionProblem()
        {
            // Deserialized instances skip this constructor, because DataContractSerializer creates
            // objects without running one. Optional members absent from such a message come back
            // as null, 0, false or the enum value 0, which is None for both enums.
            IsRequired = false;
            Acknowledged = false;
            Display = false;
            SeverityLevel = 0;
            Description = string.Empty;
            Cause = string.Empty;
            Warning = string.Empty;
            WarningDetail = string.Empty;
            // WarningType holds bit values while EventType holds consecutive codes, so a shared
            // name has a different number in each. For example, DrugDuplicate is 4 in WarningType
            // and 3 in EventType.
            WarningType = WarningType.None;
            EventType = EventType.None;
            CauseText = string.Empty;
            OverrideText = string.Empty;
            CreatedBy = 0;
            MonographTitle = string.Empty;
            MonographText = string.Empty;
            IsRestricted = false;
        }

        [DataMember()]
        public Boolean IsRequired { get; set; }

        [DataMember()]
        public Boolean Acknowledged { get; set; }

        [DataMember()]
        public Boolean Display { get; set; }

        [DataMember()]
        public int SeverityLevel { get; set; }

        [DataMember()]
        public String Description { get; set; }

        [DataMember()]
        public String Cause { get; set; }

        [DataMember()]
        public String Warning { get; set; }

        [DataMember()]
        public String WarningDetail { get; set; }

        [DataMember()]
        public WarningType WarningType { get; set; }

        [DataMember()]
        public EventType EventType { get; set; }

        [DataMember()]
        public String CauseText { get; set; }

        [DataMember()]
        public String OverrideText { get; set; }

        [DataMember()]
        public int CreatedBy { get; set; }

        [DataMember()]
        public String MonographTitle { get; set; }

        [DataMember()]
        public String MonographText { get; set; }

        /// <summary>
        /// practiceId is the one member the constructor leaves unset, so it is null on a new
        /// object.
        /// </summary>
        [DataMember()]
        public String practiceId { get; set; }

        [DataMember()]
        public Boolean IsRestricted { get; set; }
    }
    #endregion
}
