/*
 * Message types starting at NewRx as 1, so 0 names nothing. ProviderUpdate resets to 30 and
 * DirectoryDownloadFullPharmacy to 50, leaving 26 to 29 and 35 to 49 unnamed.
 */
namespace GalraNo.Engine.Erx.SureScripts._4_20
{
    /// <summary>
    /// the SureScripts message type
    /// </summary>
    public enum enumSureScriptsMessageType
    {
        NewRx = 1,

        RefillResponse,

        RefillRequest,

        AddPrescriber,

        AddPrescriberLocation,

        UpdatePrescriber,

        UpdatePrescriberLocation,

        RxChangeRequest,

        RxChangeResponse,

        RxHistoryRequest,

        RxHistoryResponse,

        EligibilityRequest,

        EligibilityResponse,

        Error,

        Status,

        Verify,

        CancelRx,

        CancelRxResponse,

        RxFill,

        GetPrescriber,

        GetPrescriberResponse,

        GetPharmacy,

        GetPharmacyResponse,

        GetProvider,

        GetProviderResponse,

        /// <summary>
        /// GetProviderResponse ends at 25; numbering resumes here at 30.
        /// </summary>
        ProviderUpdate = 30,

        X12Message,

        ProviderResponse,

        DirectoryDownload,

        DirectoryDownloadResponse,

        /// <summary>
        /// Set to 50; each later member adds one, up to Unknown at 58.
        /// </summary>
        DirectoryDownloadFullPharmacy = 50,

        DirectoryDownloadNightlyPharmacy,

        AddPrescriberResponse,

        AddPrescriberLocationResponse,

        UpdatePrescriberResponse,

        UpdatePrescriberLocationResponse,

        DirectoryDownloadFullPrescriber,

        DirectoryDownloadNightlyPrescriber,

        Unknown
    }
}
