using System;

namespace GalraNo.Engine.Erx.SureScripts._4_20
{
    /// <summary>
    /// Security information
    /// </summary>
	public class SecurityEntity
    {
        /// <summary>
        /// Default cosntructor
        /// </summary>
        public SecurityEntity()
        {
            // Both IDs start empty so IsEmpty works on a fresh object. SecondaryIdentification
            // must stay non-null, because IsEmpty calls Trim on it directly.
            this.SecondaryIdentification = string.Empty;
            this.TertiaryIdentification = string.Empty;
        }

        /// <summary>
        /// Tertiary Identification
        /// </summary>
        public string TertiaryIdentification { get; set; }

        /// <summary>
        /// Secondary Identification
        /// </summary>
        public string SecondaryIdentification { get; set; }
        
        /// <summary>
        /// True if is empty
        /// </summary>
        public bool IsEmpty { get { return (string.IsNullOrEmpty(this.SecondaryIdentification.Trim()+(this.TertiaryIdentification ?? string.Empty).Trim())); } }
    }
}
