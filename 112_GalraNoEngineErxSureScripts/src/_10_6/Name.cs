/*
 * Holds a person's name parts and formats them as "Last, First Middle". The constructor sets every
 * part to an empty string, so callers can read them without null checks.
 */
namespace GalraNo.Engine.Erx.SureScripts._10_6
{
    public class Name
    {
        public Name()
        {
            FirstName = string.Empty;
            LastName = string.Empty;
            MiddleName = string.Empty;
            SuffixName = string.Empty;
            PrefixName = string.Empty;
        }
        public string LastName{get;set;}
        public string FirstName {get;set;}
        public string MiddleName {get;set;}
        public string SuffixName {get;set;}
        public string PrefixName {get;set;}
        /// <summary>
        /// Prefix and suffix never appear in the output. For example, Last "Doe", First "John" and
        /// Middle "Q" give "Doe, John Q", and a last name alone gives just "Doe".
        /// </summary>
        public override string ToString()
        {
            string sValue=string.Empty;
            if(string.IsNullOrEmpty(LastName) && string.IsNullOrEmpty(FirstName))
            {
                sValue = string.Empty;
            }
            else if(!string.IsNullOrEmpty(LastName) && string.IsNullOrEmpty(FirstName))
            {
                sValue = LastName;
            }
            else if (string.IsNullOrEmpty(MiddleName))
            {
                sValue = LastName + ", " + FirstName;
            }
            else
            {
                sValue = LastName + ", " + FirstName + " " + MiddleName;
            }
            return sValue;
        }
    }
}
