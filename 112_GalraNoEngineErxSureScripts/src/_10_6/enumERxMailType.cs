namespace GalraNo.Engine.Erx.SureScripts._10_6
{
    /// <summary>
    /// The type of the mail.  It determines the <c>From:</c> header in the mail.
    /// </summary>
    public enum enumERxMailType
    {
        /// <summary>
        /// Lower-case names are used as they stand. The comment above ties them to the From:
        /// header.
        /// </summary>
        spi,

        npi,

        ncpdp,

        tp,

        dp
    }
}
