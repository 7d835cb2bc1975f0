namespace GalraNo.Engine.Erx.SureScripts._4_20
{
    /// <summary>
    /// The medication types in a <c>RefillRequest</c> message.
    /// </summary>
    public enum enumSureScriptsMedType
    {
        ePRESCRIBED,

        eREQUESTED
    }
}
