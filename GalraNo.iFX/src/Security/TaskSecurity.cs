using GalraNo.iFX.PermissionSets;

namespace GalraNo.Security
{
    /// <summary>
    /// Permission positions of the chart tasks, as checked with User.HasPermission.
    /// </summary>
    public enum TaskSecurity
    {
        PatientMedication = PermPos.ViewMedications
    }

    /// <summary>
    /// Operation indexes, as checked with User.OperationAllowed.
    /// </summary>
    public static class OperationSecurity
    {
        public const long CreateEncounter = (long)PermissionOperations.CreateEncounter;
    }
}
