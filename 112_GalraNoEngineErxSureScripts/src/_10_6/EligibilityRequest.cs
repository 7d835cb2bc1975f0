/*
 * Bundles the patient, prescriber, organization name, an SDPI string and the routing header for an
 * eligibility request.
 */
namespace GalraNo.Engine.Erx.SureScripts._10_6
{
	public class EligibilityRequest
	{
		private erxPatient mcPatient;
		private string msOrgName;
		private Prescriber mcPrescriber;
		private string msSDPI;
		private RoutingInfo mcHeader;

		#region Public Properties
		public string SDPI
		{
			get { return msSDPI; }
			set { msSDPI = value; }
		}
		public Prescriber Prescriber
		{
			get { return mcPrescriber; }
			set { mcPrescriber = value; }
		}
		public string OrganizationName
		{
			get { return msOrgName; }
			set { msOrgName = value; }
		}
		public erxPatient Patient
		{
			get { return mcPatient; }
			set { mcPatient = value; }
		}
		public RoutingInfo Header
		{
			get { return mcHeader; }
			set { mcHeader = value; }
		}
		#endregion

		/// <summary>
		/// Every part starts non-null, and the header's mailbox types are preset to dp and spi, so
		/// a new request already carries its routing types.
		/// </summary>
		public EligibilityRequest()
		{
			mcPatient = new erxPatient();
			mcHeader = new RoutingInfo();
			mcPrescriber = new Prescriber();
			msOrgName = string.Empty;
			msSDPI = string.Empty;
			mcHeader.ToMailType = enumERxMailType.dp;
			mcHeader.FromMainType = enumERxMailType.spi;
		}

	}
}
