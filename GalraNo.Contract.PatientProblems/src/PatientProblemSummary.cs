using System.Collections.Generic;

namespace GalraNo.Contract.PatientProblems
{
    /// <summary>
    /// The patient's problem list. Not a marked data contract: the mobile summary derived from it
    /// is serialized as a plain type, which requires an unmarked base.
    /// </summary>
    public class PatientProblemSummary
    {
        public IEnumerable<PatientProblemRecord> PatientProblems { get; set; }
    }
}
