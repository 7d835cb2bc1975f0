using System.Runtime.Serialization;

namespace GalraNo.Contract.ClinicalChart
{
    /// <summary>
    /// The kind of a telephone call template: as the call reason of a telephone call, and as the
    /// template attached to a task.
    /// </summary>
    [DataContract(Name = "TemplateType", Namespace = "GalraNo.Contract.ClinicalChart")]
    public enum TemplateType
    {
        [EnumMember]
        None = 0,
        [EnumMember]
        MedicalQuestion,
        [EnumMember]
        MedicationManagement,
        [EnumMember]
        Outgoing,
        [EnumMember]
        Other,
        [EnumMember]
        QuestionTemplate,
        [EnumMember]
        MedManagementTemplate,
        [EnumMember]
        OutgoingNotesTemplate,
        [EnumMember]
        OtherTemplate
    }
}
