namespace GalraNo.Contract.EHR
{
    /// <summary>
    /// The session's clinical context: the chart of the patient being worked on. The session
    /// creates it on first use (Session.GetContext) and keeps it for the session's life.
    /// </summary>
    public class ClinicalContext
    {
        /// <summary>Called by the session (passing itself) when the context is first asked for.</summary>
        public ClinicalContext(object session)
        {
        }

        /// <summary>The loaded chart; null until a chart is opened.</summary>
        public GalraNo.Contract.ClinicalChart.ClinicalChart Chart { get; set; }
    }
}
