namespace GalraNo.Engine.Erx.SureScripts._8_1E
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
