/*
 * Extends Medication with the pharmacy and prescriber involved, both created empty in the
 * constructor so neither starts null.
 */
namespace GalraNo.Engine.Erx.SureScripts._10_6
{
	public class DispensedMedication : Medication
	{
		private Prescriber mcPrescriber;
		private Pharmacy mcPharmacy;

		public Pharmacy Pharmacy
		{
			get { return mcPharmacy; }
			set { mcPharmacy = value; }
		}
		public Prescriber Prescriber
		{
			get { return mcPrescriber; }
			set { mcPrescriber = value; }
		}

		public DispensedMedication()
		{
			mcPrescriber = new Prescriber();
			mcPharmacy = new Pharmacy();
		}
	}
}
