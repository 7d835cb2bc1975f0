namespace GalraNo.Contract.Common.Identity
{
    /// <summary>
    /// Ids of the secured operations a user may be granted (see User.OperationAllowed).
    /// </summary>
    public static class OperationEnum
    {
        /// <summary>
        /// Add an encounter.
        /// </summary>
        public const long SajaEncounterAdd = 891;
    }
}
