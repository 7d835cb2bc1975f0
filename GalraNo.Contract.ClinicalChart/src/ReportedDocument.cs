namespace GalraNo.Contract.ClinicalChart
{
    /// <summary>
    /// A document or image a lab reports with its results. The result interface files it as an
    /// observation with one of these observation ids, so result lists leave such rows out.
    /// </summary>
    public static class ReportedDocument
    {
        /// <summary>
        /// The observation id of a reported document.
        /// </summary>
        public const string DocumentObsID = "DOCUMENT";

        /// <summary>
        /// The observation id of a reported image.
        /// </summary>
        public const string ImageObsID = "IMAGE";
    }
}
