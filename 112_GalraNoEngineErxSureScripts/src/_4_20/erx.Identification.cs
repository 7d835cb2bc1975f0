/*
 * Pairs an identifier value with its type, and IDTypeString turns the type into a fixed PascalCase
 * text name. The text is computed by a switch on every read, so changing IdType changes
 * IDTypeString at once, with no other state to update. Most names spell out the enum member in
 * PascalCase, a few differ from the member name, and any type without a case yields "??".
 */
using System;

namespace GalraNo.Engine.Erx.SureScripts._4_20
{
    /// <summary>
    /// Summary description for Identification.
    /// </summary>
    public class Identification
    {
        /// <summary>
        /// A default instance has an empty Id and type Unknown. Unknown has no case below, so its
        /// IDTypeString is "??".
        /// </summary>
        public Identification()
        {
            Id = String.Empty;
            IdType = enumSureScriptsIDType.Unknown;
        }
        /// <summary>
        /// Stores both values unchecked. For example, new Identification("123",
        /// enumSureScriptsIDType.eNPI) reads back IDTypeString "NPI".
        /// </summary>
        public Identification(string id, enumSureScriptsIDType type)
        {
            Id = id;
            IdType = type;
        }
        /// <summary>
        /// Recomputed from IdType on each get. There is no setter, so the text changes only when
        /// IdType is set.
        /// </summary>
        public string IDTypeString
        {
            get
            {
                string Str = string.Empty;
                switch (IdType)
                {
                    // Upper-case, underscore-separated members are rebuilt in PascalCase with
                    // acronyms kept whole. For example, eBIN_LOCATION_NUMBER becomes
                    // "BINLocationNumber" and eDEA_NUMBER becomes "DEANumber".
                    case enumSureScriptsIDType.eBIN_LOCATION_NUMBER:
                        Str = "BINLocationNumber";
                        break;
                    case enumSureScriptsIDType.eDEA_NUMBER:
                        Str = "DEANumber";
                        break;
                    case enumSureScriptsIDType.eDENTIST_LICENSE_NUMBER:
                        Str = "DentistLicenseNumber";
                        break;
                    case enumSureScriptsIDType.eFILE_ID:
                        Str = "FileID";
                        break;
                    case enumSureScriptsIDType.eHIN:
                        Str = "HIN";
                        break;
                    case enumSureScriptsIDType.eMEDICAID_NUMBER:
                        Str = "MedicaidNumber";
                        break;
                    case enumSureScriptsIDType.eMEDICARE_NUMBER:
                        Str = "MedicareNumber";
                        break;
                    case enumSureScriptsIDType.eNAIC_CODE:
                        Str = "NAICCode";
                        break;
                    // In this case the text adds to the member name: eNCPDP gives "NCPDPID", not
                    // "NCPDP".
                    case enumSureScriptsIDType.eNCPDP:
                        Str = "NCPDPID";
                        break;
                    case enumSureScriptsIDType.eNPI:
                        Str = "NPI";
                        break;
                    case enumSureScriptsIDType.ePAYER_ID:
                        Str = "PayerID";
                        break;
                    case enumSureScriptsIDType.ePPO_NUMBER:
                        Str = "PPONumber";
                        break;
                    case enumSureScriptsIDType.ePRIOR_AUTHORIZATION:
                        Str = "PriorAuthorization";
                        break;
                    case enumSureScriptsIDType.ePROMOTION_NUMBER:
                        Str = "PromotionNumber";
                        break;
                    case enumSureScriptsIDType.eSECONDARY_COVERAGE:
                        Str = "SecondaryCoverage";
                        break;
                    case enumSureScriptsIDType.eSOCIAL_SECURITY:
                        Str = "SocialSecurity";
                        break;
                    case enumSureScriptsIDType.eSPI:
                        Str = "SPI";
                        break;
                    case enumSureScriptsIDType.eSTATE_LICENSE_NUMBER:
                        Str = "StateLicenseNumber";
                        break;
                    case enumSureScriptsIDType.eUPIN:
                        Str = "UPIN";
                        break;
                    // From here through eProviderUID the members are already PascalCase, so the
                    // text is the member name without its leading e.
                    case enumSureScriptsIDType.ePlanNumber:
                        Str = "PlanNumber";
                        break;
                    case enumSureScriptsIDType.eGroupNumber:
                        Str = "GroupNumber";
                        break;
                    case enumSureScriptsIDType.eCardHolderID:
                        Str = "CardHolderID";
                        break;
                    case enumSureScriptsIDType.eMutuallyDefined:
                        Str = "MutuallyDefined";
                        break;
                    case enumSureScriptsIDType.ePersonCode:
                        Str = "PersonCode";
                        break;
                    case enumSureScriptsIDType.eFormularyList:
                        Str = "FormularyList";
                        break;
                    case enumSureScriptsIDType.eCoverageListID:
                        Str = "CoverageListID";
                        break;
                    case enumSureScriptsIDType.eCoPayID:
                        Str = "CoPayID";
                        break;
                    case enumSureScriptsIDType.ePersonalIDNumber:
                        Str = "PersonalIDNumber";
                        break;
                    case enumSureScriptsIDType.eFacilityNumber:
                        Str = "FacilityNumber";
                        break;
                    case enumSureScriptsIDType.eContractNumber:
                        Str = "ContractNumber";
                        break;
                    case enumSureScriptsIDType.eElectronicDevicePin:
                        Str = "ElectronicDevicePin";
                        break;
                    case enumSureScriptsIDType.eHCFA:
                        Str = "HCFA";
                        break;
                    case enumSureScriptsIDType.eUserID:
                        Str = "UserID";
                        break;
                    case enumSureScriptsIDType.eFacilityNetworkNumber:
                        Str = "FacilityNetworkNumber";
                        break;
                    case enumSureScriptsIDType.eTIN:
                        Str = "TIN";
                        break;
                    case enumSureScriptsIDType.eSubmitterNumber:
                        Str = "SubmitterNumber";
                        break;
                    case enumSureScriptsIDType.eProviderUID:
                        Str = "ProviderUID";
                        break;
                    // This member is upper case again and is rebuilt as "MedicalRecordNumber",
                    // like the cases near the top.
                    case enumSureScriptsIDType.eMEDICAL_RECORD_NUMBER:
                        Str = "MedicalRecordNumber";
                        break;
                    // Unknown, and any enum value that has no case here, returns "??". A new
                    // identifier type needs its own case to get a real name.
                    default:
                        Str = "??";
                        break;
                }
                return Str;
            }
        }
        /// <summary>
        /// Holds the identifier value as free text; nothing here checks its format or that it fits
        /// IdType.
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// Drives IDTypeString. An integer cast to the enum that matches no defined member falls to
        /// the "??" case.
        /// </summary>
        public enumSureScriptsIDType IdType { get; set; }
    }
}
