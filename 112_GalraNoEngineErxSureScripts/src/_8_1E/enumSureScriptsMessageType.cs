/*
 * Message types beginning at NewRx as 1, so the default 0 matches no member. Explicit resets to 30
 * and 50 leave 26 to 29 and 35 to 49 without names.
 */
namespace GalraNo.Engine.Erx.SureScripts._8_1E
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
        /// Resumes at 30 after GetProviderResponse at 25.
        /// </summary>
        ProviderUpdate = 30,

        X12Message,

        ProviderResponse,

        DirectoryDownload,

        DirectoryDownloadResponse,

        /// <summary>
        /// Jumps to 50 after DirectoryDownloadResponse at 34; Unknown becomes 58.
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
