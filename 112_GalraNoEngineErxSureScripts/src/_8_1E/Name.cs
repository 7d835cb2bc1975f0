/*
 * Holds the parts of a person's name, each starting as an empty string, and formats them for
 * display as "Last, First Middle".
 */
namespace GalraNo.Engine.Erx.SureScripts._8_1E
{
    public class Name
    {
        public Name() {
            FirstName = string.Empty;
            LastName = string.Empty;
            MiddleName = string.Empty;
            SuffixName = string.Empty;
            PrefixName = string.Empty;   
        }

        #region Properties

        public string LastName { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string SuffixName { get; set; }
        public string PrefixName { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Empty when both last and first are empty, and the last name alone when only first is
        /// empty. Otherwise "Last, First", with the middle name after a space when present:
        /// Smith/John/Q gives "Smith, John Q". An empty last with first "John" gives ", John".
        /// Prefix and suffix are never included.
        /// </summary>
        public override string ToString()
        {
            string FormattedName = string.Empty;
            if (string.IsNullOrEmpty(this.LastName) && string.IsNullOrEmpty(this.FirstName))
                FormattedName = string.Empty;
            else if (!string.IsNullOrEmpty(this.LastName) && string.IsNullOrEmpty(this.FirstName))
                FormattedName = this.LastName;
            else if (string.IsNullOrEmpty(this.MiddleName))
                FormattedName = this.LastName + ", " + this.FirstName;
            else
                FormattedName = this.LastName + ", " + this.FirstName + " " + this.MiddleName;

            return FormattedName;
        }

        #endregion Methods
    }
}
