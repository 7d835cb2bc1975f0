/*
 * Holds a patient's data for a message: name, address, contact numbers, IDs, eligibility, gender,
 * birth date, email and relationship. The constructor creates every nested object, sets gender to
 * unknown and the birth date to the utility default. PatientRelationship is not set, so it takes
 * the enum's first value, None.
 */
using System;
using Erx = GalraNo.Engine.Erx.SureScripts._8_1E;
using GalraNo.Contract.Erx;

namespace GalraNo.Engine.Erx.SureScripts._8_1E
{
    public class erxPatient
    {
        public erxPatient()
        {
            this.Name = new Name();
            this.Address = new Address();
            this.ContactNumbers = new ContactNumberCollection();
            this.PatientIds = new IdentificationCollection();
            this.Gender = enumSureScriptsGender.eUNKNOWN;
            this.DateOfBirth = Utility.DefaultDate();
            this.EMailAddress = string.Empty;
            this.SubscriberEligibility = new SubscriberEligibility();
        }
        public Name Name { get; set; }
        public Address Address { get; set; }
        public ContactNumberCollection ContactNumbers { get; set; }
        public IdentificationCollection PatientIds { get; set; }
        public SubscriberEligibility SubscriberEligibility { get; set; }
        public enumSureScriptsGender Gender { get; set; }
        public DateTime DateOfBirth { get; set; }
        public string EMailAddress { get; set; }

		public enum enumPatientRelationship { None, Member, Spouse, Child_Dependent, Other };
		public enumPatientRelationship PatientRelationship { get; set; }
    }
}
