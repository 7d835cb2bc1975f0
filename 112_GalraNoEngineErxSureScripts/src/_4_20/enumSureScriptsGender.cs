namespace GalraNo.Engine.Erx.SureScripts._4_20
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
