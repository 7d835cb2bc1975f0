using System;

namespace GalraNo.Engine.Erx.SureScripts._10_6
{
    /// <summary>
    /// Coverage flags, with a running count of how many are active that is capped at five.
    /// </summary>
    public class DrugCoverageStatus
    {
        #region Private Variables
        int miMaxDrugCoverageStatus;
        bool mbControlledSubstance;
        bool mbDEAIFR;
        bool mbCompoundDrug;
        bool mbSupplies;
        bool mbPreferred;
        bool mbApproved;
        bool mbPriorAuthorizationRequired;
        bool mbNonFormulary;
        bool mbNotReimbursed;
        bool mbDifferentialCoPay;
        bool mbUnknown;
        bool mbStepTherapyRequired;
        #endregion

        #region Public Properties
        public bool StepTherapyRequired
        {
            get { return mbStepTherapyRequired; }
            set
            {
                CountDrugCoverageStatuses(value);
                mbStepTherapyRequired = value;
            }
        }
        public bool Unknown
        {
            get { return mbUnknown; }
            set
            {
                CountDrugCoverageStatuses(value);
                mbUnknown = value;
            }
        }
        public bool DifferentialCoPay
        {
            get { return mbDifferentialCoPay; }
            set
            {
                CountDrugCoverageStatuses(value);
                mbDifferentialCoPay = value;
            }
        }
        public bool NotReimbursed
        {
            get { return mbNotReimbursed; }
            set
            {
                CountDrugCoverageStatuses(value);
                mbNotReimbursed = value;
            }
        }
        public bool NonFormulary
        {
            get { return mbNonFormulary; }
            set
            {
                CountDrugCoverageStatuses(value);
                mbNonFormulary = value;
            }
        }
        public bool PriorAuthorizationRequired
        {
            get { return mbPriorAuthorizationRequired; }
            set
            {
                CountDrugCoverageStatuses(value);
                mbPriorAuthorizationRequired = value;
            }
        }
        public bool Approved
        {
            get { return mbApproved; }
            set
            {
                CountDrugCoverageStatuses(value);
                mbApproved = value;
            }
        }
        public bool Preferred
        {
            get { return mbPreferred; }
            set
            {
                CountDrugCoverageStatuses(value);
                mbPreferred = value;
            }
        }
        public bool Supplies
        {
            get { return mbSupplies; }
            set
            {
                CountDrugCoverageStatuses(value);
                mbSupplies = value;
            }
        }
        public bool CompoundDrug
        {
            get { return mbCompoundDrug; }
            set
            {
                CountDrugCoverageStatuses(value);
                mbCompoundDrug = value;
            }
        }
        public bool DEAIFR
        {
            get { return mbDEAIFR; }
            set
            {
                CountDrugCoverageStatuses(value);
                mbDEAIFR = value;
            }
        }
        public bool ControlledSubstance
        {
            get { return mbControlledSubstance; }
            set
            {
                CountDrugCoverageStatuses(value);
                mbControlledSubstance = value;
            }
        }

        #endregion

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

        /// <summary>
        /// Setting a flag to true adds one and setting it to false subtracts one, never going below
        /// zero. The count does not track whether the flag actually changed.
        /// </summary>
        private void CountDrugCoverageStatuses(bool Active)
        {
            if (Active)
                miMaxDrugCoverageStatus++;
            else
                if (miMaxDrugCoverageStatus > 0)
                    miMaxDrugCoverageStatus--;

            // This runs before the caller stores the new flag value, so the flag that would make a
            // sixth active one is not stored.
            if (miMaxDrugCoverageStatus > 5)
                throw new Exception("Only 5 Drug Coverage Statuses can be active at a time.");
        }

    }
}
