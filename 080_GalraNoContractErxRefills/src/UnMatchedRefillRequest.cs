/*
 * Pairs a person's identity and contact fields with a DetailedRefillRequest. It has no
 * DataContract attribute and appears in no IErxRefillManager operation.
 */
using System;

namespace GalraNo.Contract.ErxRefills
{
    public class UnMatchedRefillRequest
    {
        /// <summary>
        /// Every string starts empty, but Request stays null until assigned.
        /// </summary>
        public UnMatchedRefillRequest()
        {
            PersonID = Guid.Empty;
            PersonName = string.Empty;
            HomeNumber = string.Empty;
            MedicationName = string.Empty;
            Address = string.Empty;
            DateOfBirth = string.Empty;
        }

        public Guid PersonID { get; set; }
        public string PersonName { get; set; }
        public string HomeNumber { get; set; }
        public string MedicationName { get; set; }
        public string Address { get; set; }
        public string DateOfBirth { get; set; }
        public DetailedRefillRequest Request { get; set; }
        
    }
}
