namespace GalraNo.iFX.Contract
{
    /// <summary>
    /// Constants shared by the data and service contracts.
    /// </summary>
    public static class Constant
    {
        /// <summary>Base XML namespace of the data contracts; contracts append their area ("Mobile.ClinicalChart").</summary>
        public const string DefaultNamespace = "http://www.galrano.example/";
    }
}
