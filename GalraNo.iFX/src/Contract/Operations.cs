namespace GalraNo.iFX.Contract
{
    /// <summary>
    /// Operation indexes a client call checks with the user's OperationAllowed (see
    /// GalraNo.iFX.PermissionSets.PermissionSet).
    /// </summary>
    public enum Operations
    {
        /// <summary>Adding an encounter for a patient (operation 891).</summary>
        Patient_EncounterCreate = 891
    }
}
