/*
 * Answers the vital-signs contract in-process: one call returns fixed alert thresholds, and the
 * other builds a patient's gender, age category and diabetic flag. Details come from the session's
 * clinical context and from the vital-signs data access service, which supplies the age cutoff and
 * a stored diabetic flag. Unresolved chart diagnoses are checked after that flag is read, so they
 * can only turn it on.
 */
namespace GalraNo.Engine.PatientVitalSigns
{
    using System;
    using System.Linq;

    using RenvoVo.Server;

    using GalraNo.Contract.EHR;
    using GalraNo.Contract.PatientVitalSigns;

    using GalraNo.DataAccess.PatientVitalSigns;

    [IxlaTra]
    [InProcServiceBehavior]
    public class PatientVitalSignsEngine : InProcServiceBase, IPatientVitalSignsEngine
    {
        #region Vital Signs Settings

        public PatientVitalSignsSettings GetPatientVitalSignsSettings()
        {
            // Built anew from literals on each call, with no data source read, so changing a
            // threshold means changing this code.
            var settings = new PatientVitalSignsSettings()
            {
                TemperatureThresholdF = 99.9,
                TemperatureThresholdC = 37.7,
                BPSystolicRangeMin = 80,
                BPSystolicRangeMax = 200,
                BPDiastolicRangeMin = 60,
                BPDiastolicRangeMax = 100,
                BPSystolicMax = 140,
                BPDiastolicMax = 90,
                BPDiabeticSystolicMax = 130,
                BPDiabeticDiastolicMax = 80,
                PulseMax = 100,
                PulseMin = 60,
                RespirationMax = 20,
                RespirationMin = 12,
                PulseOxRestThreshold = 90,
                WaistHipRatioThresholsFemale = 0.81,
                WaistHipRatioThresholsMale = 0.95,
                BMIThresholdUnderWeight = 18.5,
                BMIThresholdOverWeight = 25,
                BMIThresholdObese = 30
            };

            return settings;
        }

        #endregion Vital Signs Settings

        #region Patient Details

        public PatientDetails GetPatientDetails(Guid personId, int patientAge)
        {
            var response = new PatientDetails();

            // The context may be absent; then gender keeps its default and the diagnosis check
            // below is skipped.
            var clinicalContext = Session.GetContext<ClinicalContext>();
            if (clinicalContext != null)
            {
                var clinicalChart = clinicalContext.Chart;
                response.PatientGender = clinicalChart.Person.Sex;
            }

            var patientVitalSigns = CreateService<IPatientVitalSignsDataAccess>();
            // If the service does not implement IDisposable, the as cast gives null and the using
            // does nothing.
            using (patientVitalSigns as IDisposable)
            {
                response.PatientType = GetPatientType(personId, patientAge, patientVitalSigns);
                response.IsDiabetic = patientVitalSigns.GetDiabeticFlag(personId);
            }

            // get the problem list diagnosis for this patient
            // if anyone of the diagnosis code start with 250 then its Diabetic else not
            if (clinicalContext != null)
            {
                var clinicalChartForDiagnosis = clinicalContext.Chart;
                // A diagnosis counts as active while DateResolved holds DateTime.MinValue.
                var activeProblems = clinicalChartForDiagnosis.Diagnosis.Where(d => d.DateResolved == DateTime.MinValue);
                foreach (var problem in activeProblems)
                {
                    if (problem.IcdCodeId.StartsWith("250"))
                    {
                        // The stored flag is never reset to false here, so a false result needs
                        // both sources to agree.
                        response.IsDiabetic = true;
                        break;
                    }
                }
            }

            return response;
        }

        private PatientTypes GetPatientType(Guid personId, int patientAge, IPatientVitalSignsDataAccess patientVitalSignsDataAccess)
        {
            var pedsAge = patientVitalSignsDataAccess.GetPedsAge();

            // Ages above the cutoff are Adult; otherwise an age of at most 2 is Infant and the
            // rest are Child. With a cutoff of 18, age 19 gives Adult, 18 gives Child and 2 gives
            // Infant.
            var patientType = patientAge > pedsAge ? PatientTypes.Adult : patientAge <= 2 ? PatientTypes.Infant : PatientTypes.Child;

            return patientType;
        }

        #endregion Patient Details
    }
}
