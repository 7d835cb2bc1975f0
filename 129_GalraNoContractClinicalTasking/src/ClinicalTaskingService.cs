/*
 * Defines the data contracts and enums that the clinical tasking service exchanges. They include a
 * settings bundle of lookup lists and display flags, delegate permission records, response
 * records, and summaries of a person's documents, images and ICS images. They also include the
 * user, category, tab, workgroup and favorite records nested inside those. Every class implements
 * IExtensibleDataObject, directly or by inheritance, so members the serializer does not recognize
 * are kept in ExtensionData and written back on a round trip. Each enum adds extra names that
 * share numbers with existing members, so values spelled differently by different callers compare
 * equal without conversion. No type here holds logic; all behaviour comes from the
 * DataContractSerializer.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace GalraNo.Contract.ClinicalTasking
{

    /// <summary>
    /// Carries three plain int counts. A member left out by the sender deserializes as 0, so a
    /// missing count and a real zero look the same to the reader.
    /// </summary>
    [DataContract(Name="AttachmentTypeSummary", Namespace="GalraNo.Contract.ClinicalTasking")]
    public class AttachmentTypeSummary : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData
        {
            get;
            set;
        }

        /// <summary>
        /// These counts are DataMembers of the DataContract, so they are serialized to the client.
        /// </summary>
        [DataMember (Name="DocumentCount")]
        public int DocumentCount { get; set; }
        [DataMember (Name="ImageCount")]
        public int ImageCount { get; set; }
        [DataMember (Name="IcsImageCount")]
        public int IcsImageCount { get; set; }
    }

    /// <summary>
    /// Bundles the lookup lists and the per-user display options into the one reply that
    /// GetSettings returns. The collections are typed IEnumerable, so a deferred query assigned
    /// here runs only when the serializer writes the reply, and any exception it throws surfaces at
    /// that point.
    /// </summary>
    [DataContract(Name="ClinicalTaskingSettings", Namespace="GalraNo.Contract.ClinicalTasking")]
    public class ClinicalTaskingSettings : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData
        {
            get;
            set;
        }

        [DataMember (Name="Priorities")]
        public IEnumerable<TaskPriority> Priorities { get; set; }
        [DataMember (Name="AttachmentTypes")]
        public IEnumerable<PatientItemType> AttachmentTypes { get; set; }
        [DataMember (Name="Categories")]
        public IEnumerable<TaskCategory> Categories { get; set; }
        [DataMember (Name="Tabs")]
        public IEnumerable<TaskTab> Tabs { get; set; }
        [DataMember (Name="Workgroups")]
        public IEnumerable<TaskWorkgroup> Workgroups { get; set; }
        [DataMember (Name="Favorites")]
        public IEnumerable<TaskFavorite> Favorites { get; set; }

        /// <summary>
        /// These flags have the same names and types as the arguments of UpdateShowCompleted,
        /// UpdateShowDeleted, UpdateShowAssignedToOthers and UpdateRefreshDisplay. The first three
        /// also match the filter arguments of the GetAllTasks family of operations.
        /// </summary>
        [DataMember (Name="ShowCompleted")]
        public bool ShowCompleted { get; set; }
        [DataMember (Name="ShowDeleted")]
        public bool ShowDeleted { get; set; }
        [DataMember (Name="ShowAssignedToOthers")]
        public bool ShowAssignedToOthers { get; set; }
        [DataMember (Name="RefreshOnOpen")]
        public bool RefreshOnOpen { get; set; }
        [DataMember (Name="RefreshTimeout")]
        public int RefreshTimeout { get; set; }

        /// <summary>
        /// Guid is a value type, so an unset AllTasksTabId is written as Guid.Empty rather than
        /// left out.
        /// </summary>
        [DataMember(Name="AllTasksTabId")]
        public Guid AllTasksTabId { get; set; }
    }

    /// <summary>
    /// IsOutOfOffice and OfficeStatus are serialized independently, and nothing here ties one to
    /// the other, so a reader must check both. An unset OfficeStatus is 0, which is InOffice and
    /// also its alias None.
    /// </summary>
    [DataContract(Name="UserDelegateAuthorizer", Namespace="GalraNo.Contract.ClinicalTasking")]
    public class UserDelegateAuthorizer : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData
        {
            get;
            set;
        }

        [DataMember (Name="UserAuth")]
        public SimpleUser UserAuth { get; set; }
        [DataMember (Name="WorkflowUseAlways")]
        public bool WorkflowUseAlways { get; set; }
        [DataMember (Name="TasksAllowed")]
        public bool TasksAllowed { get; set; }
        [DataMember (Name="IsOutOfOffice")]
        public bool IsOutOfOffice { get; set; }
        [DataMember (Name="OfficeStatus")]
        public OutOfOfficeStatus OfficeStatus { get; set; }

    }
    
    /// <summary>
    /// Data contract ordering writes the inherited user members before these provider members. For
    /// this type to travel where UserDelegateAuthorizer is the declared type, as in
    /// GetTaskDelegateAuthorizers, the serializer must have it registered as a known type.
    /// </summary>
    [DataContract(Name="ProviderDelegateAuthorizer", Namespace="GalraNo.Contract.ClinicalTasking")]
    public class ProviderDelegateAuthorizer : GalraNo.Contract.ClinicalTasking.UserDelegateAuthorizer
    {
        [DataMember (Name="ProviderAuth")]
        public GalraNo.Contract.Providers.Provider ProviderAuth { get; set; }

        // PAQ
        [DataMember (Name="PAQUseAlways")]
        public bool PAQUseAlways { get; set; }
        [DataMember (Name="DisplayInPAQ")]
        public bool DisplayInPAQ { get; set; }

        // Workflow
        [DataMember (Name="DisplayInWorkflow")]
        public bool DisplayInWorkflow { get; set; }
        /// <summary>
        /// Each Allowed flag is an independent bool for one attachment kind, and each reads false
        /// when the sender omits it.
        /// </summary>
        [DataMember (Name="DocumentsAllowed")]
        public bool DocumentsAllowed { get; set; }
        [DataMember (Name="ImagesAllowed")]
        public bool ImagesAllowed { get; set; }
        [DataMember (Name="NotesAllowed" )]
        public bool NotesAllowed { get; set; }
        [DataMember (Name="ICSImagesAllowed")]
        public bool ICSImagesAllowed { get; set; }
        [DataMember (Name="OrdersAllowed")]
        public bool OrdersAllowed { get; set; }
        [DataMember (Name="ReportsAllowed")]
        public bool ReportsAllowed { get; set; }

        [DataMember(Name = "HIEDocumentsAllowed")]
        public bool HIEDocumentsAllowed { get; set; }

    }
    
    /// <summary>
    /// GroupId is an int of the same kind as TaskWorkgroup.GroupId. UserResponses nests
    /// UserResponse records beside the group's own Response, so one group record carries both
    /// levels.
    /// </summary>
    [DataContract(Name="GroupResponse", Namespace="GalraNo.Contract.ClinicalTasking")]
    public class GroupResponse : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData
        {
            get;
            set;
        }

        [DataMember (Name="GroupId")]
        public int GroupId { get; set; }
        [DataMember (Name="Response")]
        public TaskResponse Response { get; set; }
        [DataMember (Name="UserResponses")]
        public IEnumerable<UserResponse> UserResponses { get; set; }
    
    }
    
    /// <summary>
    /// The name parts are plain strings with no checks, so null or empty values pass through
    /// exactly as sent. UserId is the same kind of int that Reassign takes for assigned users.
    /// </summary>
    [DataContract(Name="SimpleUser", Namespace="GalraNo.Contract.ClinicalTasking")]
    public class SimpleUser : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData
        {
            get;
            set;
        }

        [DataMember (Name="UserId")]
        public int UserId { get; set; }
        [DataMember (Name="LastName")]
        public string LastName { get; set; }
        [DataMember (Name="FirstName")]
        public string FirstName { get; set; }
        [DataMember (Name="MiddleInitial")]
        public string MiddleInitial { get; set; }
    }

    [DataContract(Name="TaskCategory", Namespace="GalraNo.Contract.ClinicalTasking")]
    public class TaskCategory : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData
        {
            get;
            set;
        }

        /// <summary>
        /// Each member gives both its wire name and its column name explicitly, so renaming the
        /// property changes neither. This Guid is the type that ClinicalTask.Categories lists.
        /// </summary>
        [DataMember (Name="UniqueId")]
        [GalraNo.iFX.Data.Entity.Column("categ_id")]
        public Guid UniqueId { get; set; }

        [DataMember (Name="Name")]
        [GalraNo.iFX.Data.Entity.Column("categ_name")]
        public string Name { get; set; }
    }
    
    [DataContract(Name="TaskDocumentSummary", Namespace="GalraNo.Contract.ClinicalTasking")]
    public class TaskDocumentSummary : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData
        {
            get;
            set;
        }

        [DataMember (Name="Documents")]
        public IEnumerable<TaskDocument> Documents { get; set; }
    }
    
    /// <summary>
    /// TaskDocument, TaskImage and TaskICSImage share one shape but are distinct contracts, so one
    /// cannot be deserialized as another. EncounterTimeTz travels as a separate short because a
    /// DateTime carries only its Kind and no offset.
    /// </summary>
    [DataContract(Name="TaskDocument", Namespace="GalraNo.Contract.ClinicalTasking")]
    public class TaskDocument : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData
        {
            get;
            set;
        }

        /// <summary>
        /// Here ViewAllowed is set on each document. The image and ICS summaries instead carry one
        /// ViewAllowed for their whole list.
        /// </summary>
        [DataMember (Name="ViewAllowed")]
        public bool ViewAllowed { get; set; }
        [DataMember (Name="Id")]
        public Guid Id { get; set; }
        [DataMember (Name="EncounterId")]
        public Guid EncounterId { get; set; }
        [DataMember (Name="EncounterTime")]
        public DateTime EncounterTime { get; set; }
        [DataMember(Name="EncounterTimeTz")]
        public short EncounterTimeTz { get; set; }
        [DataMember (Name="Description")]
        public string Description { get; set; }
    }
    
    [DataContract(Name="TaskFavorite", Namespace="GalraNo.Contract.ClinicalTasking")]
    public class TaskFavorite : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData
        {
            get;
            set;
        }

        [DataMember (Name="FavoriteId")]
        public int FavoriteId { get; set; }
        [DataMember (Name="Name")]
        public string Name { get; set; }
        [DataMember (Name="IsGroup")]
        public bool IsGroup { get; set; }
    }
    
    [DataContract(Name="TaskICSSummary", Namespace="GalraNo.Contract.ClinicalTasking")]
    public class TaskICSSummary : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData
        {
            get;
            set;
        }

        [DataMember (Name="ViewAllowed")]
        public bool ViewAllowed { get; set; }
        [DataMember (Name="ICSImages")]
        public IEnumerable<TaskICSImage> ICSImages { get; set; }
    }
    
    [DataContract(Name="TaskICSImage", Namespace="GalraNo.Contract.ClinicalTasking")]
    public class TaskICSImage : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData
        {
            get;
            set;
        }

        [DataMember (Name="Id")]
        public Guid Id { get; set; }
        [DataMember (Name="EncounterId")]
        public Guid EncounterId { get; set; }
        [DataMember (Name="EncounterTime")]
        public DateTime EncounterTime { get; set; }
        [DataMember(Name="EncounterTimeTz")]
        public short EncounterTimeTz { get; set; }
        [DataMember (Name="Description")]
        public string Description { get; set; }
    }
    
    [DataContract(Name="TaskImageSummary", Namespace="GalraNo.Contract.ClinicalTasking")]
    public class TaskImageSummary : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData
        {
            get;
            set;
        }

         [DataMember (Name="ViewAllowed")]
        public bool ViewAllowed { get; set; }
        [DataMember (Name="Images")]
        public IEnumerable<TaskImage> Images { get; set; }
    }
    
    [DataContract(Name="TaskImage", Namespace="GalraNo.Contract.ClinicalTasking")]
    public class TaskImage : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData
        {
            get;
            set;
        }

        [DataMember (Name="Id")]
        public Guid Id { get; set; }
        [DataMember (Name="EncounterId")]
        public Guid EncounterId { get; set; }
        [DataMember (Name="EncounterTime")]
        public DateTime EncounterTime { get; set; }
        [DataMember(Name="EncounterTimeTz")]
        public short EncounterTimeTz { get; set; }
        [DataMember (Name="Description")]
        public string Description { get; set; }
    }
    
    /// <summary>
    /// A tab nests full TaskCategory records, whereas ClinicalTask.Categories holds only bare Guids
    /// of the type TaskCategory.UniqueId uses.
    /// </summary>
    [DataContract(Name="TaskTab", Namespace="GalraNo.Contract.ClinicalTasking")]
    public class TaskTab : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData
        {
            get;
            set;
        }

        [DataMember (Name="UniqueId")]
        public Guid UniqueId { get; set; }
        [DataMember (Name="Name")]
        public string Name { get; set; }
        [DataMember (Name="Categories")]
        public IEnumerable<TaskCategory> Categories { get; set; }
    }
    
    /// <summary>
    /// Users nests whole SimpleUser records, so a settings reply that lists workgroups also carries
    /// every listed user's name fields.
    /// </summary>
    [DataContract(Name="TaskWorkgroup", Namespace="GalraNo.Contract.ClinicalTasking")]
    public class TaskWorkgroup : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData
        {
            get;
            set;
        }

        [DataMember (Name="GroupId")]
        public int GroupId { get; set; }
        [DataMember (Name="Name")]
        public string Name { get; set; }
        [DataMember (Name="Description")]
        public string Description { get; set; }
        [DataMember (Name="Users")]
        public IEnumerable<SimpleUser> Users { get; set; }
    }
    
    /// <summary>
    /// Date is nullable, so a response without a date is written as nil rather than as
    /// DateTime.MinValue. Response reads as None (0) when unset.
    /// </summary>
    [DataContract(Name="UserResponse", Namespace="GalraNo.Contract.ClinicalTasking")]
    public class UserResponse : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData
        {
            get;
            set;
        }

        [DataMember (Name="UserId")]
        public int UserId { get; set; }
        [DataMember (Name="Response")]
        public TaskResponse Response { get; set; }
        [DataMember (Name="Date")]
        public DateTime? Date { get; set; }
    }
    
    /// <summary>
    /// This enum has only three distinct numbers, 0 to 2; None and Indefinite add names, not
    /// values. A stored 1 is therefore OutOfOffice and Indefinite at once, and Enum.ToString may
    /// print either name.
    /// </summary>
    [DataContract(Name="OutOfOfficeStatus", Namespace="GalraNo.Contract.ClinicalTasking")]
    public enum OutOfOfficeStatus
    {
        [EnumMember(Value="InOffice")]
        InOffice = 0,
        [EnumMember(Value="OutOfOffice")]
        OutOfOffice = 1,
        [EnumMember(Value="Scheduled")]
        Scheduled = 2,
        /// <summary>Names the data access gives InOffice (no out-of-office row) and OutOfOffice (out indefinitely).</summary>
        [EnumMember(Value="None")]
        None = InOffice,
        [EnumMember(Value="Indefinite")]
        Indefinite = OutOfOffice
    }
    
    [DataContract(Name="PatientItemType", Namespace="GalraNo.Contract.ClinicalTasking")]
    public enum PatientItemType
    {
        [EnumMember(Value="None")]
        None = 0,
        [EnumMember(Value="Document")]
        Document = 1,
        [EnumMember(Value="Image")]
        Image = 2,
        [EnumMember(Value="ICSImage")]
        ICSImage = 3,
        [EnumMember(Value="Template")]
        Template = 4,
        /// <summary>
        /// RefillRequest and UnmatchedRequest take implicit numbers after Template = 4, so they are
        /// 5 and 6, and the aliases Rx and UnmatchedRefillRequest equal them. Inserting a member
        /// after Template would push UnmatchedRequest to 7, where it would collide with Message.
        /// </summary>
        [EnumMember(Value="RefillRequest")]
        RefillRequest,
        [EnumMember(Value="UnmatchedRequest")]
        UnmatchedRequest,
        /// <summary>
        /// Other names the callers use for the stored types (ICS image 'S', refill request 'R').
        /// </summary>
        [EnumMember(Value="InClinicImage")]
        InClinicImage = ICSImage,
        [EnumMember(Value="UnmatchedRefillRequest")]
        UnmatchedRefillRequest = UnmatchedRequest,
        [EnumMember(Value="Rx")]
        Rx = RefillRequest,
        /// <summary>
        /// Attachments the task converter has no stored code for; they are stored as ' ' (None).
        /// </summary>
        [EnumMember(Value="Message")]
        Message = 7,
        [EnumMember(Value="LabOrder")]
        LabOrder = 8,
        [EnumMember(Value="Patient")]
        Patient = 9,
        [EnumMember(Value="DyanamicForms")]
        DyanamicForms = 10
    }
    
    /// <summary>
    /// Low is 2, which is above High's 1, so sorting by the number does not rank urgency; compare
    /// the named values instead.
    /// </summary>
    [DataContract(Name="TaskPriority", Namespace="GalraNo.Contract.ClinicalTasking")]
    public enum TaskPriority
    {
        [EnumMember(Value="Normal")]
        Normal = 0,
        [EnumMember(Value="High")]
        High = 1,
        [EnumMember(Value="Low")]
        Low = 2,
        /// <summary>The mobile app's names: Critical is High (task_priority 1), Standard is Normal (task_priority 2).</summary>
        [EnumMember(Value="Critical")]
        Critical = High,
        [EnumMember(Value="Standard")]
        Standard = Normal
    }
    
    /// <summary>
    /// Accepted, Accept and Yes are all 1, and Rejected, Reject and No are all 2. A switch can
    /// therefore list only one of the names for each number, and the unset value 0 is None.
    /// </summary>
    [DataContract(Name="TaskResponse", Namespace="GalraNo.Contract.ClinicalTasking")]
    public enum TaskResponse
    {
        [EnumMember(Value="None")]
        None = 0,
        [EnumMember(Value="Accepted")]
        Accepted = 1,
        [EnumMember(Value="Rejected")]
        Rejected = 2,
        /// <summary>Names the data access (Accept, Reject) and the engine (Yes, No) give the responses.</summary>
        [EnumMember(Value="Accept")]
        Accept = Accepted,
        [EnumMember(Value="Reject")]
        Reject = Rejected,
        [EnumMember(Value="Yes")]
        Yes = Accepted,
        [EnumMember(Value="No")]
        No = Rejected
    }
    
    [DataContract(Name="TaskStatus", Namespace="GalraNo.Contract.ClinicalTasking")]
    public enum TaskStatus
    {
        [EnumMember(Value="Pending")]
        Pending = 0,
        [EnumMember(Value="Assigned")]
        Assigned = 1,
        [EnumMember(Value="Accepted")]
        Accepted = 2,
        [EnumMember(Value="Rejected")]
        Rejected = 3,
        [EnumMember(Value="Completed")]
        Completed = 4,
        /// <summary>A task nobody was assigned: None as read back, ToDo as added.</summary>
        [EnumMember(Value="None")]
        None = Pending,
        [EnumMember(Value="ToDo")]
        ToDo = Pending
    }
}
