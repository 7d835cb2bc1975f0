/*
 * Describes a pharmacy: pharmacist and agent names, address, contact numbers, identifiers, store
 * name, email, service level, status and last-update time.
 */
using System;


namespace GalraNo.Engine.Erx.SureScripts._4_20
{
    /// <summary>
    /// Summary description for Pharmacy.
    /// </summary>
    public class Pharmacy
    {
        /// <summary>
        /// Pharmacist and PharmacistAgent get separate Name instances, so editing one does not
        /// change the other. Every string starts empty, and LastUpdate starts at
        /// Utility.DefaultDate().
        /// </summary>
        public Pharmacy()
        {
            Pharmacist = new Name();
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
        public string Status { get; set; }
        public Name Pharmacist { get; set; }
        public Name PharmacistAgent { get; set; }
        public Address Address { get; set; }
        public ContactNumberCollection ContactNumbers { get; set; }
        public IdentificationCollection PharmacyIDs { get; set; }
        public string EmailAddress { get; set; }
        public string StoreName { get; set; }
        public string ServiceLevel { get; set; }
        public DateTime LastUpdate { get; set; }
    }
}
