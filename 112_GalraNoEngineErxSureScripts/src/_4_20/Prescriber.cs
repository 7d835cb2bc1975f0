namespace GalraNo.Engine.Erx.SureScripts._4_20
{
    /// <summary>
    /// Prescriber Information
    /// </summary>
	public class Prescriber
    {
        /// <summary>
        /// Default Constructor
        /// </summary>
        public Prescriber()
        {
            // Every reference member starts non-null so callers can set fields such as
            // Name.FirstName or add IDs without creating the parts first.
            this.ContactNumbers = new ContactNumberCollection();
            this.PrescriberIDs = new IdentificationCollection();
            this.Name = new Name();
            this.AgentName = new Name();
            this.Address = new Address();
            // Text fields start empty rather than null, so a prescriber that nobody filled still
            // has string values in every text field.
            this.EmailAddress = string.Empty;
            this.ClinicName = string.Empty;
            this.SpecialtyCode = string.Empty;
            this.SpecialtyQualifier = string.Empty;
            // ServiceLevel is kept as text and starts as "0", not empty.
            this.ServiceLevel = "0";
            // Supervisor is not required by default; callers turn this on when a supervising
            // prescriber must be attached.
            this.RequireSpervisor = false;
            this.SupervisorID = string.Empty;
        }

        /// <summary>
        /// Name: Person name information
        /// </summary>
        public Name Name { get; set; }

        /// <summary>
        /// Agent name information
        /// </summary>
        public Name AgentName { get; set; }

        /// <summary>
        /// Address information
        /// </summary>
        public Address Address { get; set; }

        /// <summary>
        /// Contact numbers
        /// </summary>
        public ContactNumberCollection ContactNumbers { get; set; }

        /// <summary>
        /// Prescriber Identification
        /// </summary>
        public IdentificationCollection PrescriberIDs{get; set;}

        /// <summary>
        /// Email Address
        /// </summary>
        public string EmailAddress { get; set; }

        /// <summary>
        /// Name of the clinic
        /// </summary>
        public string ClinicName { get; set; }

        /// <summary>
        /// Physician specialty
        /// </summary>
        public string SpecialtyCode { get; set; }

        /// <summary>
        /// The coding approach used for the specialty code
        /// </summary>
        public string SpecialtyQualifier { get; set; }

        /// <summary>
        /// ServiceLevel
        /// </summary>
        public string ServiceLevel { get; set; }

        /// <summary>
        /// Supervisor ID
        /// </summary>
        public string SupervisorID { get; set; }

        /// <summary>
        /// Require supervisor signature
        /// </summary>
        public bool RequireSpervisor { get; set; }
    }
}
