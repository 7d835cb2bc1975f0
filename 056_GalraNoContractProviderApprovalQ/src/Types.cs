/*
 * Declares the enums shared by the approval-queue contracts. Several enums give extra names to
 * existing members, so an alias and its target share one integer value and compare equal.
 */
namespace GalraNo.Contract.ProviderApprovalQueue
{
    public enum ActionType
    {
        CreateToDoTask,
        LaunchDocument,
        LaunchImage,
        LaunchTemplate,
        LockEncounter,
        SendToGaldaRel,
        SendToPatientPortal,
        Unknown,

        /// <summary>The action a mobile user can take on a custom rule: a to-do task.</summary>
        Action = CreateToDoTask
    }

    /// <summary>
    /// Created, CreatedTimeStamp and CreateTimestamp are all 0, so parsing any of those names
    /// yields the same value.
    /// </summary>
    public enum DateTimeDisplayType
    {
        CreateTimestamp,
        ModifyTimestamp,
        EncounterTimestamp,

        CreatedTimeStamp = CreateTimestamp,
        Created = CreateTimestamp,
        ModifyTimeStamp = ModifyTimestamp,
        Modified = ModifyTimestamp,
        Encounter = EncounterTimestamp
    }

    /// <summary>
    /// No Unknown member exists here, so CustomRule.ToEventType throws on an unmatched label.
    /// </summary>
    public enum EventType
    {
        Accept,
        Reject,
        Reassign
    }

    public enum ItemType
    {
        Document,
        PatientNote,
        Image,
        IcsImage,
        LabResult,
        Order,
        HIE,
        Unknown,

        // The parts' other names for the same kinds (aliases keep the value; the wire carries the
        // first name above). The last two name medication kinds no queue row carries.
        Doc = Document,
        Documents = Document,
        OrderClinical = Document,
        Message = Document,
        ntuc = PatientNote,
        Image1 = Image,
        ImageAttachment = Image,
        Consult = Image,
        Task = Image,
        Radiology = Image,
        Ics = IcsImage,
        ICS = IcsImage,
        Image2 = IcsImage,
        Non_Dictated = IcsImage,
        Protocol = IcsImage,
        Observation = IcsImage,
        Lab = LabResult,
        LABORDER = LabResult,
        LaboratoryTest = Order,
        IcsLabResult = Order,
        OrderLab = Order,
        InboundCommunication = HIE,
        UNKNOWN = Unknown,
        /// <summary>
        /// OrderDrugMed is Unknown + 1, that is 7 + 1 = 8, and PatientReportedDrugMed follows at 9.
        /// These are the only values past Unknown, and ItemType.ToChar throws for both.
        /// </summary>
        OrderDrugMed = Unknown + 1,
        PatientReportedDrugMed
    }

    /// <summary>
    /// NotDefined is 0, so default(LabPriority), None and Unknown all compare equal.
    /// </summary>
    public enum LabPriority
    {
        NotDefined,
        Normal,
        Abnormal,
        Low,
        High,
        VeryHigh,

        None = NotDefined,
        Unknown = NotDefined
    }

    public enum SignoffStatus
    {
        Accepted,
        Rejected,
        Reassigned
    }

    public enum SortColumn
    {
        ItemType,
        ItemDescription,
        PatientName,
        DateTime,

        ITEMTYPE = ItemType,
        ItemName = ItemDescription,
        ITEMNAME = ItemDescription,
        PATIENT = PatientName,
        Date = DateTime,
        /// <summary>
        /// PROVIDERNAME takes DateTime's value of 3, so the two names cannot be told apart once
        /// assigned.
        /// </summary>
        PROVIDERNAME = DateTime
    }

    public enum SortOrder
    {
        Ascending,
        Descending
    }
}
