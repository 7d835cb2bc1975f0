/*
 * Defines the base task data contract. It holds identity, priority, status, due date, subject and
 * description, and the patient, encounter and item a task is attached to. It also holds read and
 * audit fields and privacy indicators. No member sets a Name, so each wire name is the property
 * name and renaming a property changes the contract.
 */
using System;
using System.Runtime.Serialization;

namespace GalraNo.Contract.ClinicalTasking
{

    [DataContract(Name="ToDoTask", Namespace="GalraNo.Contract.ClinicalTasking")]
    public class ToDoTask : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData
        {
            get;
            set;
        }

        [DataMember]
        public string EnterpriseId { get; set; }
        [DataMember]
        public string PracticeId { get; set; }
        [DataMember]
        public int UserId { get; set; }
        [DataMember]
        public Guid UniqueId { get; set; }
        /// <summary>
        /// Priority and Status read 0 when unset, which is Normal and Pending.
        /// </summary>
        [DataMember]
        public TaskPriority Priority { get; set; }
        [DataMember]
        public bool IsCompleted { get; set; }
        /// <summary>
        /// DueDate and the timestamps are non-nullable, so an unset value is written as
        /// DateTime.MinValue rather than left out. Among the value-typed members, only OwnerId,
        /// AttachedPersonId and AttachedEncounterId can be null.
        /// </summary>
        [DataMember]
        public DateTime DueDate { get; set; }
        [DataMember]
        public string Subject { get; set; }
        [DataMember]
        public string Description { get; set; }
        [DataMember]
        public bool IsAssigned { get; set; }
        [DataMember]
        public TaskStatus Status { get; set; }
        [DataMember]
        public int? OwnerId { get; set; }
        [DataMember]
        public bool IsDeleted { get; set; }

        // attached stuff
        [DataMember]
        public Guid? AttachedPersonId { get; set; }
        [DataMember]
        public string AttachedPersonLastName { get; set; }
        [DataMember]
        public string AttachedPersonFirstName { get; set; }
        [DataMember]
        public string AttachedPersonMiddleName { get; set; }
        [DataMember]
        public Guid? AttachedEncounterId { get; set; }
        /// <summary>
        /// AttachedItemId is a string, unlike the Guid person and encounter ids, and it is paired
        /// with AttachedItemType.
        /// </summary>
        [DataMember]
        public string AttachedItemId { get; set; }
        [DataMember]
        public PatientItemType AttachedItemType { get; set; }
        [DataMember]
        public Contract.ClinicalChart.TemplateType AttachedTemplateType { get; set; }
        [DataMember]
        public string AttachedItemDescription { get; set; }

        [DataMember]
        public bool IsRead { get; set; }
        [DataMember]
        public int CreatedBy { get; set; }
        [DataMember]
        public DateTime CreateTimestamp { get; set; }
        [DataMember]
        public int ModifiedBy { get; set; }
        [DataMember]
        public DateTime ModifyTimestamp { get; set; }

        [DataMember]
        public bool IsRejected { get; set; }

        [DataMember]
        public int PrivacyLevel { get; set; }

        [DataMember]
        public String IncludeInd { get; set; }
        [DataMember]
        public String ExcludeInd { get; set; }

        [DataMember]
        public bool IsRestricted { get; set; }

        [DataMember]
        public bool IsAssignedToPatient { get; set; }

        [DataMember]
        public bool IsFromDiffPractice { get; set; }
    }

}
