namespace GalraNo.Erx.Data
{
    /// <summary>The message layouts the readers and writers know.</summary>
    public enum enumMessageSchema
    {
        Surescripts_V10_6,
        NewRxRequest_v5_1
    }

    /// <summary>Kind of mailbox a header address names; written as its To/From Qualifier.</summary>
    public enum enumERxMailType
    {
        NCPDP,
        Provider_Id,
        Pharmacy,
        Doctor
    }

    /// <summary>Refills qualifier: R (number of refills), PRN (as needed), A (additional refills authorized).</summary>
    public enum enumSureScriptRefillType
    {
        NumberOfRefills,
        PRN,
        RpcgAdditionalRefillsAuth
    }

    /// <summary>The answer a RefillResponse carries.</summary>
    public enum enumSureScriptsRefillStatus
    {
        ApprovedRpnh,
        ApprovedChanged,
        Denied
    }

    /// <summary>
    /// Denial reasons, in the order of the refill contract's DenyReason (a cast maps one to the
    /// other); the SCRIPT code of each is in RxRefillResponseWriter.
    /// </summary>
    public enum enumSureScriptsDenyReason
    {
        PersonUnknown,
        PersonNeverAPatient,
        PersonNoLongerAPatient,
        RefillRequestedTooSoon,
        MedicationNeverPrescribed,
        PatientMustContactProviderFirst,
        RefillNotAppropriate,
        DenyNewRxToFollow,
        Other,
        PatientPickedUpPrescription,
        PatientPickedUpPartialFill,
        DrugReturnedToStock,
        ChangeNotAppropriate,
        PatientNeedsAppointment,
        PrescriberNotAssociated,
        NoAttemptForPriorAuthorization,
        AlreadyRespondedTo
    }

    /// <summary>Communication number qualifiers.</summary>
    public enum enumSureScriptsCNType
    {
        High_Priority_Sureripts,
        CallBackPhoneNumber,
        EmergencyDepartmentPhone,
        Alternate,
        HomePhone,
        OfficePhone,
        PlaceofServiceFaxPhone
    }

    /// <summary>Identification element kinds.</summary>
    public enum enumSureScriptsIDType
    {
        Proprietary,
        SocialSecurityNumber,
        DEANumber,
        NPI,
        StateIssuedLicenseNumber,
        NCPDPID,
        SPI
    }

    public enum enumSureScriptsGender
    {
        Unknown,
        Male,
        Female
    }

    public enum enumSureScriptsMedType
    {
        New
    }
}
