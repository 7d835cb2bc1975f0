namespace GalraNo.Contract.Tablet.ProviderDashboard
{
    /// <summary>
    /// Without DataContract, values serialize by member name, so renaming one breaks clients.
    /// </summary>
    public enum ActionItemType
    {
        PaqLabOrder,
        PaqDocument,
        PaqImage,
        PaqIcsImage,
        PaqHie,
        PaqPatientNote,
        ClinicalTask,
        PatientCommunication,

        // The dashboard engine's names for the same kinds (see the queue ItemType aliases).
        LabResult = PaqLabOrder,
        OrderLab = PaqLabOrder,
        OrderClinical = PaqDocument,
        Radiology = PaqImage,
        OrderObservation = PaqIcsImage,
        Todo = ClinicalTask,
        MedicationAdministration = PatientCommunication + 1
    }
}
