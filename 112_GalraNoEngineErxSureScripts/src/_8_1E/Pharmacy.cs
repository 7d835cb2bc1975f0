/*
 * Holds a pharmacy's data for a message: pharmacist and agent names, address, contact numbers,
 * identifiers, store name, email, service level, status and last update. The constructor creates
 * every nested object and collection and empties the strings, so callers such as
 * NewRxRequest.SetPharmacy can add to them directly.
 */
using System;
using GalraNo.Engine.Erx.Constants;
using Erx = GalraNo.Engine.Erx.SureScripts._8_1E;
using GalraNo.Contract.Erx;

namespace GalraNo.Engine.Erx.SureScripts._8_1E
{
    public class Pharmacy
    {
        public Pharmacy()
        {
            this.Status = string.Empty;
            this.Pharmacist = new Name();
            this.PharmacistAgent = new Name();
            this.Address = new Address();
            this.ContactNumbers = new ContactNumberCollection();
            this.PharmacyIDs = new IdentificationCollection();
            this.StoreName = string.Empty;
            this.EmailAddress = string.Empty;
            this.ServiceLevel = string.Empty;
            // Starts at Utility.DefaultDate() rather than DateTime.MinValue.
            this.LastUpdate = Utility.DefaultDate();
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
