namespace GalraNo.Engine.Erx.SureScripts._4_20
{
    /// <summary>
    /// The script format type
    /// </summary>
    public enum enumSureScriptsScriptType
    {
        eXML,

        eEDI
    }
}
