namespace GalraNo.Engine.Erx.SureScripts._4_20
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
