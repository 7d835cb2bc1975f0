/*
 * Message-side pharmacy record holding pharmacist names, address, contact numbers and identifiers.
 * Every member is initialized, so mapping code such as NewRxRequest.SetPharmacy can write into it
 * directly.
 */
namespace GalraNo.Engine.Erx.SureScripts._10_6
{
    using System;
    
    public class Pharmacy
    {
        public Pharmacy()
        {
            Pharmacist = new Name();
            // PharmacistAgent, EmailAddress, ServiceLevel and Status are not filled by SetPharmacy
            // and keep these empty defaults.
            PharmacistAgent = new Name();
            Address = new Address();
            ContactNumbers = new ContactNumberCollection();
            PharmacyIDs = new IdentificationCollection();
            StoreName = string.Empty;
            EmailAddress = string.Empty;
            ServiceLevel = string.Empty;
            Status = string.Empty;
            LastUpdate = Utility.DefaultDate();
        }
        public string Status {get; set;}  
        public Name Pharmacist {get;set;}
        public Name PharmacistAgent {get;set;}
        public Address Address{get;set;}
        public ContactNumberCollection ContactNumbers {get;set;}
        public IdentificationCollection PharmacyIDs{get;set;}
        public string EmailAddress {get;set;}
        public string StoreName {get;set;}
        public string ServiceLevel{get;set;}
        public DateTime LastUpdate{get;set;}
    }
}
