/*
 * Identifier types with implicit values from eNCPDP as 0 to Unknown as 40. Any number stored from
 * this list means the same member in the other two formats, because the order matches.
 */
namespace GalraNo.Engine.Erx.SureScripts._4_20
{
    /// <summary>
    /// The type component of a <c>VendorListIdentifier</c> element
    /// </summary>
    public enum enumSureScriptsIDType
    {
        eNCPDP,

        eSPI,

        eFILE_ID,

        eSTATE_LICENSE_NUMBER,

        eMEDICARE_NUMBER,

        eMEDICAID_NUMBER,

        eDENTIST_LICENSE_NUMBER,

        eUPIN,

        ePPO_NUMBER,

        ePAYER_ID,

        eBIN_LOCATION_NUMBER,

        eDEA_NUMBER,

        ePRIOR_AUTHORIZATION,

        eHIN,

        eSECONDARY_COVERAGE,

        eNAIC_CODE,

        ePROMOTION_NUMBER,

        eSOCIAL_SECURITY,

        eNPI,

        ePROVIDER_ID,

        eCardHolderID,

        ePlanNumber,

        eGroupNumber,

        eMutuallyDefined,

        ePersonCode,

        eFormularyList,

        eCoverageListID,

        eCoPayID,

        ePersonalIDNumber,

        eFacilityNumber,

        eContractNumber,

        eElectronicDevicePin,

        eHCFA,

        eUserID,

        eFacilityNetworkNumber,

        eTIN,

        /// <summary>
        /// Distinct from eDENTIST_LICENSE_NUMBER: 36 here against 6 there.
        /// </summary>
        eDentistLicenseNumber,

        eSubmitterNumber,

        eProviderUID,

        eMEDICAL_RECORD_NUMBER,

        /// <summary>
        /// Value 40, taken from its position as the last member.
        /// </summary>
        Unknown
    }
}
