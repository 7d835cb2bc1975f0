/*
 * Message-side patient record with name, address, contacts, IDs, eligibility, gender and birth
 * date, filled by NewRxRequest.SetPatient or returned by the refill request reader.
 */
namespace GalraNo.Engine.Erx.SureScripts._10_6
{
    using System;
    
    public class erxPatient
    {
        public erxPatient()
        {
            Name = new Name();
            Address = new Address();
            ContactNumbers = new ContactNumberCollection();
            PatientIds = new IdentificationCollection();
            // Gender stays eUNKNOWN unless SetPatient sees a sex of "M" or "F".
            Gender = enumSureScriptsGender.eUNKNOWN;
            DateOfBirth = Utility.DefaultDate();
            EMailAddress = string.Empty;
            SubscriberEligibility = new SubscriberEligibility();
        }
        public Name Name{get;set;}
        public Address Address{get;set;}
        public ContactNumberCollection ContactNumbers{get;set;}
        public IdentificationCollection PatientIds{get;set;}
        public SubscriberEligibility SubscriberEligibility{get;set;}
        public enumSureScriptsGender Gender{get;set;}
        public DateTime DateOfBirth{get;set;}
        public string EMailAddress{get;set;}
        /// <summary>
        /// PatientRelationship is not set in the constructor, so it starts at None, the enum's zero
        /// value.
        /// </summary>
        public enumPatientRelationship PatientRelationship { get; set; }
        public enum enumPatientRelationship
        {
            None = 0,
            Member = 1,
            Spouse = 2,
            Child_Dependent = 3,
            Other = 4
        }

    }
}
