/*
 * Gathers a patient's demographics: name, address, contact numbers, identifiers, eligibility,
 * gender, birth date and email.
 */
using System;

namespace GalraNo.Engine.Erx.SureScripts._4_20
{
    /// <summary>
    /// Summary description for Patient.
    /// </summary>
    public class erxPatient
    {
        /// <summary>
        /// Creates every nested object and collection up front, so callers can add contact numbers
        /// or IDs at once. Gender starts unknown, and the birth date starts at
        /// Utility.DefaultDate().
        /// </summary>
        public  erxPatient()
		{
            this.Name =  new  Name();
            this.Address = new  Address();
            ContactNumbers = new ContactNumberCollection();
            PatientIds = new IdentificationCollection();
            Gender = enumSureScriptsGender.eUNKNOWN;
            DateOfBirth = Utility.DefaultDate();
            EMailAddress = string.Empty;
            SubscriberEligibility = new SubscriberEligibility();
        }
        public  Name Name { get; set; }
        public  Address Address { get; set; }
        public  ContactNumberCollection ContactNumbers { get; set; }
        public IdentificationCollection PatientIds { get; set; }
        public SubscriberEligibility SubscriberEligibility { get; set; }
        public enumSureScriptsGender Gender { get; set; }
        public DateTime DateOfBirth { get; set; }
        public string EMailAddress { get; set; }
    }
}
