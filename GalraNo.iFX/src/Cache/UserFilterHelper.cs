namespace GalraNo.iFX.Cache
{
    /// <summary>
    /// How a user's access to patients is narrowed by the patients' include and exclude flags. The parts give
    /// the four modes several names; names of one mode share its value.
    /// </summary>
    public enum PatientShareType
    {
        /// <summary>No narrowing: every patient the privacy level allows.</summary>
        None = 0,
        UnlimitedShare = None,

        /// <summary>Only patients flagged included and not flagged excluded.</summary>
        IncludeProviders = 1,
        SelfOrExcludedSelf = IncludeProviders,
        Cpf = IncludeProviders,
        PersonalPatientsOnly = IncludeProviders,

        /// <summary>As IncludeProviders, for staff and providers alike.</summary>
        BothStaffAndProvider = 2,
        SelfAndExcludedSelf = BothStaffAndProvider,
        Patient = BothStaffAndProvider,
        OverviewDisplay = BothStaffAndProvider,

        /// <summary>Every patient except those flagged excluded.</summary>
        ExcludeProviders = 3,
        OrganizationShareExceptPseudoPrivacy = ExcludeProviders,
        Ssn = ExcludeProviders,
        AllPatients = ExcludeProviders
    }

    /// <summary>
    /// Reads the patient share type that applies to a user.
    /// </summary>
    public static class UserFilterHelper
    {
        /// <summary>The user preference item holding the share type (its number).</summary>
        public const string PatientShareTypeItem = "PatientShareType";

        /// <summary>
        /// The user's share type saved for the enterprise and practice, else the practice-wide one (saved for
        /// user -1), else None.
        /// </summary>
        public static PatientShareType GetPatientShareType(string enterpriseId, string practiceId, int userId)
        {
            int value = PreferenceHelper.GetUserPreference(-1, PatientShareTypeItem, enterpriseId, practiceId, userId);
            if (value < 0 && userId != -1)
            {
                value = PreferenceHelper.GetUserPreference(-1, PatientShareTypeItem, enterpriseId, practiceId, -1);
            }
            return value < 0 ? PatientShareType.None : (PatientShareType)value;
        }
    }
}
