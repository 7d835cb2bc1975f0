namespace GalraNo.Engine.Erx.SureScripts._8_1E
{
    /// <summary>
    /// The email types used in an <c>Identification.EmailInformation</c>.
    /// </summary>
    public enum enumSureScriptsEMType
    {
        ePRIMARY,

        eSECONDARY
    }
}
