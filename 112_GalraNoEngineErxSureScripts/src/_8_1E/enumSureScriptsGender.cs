namespace GalraNo.Engine.Erx.SureScripts._8_1E
{
    /// <summary>
    /// The gender of a <c>PersonalInformation</c> element
    /// </summary>
    public enum enumSureScriptsGender
    {
        eMALE,

        eFEMALE,

        /// <summary>
        /// The default value 0 is eMALE, not eUNKNOWN.
        /// </summary>
        eUNKNOWN
    }
}
