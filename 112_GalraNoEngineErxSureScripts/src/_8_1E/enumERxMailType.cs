namespace GalraNo.Engine.Erx.SureScripts._8_1E
{
    /// <summary>
    /// The type of the mail.  It determines the <c>From:</c> header in the mail.
    /// </summary>
    public enum enumERxMailType
    {
        spi,

        npi,

        ncpdp,

        tp,

        dp
    }
}
