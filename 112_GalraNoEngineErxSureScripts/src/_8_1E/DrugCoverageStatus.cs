/*
 * Holds coverage flags for a drug and allows at most five of them to be true at once. Each setter
 * compares the new value with the stored one and only on a change calls CountDrugCoverageStatuses
 * before storing it. The counter therefore tracks how many flags are true, and when that call
 * throws, the flag keeps its old value.
 */
using System;

namespace GalraNo.Engine.Erx.SureScripts._8_1E
{
	public class DrugCoverageStatus
	{
        #region Constructors
        public DrugCoverageStatus()
		{
            // The count starts at 0 to match all flags being false. It stays correct only because
            // every flag is changed through its setter.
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
		/// <summary>
		/// Number of flags currently true, kept between 0 and 5.
		/// </summary>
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
		/// <summary>
		/// Every flag setter follows this pattern. Skipping an assignment that changes nothing
		/// stops a repeated true from being counted twice.
		/// </summary>
		public bool StepTherapyRequired
		{
			get
			{
				return this.mbStepTherapyRequired;
			}
			set
			{
				// Example: with five flags true, clearing one brings the count to 4, and another
				// flag can then be set true.
				if (this.mbStepTherapyRequired != value)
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
				if (this.mbUnknown != value)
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
				if (this.mbDifferentialCoPay != value)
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
				if (this.mbNotReimbursed != value)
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
				if (this.mbNonFormulary != value)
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
				if (this.mbPriorAuthorizationRequired != value)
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
				if (this.mbApproved != value)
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
				if (this.mbPreferred != value)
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
				if (this.mbSupplies != value)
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
				if (this.mbCompoundDrug != value)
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
				if (this.mbDEAIFR != value)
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
				if (this.mbControlledSubstance != value)
					this.CountDrugCoverageStatuses(value);
				this.mbControlledSubstance = value;
			}
		}
		#endregion
		#region Methods

		/// <summary>
		/// Any set of true adds one and any set of false subtracts one, floored at zero. Setters
		/// call this only when the flag actually changes.
		/// </summary>
		private void CountDrugCoverageStatuses(bool Active)
		{
			// Because setters call this only on a change, a false arrives only after a true. The
			// count is therefore at least 1 here, and the zero floor does not come into play.
			if (Active == true)
                miMaxDrugCoverageStatus++;
			else
			{
                if (miMaxDrugCoverageStatus > 0)
                    miMaxDrugCoverageStatus--;
			}

			// The property setters call this before storing their field, so a sixth true
			// assignment leaves the flag unchanged and the count is put back.
			if (miMaxDrugCoverageStatus > 5)
			{
				// Only 5 can be active.
                miMaxDrugCoverageStatus--;
                // A plain Exception is thrown, so callers can catch it only by catching Exception.
                throw new Exception("Only 5 Drug Coverage Statuses can be active at a time.");
			}
		}
		#endregion
	}

}
