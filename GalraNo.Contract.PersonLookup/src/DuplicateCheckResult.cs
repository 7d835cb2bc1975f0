using System.Runtime.Serialization;

namespace GalraNo.Contract.PersonLookup
{
    /// <summary>
    /// A stored person the duplicate check matched; the client shows these before adding anyway.
    /// </summary>
    [DataContract(Name = "DuplicateCheckResult", Namespace = "GalraNo.Contract.PersonLookup")]
    public class DuplicateCheckResult : LookupResult
    {
    }
}
