/*
 * Builds a mobile patient-history snapshot from the session's clinical chart, then adds tobacco
 * usage from data access and a pediatric flag from the demographics engine. The session must
 * already hold a ClinicalContext and a MobileContext.
 */
using System.Linq;
using System.ServiceModel;
using GalraNo.Contract.ClinicalChart;
using GalraNo.Contract.EHR;
using GalraNo.Contract.Mobile;
using GalraNo.Contract.Mobile.ClinicalChart;
using GalraNo.Contract.PatientVitalSigns;
using GalraNo.DataAccess.ClinicalChart;
using GalraNo.Engine.PatientDemographics;
using RenvoVo.Server;

namespace GalraNo.Manager.Mobile.PatientHistory
{
    [IntranetServiceBehavior]
    public class PatientHistoryManager : ServiceBase, IPatientHistoryManager
    {
        [OperationBehavior(TransactionScopeRequired = false)]
        public override void Dispose()
        {
            // The Disposed check makes repeated Dispose calls skip base disposal.
            if (Disposed) return;
            base.Dispose();
        }

        [OperationBehavior(TransactionScopeRequired = false)]
        public global::GalraNo.Contract.Mobile.ClinicalChart.PatientHistory GetHistory()
        {
            var chart = this.Session.GetContext<ClinicalContext>().Chart;

            // The chart's lists are assigned directly. The social-history query drops entries
            // whose EncounterId matches no encounter, since the left join plus `t != null` acts as
            // an inner join. It keeps the entry from the most recent encounter, or null if none
            // match.
            var history = new global::GalraNo.Contract.Mobile.ClinicalChart.PatientHistory
            {
                FamilyHistories = chart.PatientFamilyHistories,
                MedicalHistories = chart.PatientMedicalHistories,
                EmploymentHistories = chart.PatientEmploymentHistories,
                VitalSigns = chart.VitalSigns,
                SocialHistory =
                   (from m in chart.PatientSocialHistories
                    join e in chart.Encounters on m.EncounterId equals e.EncounterId into temp
                    from t in temp.DefaultIfEmpty()
                    where t != null
                    orderby t.EncounterTimestamp descending
                    select m
                   ).FirstOrDefault()
            };

            var dataAccess = new PatientHistoriesDataAccess(this.Session.User.EnterpriseId, this.Session.User.PracticeId);
            // The person id comes from MobileContext. Only each returned item's Value is kept.
            history.TobaccoUsageHistory = dataAccess.GetTobaccoUsgeHistory(this.Session.GetContext<MobileContext>().PersonId, chart.EnterpriseChart).Select(x => x.Value).ToList();

            // The engine is disposed as soon as the pediatric flag has been read.
            using (var engine = this.CreateService<IPatientDemographicsEngine>())
            {
                var patient = engine.Get(this.Session.GetContext<MobileContext>().PersonId);
                history.IsPediatricPatient = patient.IsPediatricPatient;
            }

            // The same latest-encounter rule applies to pediatric social history, giving null when
            // no entry has a matching encounter.
            history.SocialPedsHistory =
               (from m in chart.PatientSocialPedsHistories
                join e in chart.Encounters on m.EncounterId equals e.EncounterId into temp
                from t in temp.DefaultIfEmpty()
                where t != null
                orderby t.EncounterTimestamp descending
                select m
               ).FirstOrDefault();

            return history;
        }
    }
}
