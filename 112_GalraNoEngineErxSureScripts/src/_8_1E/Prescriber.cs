/*
 * Holds a prescriber's data for a message: name, agent name, address, contact numbers,
 * identifiers, email, clinic, specialty, service level and supervisor fields. NewRxRequest uses
 * this same type for both its prescriber and its supervisor. The constructor builds every nested
 * object so the Set methods can fill them in place.
 */
using GalraNo.Engine.Erx.Constants;
using Erx = GalraNo.Engine.Erx.SureScripts._8_1E;
using GalraNo.Contract.Erx;
using DADA = GalraNo.DataAccess.ApplicationInfo;

namespace GalraNo.Engine.Erx.SureScripts._8_1E
{
    public class Prescriber
    {
        public Prescriber()
        {
            this.ContactNumbers = new ContactNumberCollection();
            this.PrescriberIDs = new IdentificationCollection();
            this.Name = new Name();
            this.AgentName = new Name();
            this.Address = new Address();
            this.EmailAddress = string.Empty;
            this.ClinicName = string.Empty;
            this.SpecialtyCode = string.Empty;
            this.SpecialtyQualifier = string.Empty;
            // Service level starts as "0", while the other strings start empty.
            this.ServiceLevel = "0";
            this.RequireSpervisor = false;
            this.SupervisorID = string.Empty;
        }
        public Name Name { get; set; }
        public Name AgentName { get; set; }
        public Address Address { get; set; }
        public ContactNumberCollection ContactNumbers { get; set; }
        public IdentificationCollection PrescriberIDs { get; set; }
        public string EmailAddress { get; set; }
        public string ClinicName { get; set; }
        public string SpecialtyCode { get; set; }
        public string SpecialtyQualifier { get; set; }
        public string ServiceLevel { get; set; }
        public string SupervisorID { get; set; }
        public bool RequireSpervisor { get; set; }   
    }
}
