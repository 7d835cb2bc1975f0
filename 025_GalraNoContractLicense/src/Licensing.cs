/*
 * Defines the licensing service's wire contract and the licence data model. The ILicenseManager
 * operations take product and limit enum values and return Validation results, or a list of
 * LicensedUserProducts pairing each product with a validity flag. The serializable classes nest a
 * licence description: Licenses holds one Definitions, which holds arrays of Product, Limit and
 * DBMS entries that refer back to the enums. Most enums give each number two or more names, an
 * ng-prefixed one and an alias, so a value can be written either way and compares equal.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;
using GalraNo.iFX.Contract;

namespace GalraNo.Contract.License
{
	/// <summary>
	/// Result of each single-check operation on ILicenseManager. Implementing IExtensibleDataObject
	/// lets DataContractSerializer keep members it does not recognise and send them back out, so a
	/// sender with extra members does not lose them in a round trip.
	/// </summary>
	[DataContract()]
    public class Validation : IExtensibleDataObject
    {
        #region IExtensibleDataObject Members

        /// <summary>
        /// Filled and read by the serializer, not by application code; the auto-property is all the
        /// interface needs.
        /// </summary>
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData
        {
            get;
            set;
        }

        #endregion

        /// <summary>
        /// DataMember with no Name or Order uses the property name as the element name and sorts
        /// the members alphabetically, so renaming a property changes the wire format for existing
        /// clients.
        /// </summary>
        [DataMember()]
        public string LicenseKey { get; set; }

		[DataMember()]
		public bool Valid { get; set; }
        
        [DataMember()]
		public string ErrorMessage { get; set; }

        [DataMember()]
		public bool LicenseExpiring { get; set; }
        
        [DataMember()]
		public string ExpirationMessage { get; set; }
    }

    /// <summary>
    /// One entry in the list that ProductsForUser returns. It pairs a product value with a flag,
    /// using the same extension-data handling as Validation.
    /// </summary>
    [DataContract()]
    public class LicensedUserProducts : IExtensibleDataObject
    {
        #region IExtensibleDataObject Members

        public System.Runtime.Serialization.ExtensionDataObject ExtensionData
        {
            get;
            set;
        }

        #endregion

        [DataMember()]
        public bool Valid { get; set; }

        [DataMember()]
        public eProduct Product { get; set; }
    }

    /// <summary>
    /// The namespace becomes part of every message and action name, so client and service must use
    /// the same string or calls will not match.
    /// </summary>
    [ServiceContract(Namespace = "http://www.vendor.example")]
    public interface ILicenseManager : IService
    {
        /// <summary>
        /// The user, enterprise and practice identifiers are plain strings, so any format rules for
        /// them are left to the implementation.
        /// </summary>
        [OperationContract]
        Validation AuthorizeUser(string userId, eProduct app, string enterpriseID, string practiceID);

        [OperationContract]
        Validation ValidateProduct(eProduct eProd);

        /// <summary>
        /// Takes a product, one of its limits and the bAddOne flag as it stands, and returns the
        /// same Validation shape as the single-product check.
        /// </summary>
        [OperationContract]
        Validation ValidateProductLimit(eProduct eProd, eLimit eLmt, bool bAddOne);

        /// <summary>
        /// Returns a list rather than one Validation, with one LicensedUserProducts per product
        /// entry.
        /// </summary>
        [OperationContract]
        System.Collections.Generic.List<LicensedUserProducts> ProductsForUser(string userId, string enterpriseID, string practiceID);
    }

    /// <summary>
    /// With no initialisers the members number from zero, so ngSqlServer is 0 and ngOracle is 1.
    /// Inserting a member before ngOracle would renumber it.
    /// </summary>
    [Serializable()]
    public enum eDBMS
    {
        ngSqlServer = 0,
        ngOracle
    }

    /// <summary>
    /// Failure codes are explicit, and the general failure sits at 99, apart from the 0 to 3 range.
    /// </summary>
    [Serializable()]
    public enum eDecryptCodes
    {
        ngSuccess = 0,
        ngIncorrectHash = 1,
        ngFailedDecryption = 2,
        ngBadContent = 3,
        ngGeneralFailure = 99
    }

    /// <summary>
    /// Members 0 to 55 carry explicit numbers. The alias block reuses them, and 56 to 63 are new
    /// values, so a new ng member must not take a number in 56 to 63. For example, a new member set
    /// to 56 would compare equal to User.
    /// </summary>
    [Serializable()]
    public enum eLimit
    {
        ngEPMEnterprise = 0,
        ngEPMPractice = 1,
        ngEPMProvider = 2,
        ngEPMUser = 3,
        ngEMREnterprise = 4,
        ngEMRPractice = 5,
        ngEMRProvider = 6,
        ngEMRUser = 7,
        ngMNEnterprise = 8,
        ngMNPractice = 9,
        ngMCConnection = 10,
        ngPDAProvider = 11,
        ngEPMPartTimeProvider = 12,
        ngEMRPartTimeProvider = 13,
        ngEASEnterprise = 14,
        ngEASPractice = 15,
        ngEASProvider = 16,
        ngEASUser = 17,
        ngEASPartTimeProvider = 18,
        ngEPMWorkstation = 19,
        ngEMRWorkstation = 20,
        ngEASWorkstation = 21,
        ngEPMMidLevelProvider = 22,
        ngEMRMidLevelProvider = 23,
        ngRTSEnterprise = 24,
        ngRTSPractice = 25,
        ngRTSProvider = 26,
        ngICSUser = 27,
        ngICSWorkstation = 28,
        ngOPTIKWorkstation = 29,
        ngGALDARELProvider = 30,
        ngICSRemoteScanningWorkstation = 31,
        ngPDAEnterprise = 32,
        ngPDAPractice = 33,
        ngPDAUser = 34,
        ngEMRExpressEnterprise = 35,
        ngEMRExpressPractice = 36,
        ngEMRExpressProvider = 37,
        ngEMRExpressUser = 38,
        ngEMRExpressPartTimeProvider = 39,
        ngEMRExpressWorkstation = 40,
        ngEMRExpressMidLevelProvider = 41,
        ngPATEDProvider = 42,
        ngFORMProvider = 43,
        ngRTFFMProvider = 44,
        ngICSBar = 45,
        ngPatientSyncProvider = 46,
        ngDashboardUser = 47,
        ngExternalEditsPractice = 48,
        ngICSBarcodeWorkstation = 49,
        ngICSOCRUser = 50,
        ngICSOCRWorkstation = 51,
        ngNEXTMDRTSProvider = 52,
        ngDashboardProvider = 53,
        ixlaTraUser = 54,
        ngHWPatInstProvider = 55,

        // The names the licence engine (LicenseHelper's limit table) and its callers use: the same
        // numbers under the engine's names, then the limits no table slot holds.
        EPMEnterpriseLimit = ngEPMEnterprise,
        EPMPracticeLimit = ngEPMPractice,
        EPMProviderLimit = ngEPMProvider,
        EPMUserLimit = ngEPMUser,
        EMREnterpriseLimit = ngEMREnterprise,
        EMRPracticeLimit = ngEMRPractice,
        EMRProviderLimit = ngEMRProvider,
        EMRUserLimit = ngEMRUser,
        MNEnterpriseLimit = ngMNEnterprise,
        MNPracticeLimit = ngMNPractice,
        RTSConnLimit = ngMCConnection,
        PDAProviderLimit = ngPDAProvider,
        EPMPartTimeProviderLimit = ngEPMPartTimeProvider,
        EMRPartTimeProviderLimit = ngEMRPartTimeProvider,
        EASEnterpriseLimit = ngEASEnterprise,
        EASPracticeLimit = ngEASPractice,
        EASProviderLimit = ngEASProvider,
        EASUserLimit = ngEASUser,
        EASPartTimeProviderLimit = ngEASPartTimeProvider,
        EPMWorkstationLimit = ngEPMWorkstation,
        EMRWorkstationLimit = ngEMRWorkstation,
        EASWorkstationLimit = ngEASWorkstation,
        EPMMidLevelProviderLimit = ngEPMMidLevelProvider,
        EMRMidLevelProviderLimit = ngEMRMidLevelProvider,
        RTSEnterpriseLimit = ngRTSEnterprise,
        RTSPracticeLimit = ngRTSPractice,
        RTSProviderLimit = ngRTSProvider,
        ICSUserLimit = ngICSUser,
        ICSWorkstationLimit = ngICSWorkstation,
        OPTIKLX = ngOPTIKWorkstation,
        GaldaRelProvider = ngGALDARELProvider,
        ICSRSWorkstationLimit = ngICSRemoteScanningWorkstation,
        PDAEnterpriseLimit = ngPDAEnterprise,
        PDAPracticeLimit = ngPDAPractice,
        PDAUserLimit = ngPDAUser,
        PatEdProvider = ngPATEDProvider,
        FormularyProvider = ngFORMProvider,
        RTFFMProvider = ngRTFFMProvider,
        ICSBARUSER = ngICSBar,
        PatSyncUser = ngPatientSyncProvider,
        DASHUserLimit = ngDashboardUser,
        EEditsPracticeLimit = ngExternalEditsPractice,
        ICSBARWS = ngICSBarcodeWorkstation,
        ICSOCRUSER = ngICSOCRUser,
        ICSOCRWS = ngICSOCRWorkstation,
        MobileUserLimit = ixlaTraUser,
        /// <summary>
        /// From here the numbers are new, not aliases. A switch cannot list both an ng name and its
        /// alias, because the two are the same constant and the case labels would clash.
        /// </summary>
        User = 56,
        Provider = 57,
        AccountGroupProvider = 58,
        ProviderProfile = 59,
        ViewApptsProvUser = 60,
        ViewApptsProvPerson = 61,
        ApptSchedAllowedProvider = 62,
        ViewApptsByResOrRoom = 63
    }


    /// <summary>
    /// The ng members take implicit numbers 0 to 7 in declaration order, and the aliases copy them.
    /// A member added after MidLevelProvider would get 8. A member inserted inside the ng block
    /// would shift every later number and its alias.
    /// </summary>
    [Serializable()]
    public enum eLimitType
    {
        ngLimitTypeUndefined = 0,
        ngEnterprise,
        ngPractice,
        ngUser,
        ngProvider,
        ngPartTimeProvider,
        ngWorkstation,
        ngMidLevelProvider,

        // The names the licence engine uses, same numbers.
        Enterprise = ngEnterprise,
        Practice = ngPractice,
        User = ngUser,
        Provider = ngProvider,
        PartTimeProvider = ngPartTimeProvider,
        Workstation = ngWorkstation,
        MidLevelProvider = ngMidLevelProvider
    }

    /// <summary>
    /// Root of a licence description. Its two dates are DateTime, while CreatedOn, DBMSIndex and
    /// ProductIndex are strings, so any parsing of those is left to callers.
    /// </summary>
    [Serializable()]
    public class Licenses
    {
        public string AuthorizedBy { get; set; }
        public string CreatedBy { get; set; }
        public string CreatedOn { get; set; }
        public DateTime ActivationDate { get; set; }
        public DateTime ExpirationDate { get; set; }
        public string ClientName { get; set; }
        public string ServerName { get; set; }
        public string DatabaseName { get; set; }
        public string DBMSIndex { get; set; }
        public Definitions Definitions { get; set; }
        public string ProductIndex { get; set; }
    }

    /// <summary>
    /// ProductLimits is an IEnumerable, so it may be lazy or re-evaluated each time it is
    /// enumerated unless a collection is assigned.
    /// </summary>
    [Serializable()]
    public class Product
    {
        public eProduct ProductID { get; set; }
        public string ProductName { get; set; }
        public string ProductDescription { get; set; }
        public System.Collections.Generic.IEnumerable<eLimit> ProductLimits { get; set; }
        public string LicenseKey { get; set; }
        public bool Hide { get; set; }
        public bool Validated { get; set; }
        public bool ValidLicense { get; set; }
        /// <summary>
        /// Left unset, this holds the enum's zero value, ngEPM, not ngUndefined (-1). Code that
        /// tests for "no parent" must set ngUndefined explicitly.
        /// </summary>
        public eProduct ParentProduct { get; set; }
    }

    /// <summary>
    /// Unlike eLimit, this enum has a negative sentinel, and its numbers run 0 to 38 and then jump
    /// to 92. Enum.ToString on a value with several names may return any of them, so compare values
    /// rather than name strings.
    /// </summary>
    [Serializable()]
    public enum eProduct
    {
        ngUndefined = -1,
        ngEPM = 0,
        ngEMR = 1,
        ngPDA = 2,
        ngMedicalNecessity = 3,
        ngManagedCareServer = 4,
        ngPatientEducation = 5,
        ngEAS = 6,
        ngNCSConversionUtil = 7,
        ngGaldaRel = 8,
        ngChangeOfAddressUpdate = 9,
        ngCCIEdits = 10,
        ngICS = 11,
        ngBasicChartTracking = 12,
        ngAdvancedChartTracking = 13,
        ngOptik = 14,
        ngICSRemoteScanning = 15,
        ngGalraNoEMRExpress = 16,
        ngDocumentFormat = 17,
        ngDocumentImportExport = 18,
        ngTemplateEditor = 19,
        ngTemplateImportExport = 20,
        ngFaxing = 21,
        ngFormularies = 22,
        ngACPPIER = 23,
        ngRTFFileMonitor = 24,
        ngImaging = 25,
        ngRegionEditor = 26,
        ngNoteMonitor = 27,
        ngICSBarcode = 28,
        ngICSOCR = 29,
        ngVisionWeb = 30,
        ngPatientSync = 31,
        ngExternal3MEditsLevel1 = 32,
        ngDashboard = 33,
        ngAuditReportingTool = 34,
        ngNextMDRTScheduling = 35,
        ixlaTra = 36,
        ngHWPatientInstructions = 37,
        ngDashboardIportExportTool = 38,
        /// <summary>
        /// The numbers 39 to 91 are unused, so a cast from an int in that range yields a value that
        /// matches no named member; Enum.IsDefined returns false for it.
        /// </summary>
        ngFinancials = 92,
        ngClinicals = 93,
        ngRosettaHolding = 94,
        ngFileMaintenance = 95,
        NGSystemAdmin = 96,
        ngBBPManager = 97,
        ngReportSvr = 98,
        ngEDR = 99,
        ngKBMUpgradeUtility = 100,

        // The names the licence engine (LicenseHelper's product table, one slot per value) and its
        // callers use: the same numbers under the engine's names, then the products no slot holds.
        EPM = ngEPM,
        EHR = ngEMR,
        PDA = ngPDA,
        MedNec = ngMedicalNecessity,
        RTS = ngManagedCareServer,
        PatEd = ngPatientEducation,
        EAS = ngEAS,
        NCSConversionUtil = ngNCSConversionUtil,
        GaldaRel = ngGaldaRel,
        CHADDRUPD = ngChangeOfAddressUpdate,
        CCIEdits = ngCCIEdits,
        ImageControl = ngICS,
        BasicCT = ngBasicChartTracking,
        AdvancedCT = ngAdvancedChartTracking,
        Optik = ngOptik,
        ICSRS = ngICSRemoteScanning,
        EHREXPRESS = ngGalraNoEMRExpress,
        DocumentFormatting = ngDocumentFormat,
        DocumentImportExport = ngDocumentImportExport,
        TemplateEditor = ngTemplateEditor,
        TemplateImportExport = ngTemplateImportExport,
        Fax = ngFaxing,
        FORMULARY = ngFormularies,
        ACPPIER = ngACPPIER,
        RTF = ngRTFFileMonitor,
        ICSI = ngImaging,
        RegionEditor = ngRegionEditor,
        NoteMonitor = ngNoteMonitor,
        ManualBarcoding = ngICSBarcode,
        AutomatedOCR = ngICSOCR,
        VisionWeb = ngVisionWeb,
        PatientSync = ngPatientSync,
        RealTimeEdits = ngExternal3MEditsLevel1,
        DashBoard = ngDashboard,
        ART = ngAuditReportingTool,
        /// <summary>
        /// Three aliases share value 36. IxlaTra and ixlaTra differ only in letter case, so a
        /// case-insensitive Enum.Parse of either spelling gives the same value.
        /// </summary>
        Mobile = ixlaTra,
        IxlaTra = ixlaTra,
        MobileApp = ixlaTra,
        RPTSVR = ngReportSvr,
        // The workstation counts of the licence data access (program names per product).
        eEPM = ngEPM,
        eEMR = ngEMR,
        eScanning = ngICS,
        eRemoteScan = ngICSRemoteScanning,
        eOptik = ngOptik,
        /// <summary>
        /// From here the numbers 101 to 103 are new, not aliases.
        /// </summary>
        eClinical = 101,
        eActivityLog = 102,
        RCM = 103
    }

    /// <summary>
    /// One limit entry in Definitions.Limits. LimitValue is kept as a string, while
    /// CurrentCountValue is an int, so comparing them needs a conversion by the caller.
    /// </summary>
    [Serializable()]
    public class Limit
    {
        /// <summary>
        /// An unset LimitID is 0, which is ngEPMEnterprise, a real limit. An unset LimitType is 0,
        /// which is ngLimitTypeUndefined.
        /// </summary>
        public eLimit LimitID { get; set; }
        public string LimitName { get; set; }
        public string LimitDescription { get; set; }
        public string LimitShortDescription { get; set; }
        public string LimitValue { get; set; }
        public eLimitType LimitType { get; set; }
        public bool LimitUsed { get; set; }
        public int CurrentCountValue { get; set; }
        public string SQL { get; set; }
        public bool ShowIfZero { get; set; }
    }

    [Serializable()]
    public class DBMS
    {
        public string DBMSName { get; set; }
    }

    /// <summary>
    /// Groups the product, limit and DBMS arrays with a count for each.
    /// </summary>
    [Serializable()]
    public class Definitions
    {
        /// <summary>
        /// The counts are separate short properties, so assigning an array does not update its
        /// count; whoever fills this object must keep each count equal to its array's length.
        /// </summary>
        public short ProductCount { get; set; }
        public short LimitCount { get; set; }
        public short DBMSCount { get; set; }
        public Product[] Products { get; set; }
        public Limit[] Limits { get; set; }
        public DBMS[] DBMSs { get; set; }
    }

    /// <summary>
    /// Declares int explicitly, which is already the default underlying type, so the numbering 0 to
    /// 2 is the same as it would be without it.
    /// </summary>
    [Serializable()]
    public enum eValidateLoginInfoMsg : int
    {
        ngValidateLoginInfoMsgSuccess = 0,
        ngValidateLoginInfoMsgInvalidLicense = 1,
        ngValidateLoginInfoMsgInvalidLimits = 2
    }
}
