namespace GalraNo.Engine.Erx.SureScripts._8_1E
{
    /// <summary>
    /// The medication types in a <c>RefillRequest</c> message.
    /// </summary>
    public enum enumSureScriptsMedType
    {
        ePRESCRIBED,

        eREQUESTED,

        /// <summary>
        /// eDISPENSED has no counterpart in 4.20.
        /// </summary>
        eDISPENSED
    }
}
