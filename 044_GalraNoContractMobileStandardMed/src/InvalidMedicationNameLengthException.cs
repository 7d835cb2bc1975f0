/*
 * Exception whose fixed message says a search expression must be at least three characters long.
 */
using System;

namespace GalraNo.Contract.Mobile.StandardMedicationSearch
{
    public class InvalidMedicationNameLengthException : Exception
    {
        public InvalidMedicationNameLengthException() : base("Invalid length for search expression. Must be at least 3 characters.")
        {
        }
    }
}
