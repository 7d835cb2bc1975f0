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
        Unknown
    }

    public enum DateTimeDisplayType
    {
        CreateTimestamp,
        ModifyTimestamp,
        EncounterTimestamp
    }

    /// <summary>
    /// Has no Unknown member, so the event-type mapper must throw for unrecognised text.
    /// </summary>
    public enum EventType
    {
        Accept,
        Reject,
        Reassign
    }

    /// <summary>
    /// Member order sets the underlying integers; only the names are kept on the wire, but any
    /// numeric storage would shift if members were reordered.
    /// </summary>
    public enum ItemType
    {
        Document,
        PatientNote,
        Image,
        IcsImage,
        LabResult,
        Order,
        HIE,
        Unknown
    }

    /// <summary>
    /// NotDefined comes first so a default value means no priority was set.
    /// </summary>
    public enum LabPriority
    {
        NotDefined,
        Normal,
        Abnormal,
        Low,
        High,
        VeryHigh
    }

    /// <summary>
    /// Each status has a one-character code in ToChar; a new member needs a code there too.
    /// </summary>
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
        DateTime
    }

    public enum SortOrder
    {
        Ascending,
        Descending
    }
}
