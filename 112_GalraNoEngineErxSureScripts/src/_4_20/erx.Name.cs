/*
 * Holds the parts of a person's name and formats them as "Last, First Middle" in ToString;
 * PrefixName and SuffixName are stored but not used there.
 */
namespace GalraNo.Engine.Erx.SureScripts._4_20
{
    /// <summary>
    /// Summary description for Name.
    /// </summary>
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
        public string LastName { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string SuffixName { get; set; }
        public string PrefixName { get; set; }

        public override string ToString()
        {
            string name = string.Empty;

            // If both last and first names are empty, the result is empty. A last name alone gives
            // just the last name. Otherwise an empty last name with first name F gives ", F", and
            // a middle name is appended after a space.
            if (string.IsNullOrEmpty(LastName) && string.IsNullOrEmpty(FirstName))
                name= string.Empty;
            else if (!string.IsNullOrEmpty(LastName) && string.IsNullOrEmpty(FirstName))
                name= this.LastName;
            else if (string.IsNullOrEmpty(this.MiddleName))
                name= this.LastName + ", " + this.FirstName;
            else
                name = this.LastName + ", " + this.FirstName + " " + this.MiddleName;

            return name;
        }
    }
}
