using System;

namespace GalraNo.Engine.Erx.SureScripts._8_1E
{
	/// <summary>
	/// Boolean coverage flags kept under a running limit. A limit of five set to true is enforced
	/// at assignment time, not by counting the fields.
	/// </summary>
	public class DrugCoverageStatus
	{
        #region Constructors
        public DrugCoverageStatus()
		{
            miMaxDrugCoverageStatus = 0;
            mbControlledSubstance = false;
			mbDEAIFR = false;
			mbCompoundDrug = false;
			mbSupplies = false;
			mbPreferred = false;
			mbApproved = false;
			mbPriorAuthorizationRequired = false;
			mbNonFormulary = false;
			mbNotReimbursed = false;
			mbDifferentialCoPay = false;
			mbUnknown = false;
			mbStepTherapyRequired = false;
		}
		#endregion

		#region Member Variables
		private int miMaxDrugCoverageStatus;
		private bool mbControlledSubstance;
		private bool mbDEAIFR;
		private bool mbCompoundDrug;
		private bool mbSupplies;
		private bool mbPreferred;
		private bool mbApproved;
		private bool mbPriorAuthorizationRequired;
		private bool mbNonFormulary;
		private bool mbNotReimbursed;
		private bool mbDifferentialCoPay;
		private bool mbUnknown;
		private bool mbStepTherapyRequired;
		#endregion

		#region Properties
		public bool StepTherapyRequired
		{
			get
			{
				return this.mbStepTherapyRequired;
			}
			set
			{
				this.CountDrugCoverageStatuses(value);
				this.mbStepTherapyRequired = value;
			}
		}

		public bool Unknown
		{
			get
			{
				return this.mbUnknown;
			}
			set
			{
				this.CountDrugCoverageStatuses(value);
				this.mbUnknown = value;
			}
		}

		public bool DifferentialCoPay
		{
			get
			{
				return this.mbDifferentialCoPay;
			}
			set
			{
				this.CountDrugCoverageStatuses(value);
				this.mbDifferentialCoPay = value;
			}
		}

		public bool NotReimbursed
		{
			get
			{
				return this.mbNotReimbursed;
			}
			set
			{
				this.CountDrugCoverageStatuses(value);
				this.mbNotReimbursed = value;
			}
		}

		public bool NonFormulary
		{
			get
			{
				return this.mbNonFormulary;
			}
			set
			{
				this.CountDrugCoverageStatuses(value);
				this.mbNonFormulary = value;
			}
		}

		public bool PriorAuthorizationRequired
		{
			get
			{
				return this.mbPriorAuthorizationRequired;
			}
			set
			{
				this.CountDrugCoverageStatuses(value);
				this.mbPriorAuthorizationRequired = value;
			}
		}

		public bool Approved
		{
			get
			{
				return this.mbApproved;
			}
			set
			{
				this.CountDrugCoverageStatuses(value);
				this.mbApproved = value;
			}
		}

		public bool Preferred
		{
			get
			{
				return this.mbPreferred;
			}
			set
			{
				this.CountDrugCoverageStatuses(value);
				this.mbPreferred = value;
			}
		}

		public bool Supplies
		{
			get
			{
				return this.mbSupplies;
			}
			set
			{
				this.CountDrugCoverageStatuses(value);
				this.mbSupplies = value;
			}
		}

		public bool CompoundDrug
		{
			get
			{
				return this.mbCompoundDrug;
			}
			set
			{
				this.CountDrugCoverageStatuses(value);
				this.mbCompoundDrug = value;
			}
		}

		public bool DEAIFR
		{
			get
			{
				return this.mbDEAIFR;
			}
			set
			{
				this.CountDrugCoverageStatuses(value);
				this.mbDEAIFR = value;
			}
		}

		public bool ControlledSubstance
		{
			get
			{
				return this.mbControlledSubstance;
			}
			set
			{
				this.CountDrugCoverageStatuses(value);
				this.mbControlledSubstance = value;
			}
		}
		#endregion
		#region Methods

		/// <summary>
		/// Any set of true adds one and any set of false subtracts one, floored at zero. Setting
		/// the same flag true twice counts twice, so five true assignments of one flag plus one
		/// more of any flag throws. Setting a flag already false to false still lowers the count.
		/// </summary>
		private void CountDrugCoverageStatuses(bool Active)
		{
			if (Active == true)
                miMaxDrugCoverageStatus++;
			else
			{
                if (miMaxDrugCoverageStatus > 0)
                    miMaxDrugCoverageStatus--;
			}

			// The counter is changed before the throw and the property setters call this before
			// storing their field. A sixth true assignment leaves the flag unchanged but the count
			// at six, so every later true assignment also throws until some false assignment
			// lowers it.
			if (miMaxDrugCoverageStatus > 5)
			{
				// Only 5 can be active.
                throw new Exception("Only 5 Drug Coverage Statuses can be active at a time.");
			}
		}
		#endregion
	}

}
