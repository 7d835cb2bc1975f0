namespace GalraNo.Engine.Erx.SureScripts._10_6
{
    /// <summary>
    /// The script format type
    /// </summary>
    public enum enumSureScriptsScriptType
    {
        /// <summary>
        /// The default value 0 is eXML.
        /// </summary>
        eXML,
 
        eEDI
    }
}
