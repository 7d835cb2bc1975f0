using System;
using System.Runtime.Serialization;

namespace GalraNo.Contract.Orders
{
    /// <summary>
    /// Used to specify the action of the data.
    /// </summary>
    [DataContract( Name = "OrderControl", Namespace = "GalraNo.Contract.Orders" )]
    public enum OrderControl
    {
        /// <summary>
        /// Members go over the wire by name, per EnumMember. Renaming one breaks existing clients,
        /// and a newly added member cannot be read by clients built before it.
        /// </summary>
        [EnumMember]
        New = 0,
        [EnumMember]
        Cancel = 1,
        [EnumMember]
        Replace = 2,
        [EnumMember]
        Change = 3,
        [EnumMember]
        Hold = 4
    }

    /// <summary>
    /// Used to specify the aplication doing the posting.
    /// </summary>
    [DataContract( Name = "Application", Namespace = "GalraNo.Contract.Orders" )]
    public enum Application
    {
        /// <summary>
        /// Any posting without an explicit application reads as EMRLabModule, not Unknown, because
        /// that member holds zero.
        /// </summary>
        [EnumMember]
        EMRLabModule = 0,
        [EnumMember]
        EMRTemplate = 1,
        [EnumMember]
        Interface = 2,
        [EnumMember]
        LabAssign = 3,
        [EnumMember]
        HoldingTank = 4,
        [EnumMember]
        CHS = 5,
        [EnumMember]
        EMRDocModule = 6,
        [EnumMember]
        PAQ = 7,
        [EnumMember]
        ManagementConsole = 8,
        [EnumMember]
        Other = 9,
        [EnumMember]
        Unknown = 10
    }

    /// <summary>
    /// Defines the status of the order.
    /// </summary>
    [DataContract( Name = "OrderStatus", Namespace = "GalraNo.Contract.Orders" )]
    public enum OrderStatus
    {
        /// <summary>
        /// New is the zero value and is the status of any order whose status was never set.
        /// </summary>
        [EnumMember]
        New = 0,
        [EnumMember]
        Ordered = 1,
        [EnumMember]
        Cancelled = 2,
        [EnumMember]
        Deleted = 3,
        [EnumMember]
        Sent = 4,
        [EnumMember]
        SentFailed = 5,
        [EnumMember]
        Assigned = 6,
        [EnumMember]
        SignedOff = 7,
        [EnumMember]
        Other = 8
    }

    /// <summary>
    /// Defines the types of answer modes that can be held inside of a template
    /// </summary>
    [DataContract( Name = "AnswerMode", Namespace = "GalraNo.Contract.Orders" )]
    public enum AnswerMode
    {
        /// <summary>
        /// An answer mode of FreeText expects a free text string.
        /// </summary>
        [EnumMember]
        FreeText = 0,
        /// <summary>
        /// An answer mode of Template expects an XML stream containing a reference
        /// to a particular template.
        /// </summary>
        [EnumMember]
        Template = 1,
        /// <summary>
        /// An answer mode of a picklist expects an XML stream containing a reference
        /// to a particular pick list.
        /// </summary>
        [EnumMember]
        Picklist = 2,
    }

    /// <summary>
    /// Defines the recurring mode to use when setting up repeating orders.
    /// </summary>
    [DataContract( Name = "OrderRecurrenceMode", Namespace = "GalraNo.Contract.Orders" )]
    public enum OrderRecurrenceMode
    {
        /// <summary>
        /// None holds zero, so orders default to not recurring.
        /// </summary>
        [EnumMember]
        None = 0,
        [EnumMember]
        Daily = 1,
        [EnumMember]
        Weekly = 2,
        [EnumMember]
        Monthly = 3,
        [EnumMember]
        Quarterly = 4,
        [EnumMember]
        Yearly = 5,
        [EnumMember]
        Custom = 6
    }

    /// <summary>
    /// Defines the priority of the order.
    /// </summary>
    [DataContract( Name = "OrderPriority", Namespace = "GalraNo.Contract.Orders" )]
    public enum OrderPriority
    {
        /// <summary>
        /// ASAP is the zero value, so an unset priority means ASAP rather than Routine.
        /// </summary>
        [EnumMember]
        ASAP = 0,
        [EnumMember]
        STAT = 1,
        [EnumMember]
        Routine = 2,
        [EnumMember]
        Callback = 3,
        [EnumMember]
        TimingCritical = 4
    }

    /// <summary>
    /// Used to specify the billing type.
    /// </summary>
    [DataContract( Name = "BillingType", Namespace = "GalraNo.Contract.Orders" )]
    public enum BillingType
    {
        /// <summary>
        /// ThirdParty is the zero value and is what an unset billing type falls back to.
        /// </summary>
        [EnumMember]
        ThirdParty = 0,
        [EnumMember]
        Patient = 1,
        [EnumMember]
        Client = 2,
        [EnumMember]
        Other = 3
    }

    /// <summary>
    /// Used to specify what type of answer/data is being recorded.
    /// </summary>
    [DataContract( Name = "AOEQuestionDataType", Namespace = "GalraNo.Contract.Orders" )]
    public enum AOEQuestionDataType
    {
        /// <summary>
        /// String holds zero and is the data type an unset question falls back to.
        /// </summary>
        [EnumMember]
        String = 0,
        [EnumMember]
        DateTime = 1,
        [EnumMember]
        Integer = 2,
        [EnumMember]
        Number = 3,
        [EnumMember]
        Boolean = 4,
        [EnumMember]
        DateOnly = 5,
        [EnumMember]
        TimeOnly = 6
    }

