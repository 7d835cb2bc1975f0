namespace GalraNo.Engine.Erx.SureScripts._10_6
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
