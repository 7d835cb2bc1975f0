namespace GalraNo.Engine.Erx.SureScripts._10_6
{
    /// <summary>
    /// The gender of a <c>PersonalInformation</c> element
    /// </summary>
    public enum enumSureScriptsGender
    {
        eMALE,
  
         eFEMALE,
  
         /// <summary>
         /// eUNKNOWN is the last value. The default is eMALE (0), not eUNKNOWN.
         /// </summary>
         eUNKNOWN
    }
}
