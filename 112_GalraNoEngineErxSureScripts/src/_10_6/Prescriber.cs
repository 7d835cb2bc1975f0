/*
 * Message-side record used both for a request's Prescriber and for its Supervisor. It is filled by
 * NewRxRequest.SetPrescriber and SetSupervisor, or returned by the refill request reader.
 */
namespace GalraNo.Engine.Erx.SureScripts._10_6
{
    public class Prescriber
    {
        public Prescriber()
        {
            ContactNumbers = new ContactNumberCollection();
            PrescriberIDs = new IdentificationCollection();
            Name = new Name();
            AgentName = new Name();
            Address = new Address();
            EmailAddress = string.Empty;
            ClinicName = string.Empty;
            SpecialtyCode = string.Empty;
            SpecialtyQualifier = string.Empty;
            // ServiceLevel starts as the text "0" rather than empty. SupervisorID and
            // RequireSpervisor are not touched by NewRxRequest's Set methods and keep these
            // defaults unless set elsewhere.
            ServiceLevel = "0";
            RequireSpervisor = false;
            SupervisorID = string.Empty;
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
