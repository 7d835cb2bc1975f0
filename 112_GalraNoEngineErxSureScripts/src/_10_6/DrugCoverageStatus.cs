/*
 * Holds twelve yes/no coverage flags for a drug and keeps a running count of how many are set,
 * allowing at most five at once. Every setter compares the new value with its field and calls
 * CountDrugCoverageStatuses only when the value changes, before storing it. That method raises or
 * lowers the count and throws once the count would pass five. Because the throw comes before the
 * setter's assignment, the rejected flag keeps its old value.
 */
using System;

namespace GalraNo.Engine.Erx.SureScripts._10_6
{
    public class DrugCoverageStatus
    {
        #region Private Variables
        /// <summary>
        /// Number of flags currently true; it stays between 0 and 5 as long as flags change only
        /// through the setters.
        /// </summary>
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
            // The equality check matters: assigning a flag the value it already has must leave the
            // count alone, or repeated true assignments would use up the limit of five.
            set
            {
                if (mbStepTherapyRequired != value)
                    CountDrugCoverageStatuses(value);
                mbStepTherapyRequired = value;
            }
        }
        public bool Unknown
        {
            get { return mbUnknown; }
            set
            {
                if (mbUnknown != value)
                    CountDrugCoverageStatuses(value);
                mbUnknown = value;
            }
        }
        public bool DifferentialCoPay
        {
            get { return mbDifferentialCoPay; }
            set
            {
                if (mbDifferentialCoPay != value)
                    CountDrugCoverageStatuses(value);
                mbDifferentialCoPay = value;
            }
        }
        public bool NotReimbursed
        {
            get { return mbNotReimbursed; }
            set
            {
                if (mbNotReimbursed != value)
                    CountDrugCoverageStatuses(value);
                mbNotReimbursed = value;
            }
        }
        public bool NonFormulary
        {
            get { return mbNonFormulary; }
            set
            {
                if (mbNonFormulary != value)
                    CountDrugCoverageStatuses(value);
                mbNonFormulary = value;
            }
        }
        public bool PriorAuthorizationRequired
        {
            get { return mbPriorAuthorizationRequired; }
            set
            {
                if (mbPriorAuthorizationRequired != value)
                    CountDrugCoverageStatuses(value);
                mbPriorAuthorizationRequired = value;
            }
        }
        public bool Approved
        {
            get { return mbApproved; }
            set
            {
                if (mbApproved != value)
                    CountDrugCoverageStatuses(value);
                mbApproved = value;
            }
        }
        public bool Preferred
        {
            get { return mbPreferred; }
            set
            {
                if (mbPreferred != value)
                    CountDrugCoverageStatuses(value);
                mbPreferred = value;
            }
        }
        public bool Supplies
        {
            get { return mbSupplies; }
            set
            {
                if (mbSupplies != value)
                    CountDrugCoverageStatuses(value);
                mbSupplies = value;
            }
        }
        public bool CompoundDrug
        {
            get { return mbCompoundDrug; }
            set
            {
                if (mbCompoundDrug != value)
                    CountDrugCoverageStatuses(value);
                mbCompoundDrug = value;
            }
        }
        public bool DEAIFR
        {
            get { return mbDEAIFR; }
            set
            {
                if (mbDEAIFR != value)
                    CountDrugCoverageStatuses(value);
                mbDEAIFR = value;
            }
        }
        public bool ControlledSubstance
        {
            get { return mbControlledSubstance; }
            set
            {
                if (mbControlledSubstance != value)
                    CountDrugCoverageStatuses(value);
                mbControlledSubstance = value;
            }
        }

        #endregion

        /// <summary>
        /// Fields are written directly rather than through the setters, so the count stays 0 to
        /// match twelve false flags.
        /// </summary>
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
        /// zero. Setters call this only when the flag actually changes.
        /// </summary>
        private void CountDrugCoverageStatuses(bool Active)
        {
            if (Active)
                miMaxDrugCoverageStatus++;
            else
                if (miMaxDrugCoverageStatus > 0)
                    miMaxDrugCoverageStatus--;

            // Undoes the increment before throwing so the count stays correct. Example: five true
            // flags give a count of 5. Setting a sixth raises it to 6, this block lowers it back
            // to 5 and throws, and the sixth flag stays false.
            if (miMaxDrugCoverageStatus > 5)
            {
                miMaxDrugCoverageStatus--;
                // Callers must catch System.Exception, since no narrower type is thrown.
                throw new Exception("Only 5 Drug Coverage Statuses can be active at a time.");
            }
        }

    }
}
