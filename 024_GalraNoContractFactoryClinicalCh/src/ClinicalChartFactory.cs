/*
 * Converts contract objects between master-data shapes and chart shapes: a MedicationMaster
 * becomes a PatientMedication, and AllergyMaster and PatientAllergy convert into each other. Each
 * method builds a new target object and copies members one by one. The methods keep no state
 * between calls, so they can be called in any order. None of them checks its argument for null, so
 * a null source throws NullReferenceException on the first member read.
 */
using System;

namespace GalraNo.Contract.Factory.ClinicalChart
{
    using GalraNo.Contract.AllergyMaster;
    using GalraNo.Contract.ClinicalChart;
    using GalraNo.Contract.MedicationMaster;

    public static class ClinicalChartFactory
    {
        /// <summary>
        /// Factory method for converting MedicationMaster to PatientMedication
        /// </summary>
        public static PatientMedication ConvertPatientMedication(MedicationMaster med)
        {
            // The target starts with its constructor defaults. Source members that are null are
            // skipped below, so those target members keep whatever the constructor set instead of
            // being overwritten with null.
            PatientMedication patientMed = new PatientMedication();

            // The result never takes an identifier from the source: UniqueId is set to the empty
            // Guid on every call, whatever the input holds.
            patientMed.UniqueId = Guid.Empty;

            if (med.BrandName != null)
            {
                patientMed.BrandName = med.BrandName;
            }

            // Members with no null guard, like these, are assigned directly from the source every
            // time.
            patientMed.DispenseAsWritten = med.DispenseAsWritten;
            patientMed.ExpirationDate = med.ExpirationDate;

            if (med.FormularyData != null)
            {
                patientMed.FormularyDrugSpecificData = med.FormularyData;
            }

            if (med.FormularySummaryData != null)
            {
                patientMed.FormuarlySummaryData = med.FormularySummaryData;
            }

            patientMed.GCN_SeqNo = med.GcnSeqno;
            patientMed.GenericIndicator = med.GenericIndicator;

            if (med.GenericName != null)
            {
                patientMed.GenericName = med.GenericName;
            }

            patientMed.HICLSeqNo = med.HICLSeqno;
            patientMed.IsAutoCalculated = med.IsAutoCalculated;
            patientMed.IsGenericAllowed = med.GenericOkInd;
            patientMed.IsGenericSelected = med.SelectedGenericInd;
            patientMed.IsPrescribedElse = med.PrescribedElsewhereInd;
            patientMed.IsSample = med.SamplesInd;

            if (med.LotNumber != null)
            {
                patientMed.LotNumber = med.LotNumber;
            }

            patientMed.MedIdFromPatientMedication = med.MedId;
            
            if (med.NdcId != null)
            {
                patientMed.NDC_ID = med.NdcId;
            }

            // med.Refills feeds two targets, OrgRefills here and RXRefills further down. Each sits
            // behind its own null check, so both either receive the same source value or both keep
            // their defaults.
            if (med.Refills != null)
            {
                patientMed.OrgRefills = med.Refills;
            }

            patientMed.PrescribedElseLocation = med.PrescribeElsewhereLocation;
            patientMed.PriorAuthorizationDate = med.PriorAuthDate;

            if (med.PriorAuthId != null)
            {
                patientMed.PriorAuthorizationId = med.PriorAuthId;
            }

            patientMed.PriorAuthorizationIndicator = med.PriorAuthInd;
            patientMed.PrivacyIndicator = med.PrivacyInd;
            patientMed.PRNIndicator = med.PrnInd;

            if (med.PrnReason != null)
            {
                patientMed.PRNReason = med.PrnReason;
            }

            patientMed.RefillLimitDate = med.LimitRefillsDate;
            patientMed.RefillLimitIndicator = med.LimitRefillsInd;
            // RefillsLeft is read from LimitRefillsCount, not worked out from Refills. The refill
            // members are copied independently and are not checked against each other.
            patientMed.RefillsLeft = med.LimitRefillsCount;

            if (med.RxComment != null)
            {
                patientMed.RxComment = med.RxComment;
            }

            if (med.Quantity != null)
            {
                patientMed.RXQuantity = med.Quantity;
            }

            if (med.Refills != null)
            {
                patientMed.RXRefills = med.Refills;
            }

            if (med.RxSpecialInstruction != null)
            {
                patientMed.RxSpecialInstruction = med.RxSpecialInstruction;
            }

            if (med.RxUnitCode != null)
            {
                patientMed.RxUnitCode = med.RxUnitCode;
            }

            if (med.Units != null)
            {
                patientMed.RxUnits = med.Units;
            }

            if (med.SigCodes != null)
            {
                patientMed.SigCodes = med.SigCodes;
            }

            if (med.SigDesc != null)
            {
                patientMed.SigDescription = med.SigDesc;
            }

            patientMed.StartDate = med.StartDate;
            // StopDate comes from the source's DateStopped. Both dates are copied as they are,
            // with no check that the stop date falls after the start date.
            patientMed.StopDate = med.DateStopped;

            return patientMed;
        }

        /// <summary>
        /// Factory method for converting AllergyMaster type to Patient Allergy 
        /// </summary>
        public static PatientAllergy ConvertPatientAllergy(AllergyMaster allergyMaster) 
        {
            // Unlike the medication conversion, this one has no null guards, so a null member in
            // the source is assigned to the target as null.
            PatientAllergy patientAllergy = new PatientAllergy();
            patientAllergy.AllergyId = allergyMaster.AllergyId;
            patientAllergy.AllergyType = allergyMaster.AllergyType;
            // A C# enum-to-int cast never throws, so any underlying AllergyTypeId value arrives as
            // its number, whether or not it matches a named member.
            patientAllergy.AllergyTypeId = (int)allergyMaster.AllergyTypeId;
            patientAllergy.Description = allergyMaster.Description;
            patientAllergy.LegacyType = allergyMaster.LegacyAllergyType;
            patientAllergy.LegacyTypeId = allergyMaster.LegacyAllergyTypeId;

            return patientAllergy;
        }

        /// <summary>
        /// Factory method for converting PatientAllergy to AllergyMaster 
        /// </summary>
        public static AllergyMaster ConvertAllergyMaster(PatientAllergy patientAllergy)
        {
            
            // Maps the same six members as ConvertPatientAllergy in the opposite direction, using
            // an object initializer instead of separate assignments.
            AllergyMaster allergyMaster = new AllergyMaster
            {
                AllergyId = patientAllergy.AllergyId,
                AllergyType = patientAllergy.AllergyType,
                AllergyTypeId = (AllergyTypeId)patientAllergy.AllergyTypeId,
                Description = patientAllergy.Description,
                LegacyAllergyType = patientAllergy.LegacyType,
                LegacyAllergyTypeId = patientAllergy.LegacyTypeId
            };

            return allergyMaster;
    }

    }

}
