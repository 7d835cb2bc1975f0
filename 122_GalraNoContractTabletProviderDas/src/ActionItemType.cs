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
        PatientCommunication
    }
}
