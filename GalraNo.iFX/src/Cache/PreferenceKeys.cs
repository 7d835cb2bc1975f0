namespace GalraNo.iFX.Cache
{
    /// <summary>
    /// Keys of the practice preferences (practice_pref.item_name). The stored name is the member name.
    /// </summary>
    public enum PracticePreferenceKey
    {
        AllowSchedulingByResource,
        ApptShowResources,
        Cdt_Feesched_ItemLib_Id,
        DEFAULT_ICD_LIB_ID,
        DEFAULT_PROCEDURE_LIB_ID,
        DefaultDiagnosisCodeLibraryId,
        DefaultMedsToGeneric,
        DefaultServiceLibId,
        DiagnosisLibrary,
        DisableDupeSSNOnAll,
        DupeDemoEnabled,
        DupeSSNEnabled,
        E_PatientDiagnosisRiskAdjustmentFactor,
        EnableCobranding,
        EncounterDerivePlaceOfService,
        ExcludeFromSSNCheck,
        PracticeEnableResourceScheduling,
        ProcCodeSvcItemLibId,
        ShowPastAppts,
        SimExceptionId,
        SimpleSigListPref,
        ViewApptsByRsrc,
        WF_APPT_STOP_AT_CHECK_OUT
    }

    /// <summary>
    /// Keys of the enterprise preferences (enterprise_pref.item_name). The stored name is the member name.
    /// </summary>
    public enum EnterprisePreferenceKey
    {
        AllowScreenAlerts,
        ApEntChtSetINd,
        ApEntChtThruInd,
        EnterprisePatientMatchingEnabled,
        PatinetPreferred,
        UpdatePatinet
    }

    /// <summary>
    /// Keys of the universal preferences (preferences.preference_name). The stored name is the member name.
    /// </summary>
    public enum UniversalPreferenceKey
    {
        AllowNonNumericQuantity,
        BodyMassIndex,
        CheckDrugInteraction,
        CheckDuplicateMedications,
        CheckPrescribingContraindications,
        CheckUDA,
        CheckUDM,
        CholesterolLevel,
        ClinicalTaskingSearchProvidersOnly,
        DatabasePath,
        DefaultDEASchedule,
        Dir_FAXLocal,
        DisableRefillsforControlledSubstance,
        DownloadLogoOnDemand,
        EPM,
        EPSPrescribingDEALimit,
        EPSSendPatientSsn,
        EPSUsePrescriberDegree,
        EhrDocDsn,
        EhrImageDsn,
        EhrImageSharePath,
        EnableFaxCoverPage,
        ErxPatientEmailBlobDSN,
        ErxPatientEmailFolderPath,
        Erx_Incl_Degree_In_Suffix_Of_Prescriber,
        FaxPrintOutputLocation,
        HeadCircumferenceInInches,
        HeightInInches,
        IncludeNotCurrentMeds,
        LookBackPrescriptionsEnabled,
        MedAllergyInterLevel,
        MedDirCondInLEv,
        MedGerInterLvl,
        MedInterLevel,
        MedPediInterLvl,
        MedRelCondInLev,
        MultiTenancyEnabled,
        NPIReportCompanyName,
        NPIReportLogoPath,
        NomGeriatricAge,
        PROV_IS_ZALSAVIO_MSSP_PROVIDER,
        PatientDosingGeriatricAge,
        PermAllergyListCollectCancelReason,
        PermAllergyListMandatoryReason,
        RemoteServer,
        RequireTextForAllergy,
        RequireTextForContra,
        RequireTextForDrug,
        RequireTextForDuplicates,
        SEND_PROVIDER_SUFFIX_VIA_ERX,
        SENTITEMS,
        SendFaxCoverPageByDefault,
        SystolicBloodPressure,
        TemplateTable,
        WaistImage,
        WeightImage,
        WeightInLbs
    }

    /// <summary>
    /// Keys of the system information settings (system_information.item_name). The stored name is the member name.
    /// </summary>
    public enum SystemInformationKey
    {
        AllowProviderApprovalQueue,
        DocumentStorageType,
        EHR_Doc_Storage_Option,
        EnableProviderQueues,
        EnterpriseStoreEmailAsBlob,
        ProviderApprovalQueue
    }

    /// <summary>
    /// Keys of the practice defaults (practice_defaults.item_name). The stored name is the member name.
    /// </summary>
    public enum PracticeDefaultsKey
    {
        AutoChart,
        AutoClaim,
        AutoOptical,
        FillClinicalDetails,
        FillDiagnosis,
        FillInsurance
    }
}
