/*
 * Gathers what an eligibility request needs: the patient, the prescriber, an organization name, an
 * SDPI string and a routing header. The constructor gives every member an empty object or string
 * and sets the header's mail types to dp for the recipient and spi for the sender. A new request
 * therefore already carries its routing direction.
 */
using GalraNo.Erx.Objects;

namespace GalraNo.Engine.Erx.SureScripts._8_1E
{
    /// <summary>
    /// Encapsulates the information needed for an eligibility request
    /// </summary>
    public class EligibilityRequest
    {
        // private member variables
        private erxPatient mcPatient;
        private string msOrgName;
        private Prescriber mcPrescriber;
        private string msSDPI;
        private RoutingInfo mcHeader;

        public string SDPI
        {
            get
            {
                return this.msSDPI;
            }
            set
            {
                this.msSDPI = value;
            }
        }

        public Prescriber Prescriber
        {
            get
            {
                return this.mcPrescriber;
            }
            set
            {
                this.mcPrescriber = value;
            }
        }

        public string OrganizationName
        {
            get
            {
                return this.msOrgName;
            }
            set
            {
                this.msOrgName = value;
            }
        }

        public erxPatient Patient
        {
            get
            {
                return this.mcPatient;
            }
            set
            {
                this.mcPatient = value;
            }
        }

        public RoutingInfo Header
        {
            get
            {
                return this.mcHeader;
            }
            set
            {
                this.mcHeader = value;
            }
        }
        
        public EligibilityRequest()
        {
            this.mcPatient = new erxPatient();
            this.mcHeader = new RoutingInfo();
            this.mcPrescriber = new Prescriber();
            this.msOrgName = string.Empty;
            this.msSDPI = string.Empty;
            // ToMailType and FromMainType are RoutingInfo's own property names. Assigning a new
            // RoutingInfo to Header later discards these two settings.
            mcHeader.ToMailType = enumERxMailType.dp;
            mcHeader.FromMainType = enumERxMailType.spi;
        }
    }
}
