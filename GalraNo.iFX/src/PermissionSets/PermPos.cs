/*
 * Positions of the characters in the per-position permission string, which PermissionSet reads
 * through token type Search (string 0). Names that share a value are aliases, so they read the
 * same character and compare equal. PermissionOperations and OperationId hold indexes into the
 * operation string (token 2) instead.
 */
namespace GalraNo.iFX.PermissionSets
{
    /// <summary>
    /// Positions in the per-position permission string. Names the parts give the same permission share its
    /// position.
    /// </summary>
    public enum PermPos
    {
        /// <summary>
        /// Values are zero-based character indexes, so FindPerson reads the second character; no
        /// name here uses position 0. For example, in "0V…" FindPerson reads 'V', which is 31 and
        /// grants all five rights.
        /// </summary>
        FindPerson = 1,
        PersonLookupsColumns = 2,
        VitalSigns = 3,

        ViewImages = 4,
        View_Images = ViewImages,
        ViewImageDocs = ViewImages,
        ShowOpenClinicalViewNx = ViewImages,
        K_PERM_POS_MD_DOCUMENTS_IMAGE = ViewImages,

        ViewOrdersAndLabs = 5,
        View_Lab_Orders = ViewOrdersAndLabs,
        ModDFLabs = ViewOrdersAndLabs,
        K_PERM_POS_MD_LAB_ORDERS = ViewOrdersAndLabs,

        ViewAttachedItemContent = 6,

        AllergyMaintenance = 7,
        ViewAllergies = AllergyMaintenance,
        Add_Allergies_Assigned = AllergyMaintenance,

        IBP = 8,
        ViewDiagnosisProblems = IBP,
        Create_Dx = IBP,

        ViewMedications = 9,
        Add_Medications_Assigned = ViewMedications,

        Procedure = 10,
        ViewProcedures = Procedure,
        Create_Proc = Procedure,

        View_Appointments = 11,
        ViewVisitInformationSystemApp = View_Appointments,
        SchedulingView = View_Appointments,
        TabletHasScheduleAccess = View_Appointments,

        CreateClinicalDocument = 12,

        K_PERM_POS_MOBILE = 13,

        /// <summary>
        /// No names are defined for positions 14 to 18.
        /// </summary>
        P4_Position_19 = 19,
        Add_Patient = P4_Position_19,

        K_PERM_POS_MOBILE_PAQ_DOCUMENTS_ACCEPT = 20,
        K_PERM_POS_MOBILE_PAQ_DOCUMENTS_REASSIGN = 21,
        K_PERM_POS_MOBILE_PAQ_DOCUMENTS_REJECT = 22,
        K_PERM_POS_MOBILE_PAQ_UCVIEWER_ACCEPT = 23,
        K_PERM_POS_MOBILE_PAQ_UCVIEWER_REASSIGN = 24,
        K_PERM_POS_MOBILE_PAQ_UCVIEWER_REJECT = 25,
        K_PERM_POS_MOBILE_PAQ_ICS_ACCEPT = 26,
        K_PERM_POS_MOBILE_PAQ_ICS_REASSIGN = 27,
        K_PERM_POS_MOBILE_PAQ_ICS_REJECT = 28,
        K_PERM_POS_MOBILE_PAQ_ATTACHMENTS_ACCEPT = 29,
        K_PERM_POS_MOBILE_PAQ_ATTACHMENTS_REASSIGN = 30,
        K_PERM_POS_MOBILE_PAQ_ATTACHMENTS_REJECT = 31,
        K_PERM_POS_MOBILE_PAQ_INBOUND_COMM_ACCEPT = 32,
        K_PERM_POS_MOBILE_PAQ_INBOUND_COMM_REASSIGN = 33,
        K_PERM_POS_MOBILE_PAQ_INBOUND_COMM_REJECT = 34,
        K_PERM_POS_MOBILE_PAQ_LAB_ORDERS_ACCEPT = 35,
        /// <summary>
        /// The highest named position is 36, so a string needs at least 37 characters to grant
        /// anything there; shorter strings grant nothing.
        /// </summary>
        K_PERM_POS_MOBILE_PAQ_LAB_ORDERS_REASSIGN = 36
    }

    /// <summary>
    /// Operation indexes checked with PermissionSet.OperationAllowed.
    /// </summary>
    public enum PermissionOperations
    {
        /// <summary>Adding an encounter.</summary>
        CreateEncounter = 891
    }

    /// <summary>
    /// Operation indexes under their clinical chart names.
    /// </summary>
    public enum OperationId
    {
        /// <summary>
        /// Both enums give 891. OperationAllowed reads character 891 of the operation string, and
        /// any digit except '0' allows the operation.
        /// </summary>
        CLINICALCHART_ENCOUNTERS_ADD = PermissionOperations.CreateEncounter
    }
}