    /// <summary>
    /// Used to match the searchs meta.
    /// </summary>
    [DataContract( Name = "SearchDiagnosisHint", Namespace = "GalraNo.Contract.Orders" )]
    public enum SearchDiagnosisHint
    {
        [EnumMember]
        StartsWith = 0,
        [EnumMember]
        Contains = 1,
        [EnumMember]
        AtLeastOneWord = 2,
        [EnumMember]
        AllWords = 3
    }

    /// <summary>
    /// Used to specify what type of compendium was retrieved
    /// </summary>
    [DataContract( Name = "CompendiumType", Namespace = "GalraNo.Contract.Orders" )]
    public enum CompendiumType
    {
        /// <summary>
        /// Lab holds zero and is the compendium type any unset value reports.
        /// </summary>
        [EnumMember]
        Lab = 0,
        [EnumMember]
        GalraNo = 1
    }

    /// <summary>
    /// Used to gender of the patient.
    /// </summary>
    [DataContract( Name = "Sex", Namespace = "GalraNo.Contract.Orders" )]
    public enum Sex
    {
        /// <summary>
        /// Unknown holds zero, so an unset sex stays Unknown rather than taking a real value.
        /// </summary>
        [EnumMember]
        Unknown = 0,
        [EnumMember]
        Male = 1,
        [EnumMember]
        Female = 2
    }

    /// <summary>
    /// Used to determine if an ABN was signed and which reason was given.
    /// </summary>
    [DataContract( Name = "ABNCode", Namespace = "GalraNo.Contract.Orders" )]
    public enum ABNCode
    {
        /// <summary>
        /// Numbering starts at 1, so default(ABNCode) is 0, which is not a member. An unset field
        /// cannot be serialized until it is given one of these values.
        /// </summary>
        [EnumMember]
        MedicalNecessity = 1,
        [EnumMember]
        PatientToPay = 2,
        [EnumMember]
        BillToPayer = 3,
        [EnumMember]
        NotSigned = 4
    }

    /// <summary>
    /// Used to determine if medical necessity passed, failed or no result.
    /// </summary>
    [DataContract( Name = "MedicalNecessityState", Namespace = "GalraNo.Contract.Orders" )]
    public enum MedicalNecessityState
    {
        /// <summary>
        /// Passed is the zero value, so a state that was never assigned reads as Passed, not
        /// NoConfirm.
        /// </summary>
        [EnumMember]
        Passed = 0,
        [EnumMember]
        Failed = 1,
        [EnumMember]
        NoConfirm = 2
    }

    /// <summary>
    /// Used to define which orders to return for a search
    /// </summary>
    [Flags]
    [DataContract( Name = "OrderType", Namespace = "GalraNo.Contract.Orders" )]
    public enum OrderType
    {
        /// <summary>
        /// This is a flags enum with no zero member. A default OrderType has no name, and the data
        /// contract serializer will not send a value that maps to no member.
        /// </summary>
        [EnumMember]
        LabOrder = 1 << 0,
        [EnumMember]
        RadiologyOrder = 1 << 1,
        [EnumMember]
        SpeechTherapyOrder = 1 << 2,
        [EnumMember]
        PhysicalTherapyOrder = 1 << 3,
        [EnumMember]
        OccupationalTherapy = 1 << 4,
        [EnumMember]
        ImmunizationOrder = 1 << 5,
        [EnumMember]
        ReferralOrder = 1 << 6,
        [EnumMember]
        PatientEducationOrder = 1 << 7,
        [EnumMember]
        OtherOrder = 1 << 8,
        /// <summary>
        /// All is its own bit (512), not the union of the bits above. A test such as (value &amp;
        /// LabOrder) fails for All alone, so readers must check for All separately.
        /// </summary>
        [EnumMember]
        All = 1 << 9
    }

    /// <summary>
    /// the required medical necessity actions
    /// </summary>
    [DataContract( Name = "RunMedicalNecessity", Namespace = "GalraNo.Contract.Orders" )]
    public enum RunMedicalNecessity
    {
        /// <summary>
        /// OK is the zero value, so an unset result looks like no action is required.
        /// </summary>
        [EnumMember]
        OK = 0,
        [EnumMember]
        ClientBilling = 1,
        [EnumMember]
        MissingPerformingEntity = 2,
        [EnumMember]
        NoMedicare = 3,
        [EnumMember]
        NoInsurances = 4
    }

    /// <summary>
    /// Used to determine which action the service took inside of the update specimen method.
    /// </summary>
    [DataContract( Name = "SpecimenAction", Namespace = "GalraNo.Contract.Orders" )]
    public enum SpecimenAction
    {
        /// <summary>
        /// None holds zero, so a response that never set an action reports None.
        /// </summary>
        [EnumMember]
        None = 0,
        [EnumMember]
        New = 1,
        [EnumMember]
        Lab = 2,
        [EnumMember]
        Pending = 3,
        [EnumMember]
        Scheduled = 4,
        [EnumMember]
        OtherService = 5,
        [EnumMember]
        Generated = 6,
        [EnumMember]
        Revised = 7,
        [EnumMember]
        Existing = 8
    }
}
