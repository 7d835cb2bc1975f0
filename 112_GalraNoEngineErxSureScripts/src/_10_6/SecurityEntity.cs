/*
 * Carries two identification strings, both starting empty, and reports through IsEmpty whether
 * neither holds visible text.
 */
using System;

namespace GalraNo.Engine.Erx.SureScripts._10_6
{
    public class SecurityEntity
    {
        public SecurityEntity()
        {
            SecondaryIdentification = string.Empty;
            TertiaryIdentification = string.Empty;
        }
        public string TertiaryIdentification { get; set; }
        public string SecondaryIdentification { get; set; }

        public bool IsEmpty
        {
            get
            {
                // A null Tertiary counts as empty. Both values are trimmed and joined, so spaces
                // in one and an empty string in the other still give true.
                return string.IsNullOrEmpty(SecondaryIdentification.Trim() + (TertiaryIdentification ?? string.Empty).Trim());
            }
        }
    }
}
