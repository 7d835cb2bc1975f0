/*
 * Message types numbered from NewRx as 1, so no member has the default value 0. Explicit values
 * leave gaps at 26 to 29 and 35 to 49, so a cast from a number in a gap gives an unnamed value.
 */
namespace GalraNo.Engine.Erx.SureScripts._10_6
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
                    /// Restarts numbering at 30 after GetProviderResponse at 25; X12Message is then
                    /// 31 and DirectoryDownloadResponse 34.
                    /// </summary>
                    ProviderUpdate = 30,
 
                    X12Message,
 
            ProviderResponse,
 
        DirectoryDownload,
 
       DirectoryDownloadResponse,
 
                /// <summary>
                /// Jumps to 50, so the directory and prescriber responses after it run from 51 to
                /// 57.
                /// </summary>
                DirectoryDownloadFullPharmacy = 50,
 
                    DirectoryDownloadNightlyPharmacy,
 
                AddPrescriberResponse,
 
                    AddPrescriberLocationResponse,
 
                    UpdatePrescriberResponse,
 
                    UpdatePrescriberLocationResponse,
 
                DirectoryDownloadFullPrescriber,
 
                    DirectoryDownloadNightlyPrescriber,
 
                        /// <summary>
                        /// Implicitly 58, one past DirectoryDownloadNightlyPrescriber.
                        /// </summary>
                        Unknown
    }
}
