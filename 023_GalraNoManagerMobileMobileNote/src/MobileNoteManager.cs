/*
 * Saves a note entered on a mobile device as a patient document in the session's clinical chart.
 * SaveMobileNote reloads the chart, then finds or creates the encounter. It has the document
 * generator engine build the file and saves it through the EHR document data access inside a
 * transaction. It then reloads the chart to return the stored document and writes an audit entry.
 * The session's ClinicalContext chart is replaced on both reloads, so later reads of the session
 * see the refreshed chart. Document categories come from a comma-separated configuration option
 * parsed by GetMobileNoteCategories.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using GalraNo.Audit.Client;
using GalraNo.Contract.ClinicalChart;
using GalraNo.Contract.Common.Identity;
using GalraNo.Contract.EHR;
using GalraNo.Contract.ElectronicContentLib;
using GalraNo.Contract.Mobile;
using GalraNo.Contract.Mobile.MobileNote;
using GalraNo.Contract.Persons;
using GalraNo.DataAccess.ClinicalChart;
using GalraNo.DataAccess.ECLPatient;
using GalraNo.Engine.Mobile.MobileNoteDocumentGenerator;
using GalraNo.Engine.PatientHistory;
using GalraNo.iFX.Contract;
using GalraNo.iFX.Data;
using GalraNo.iFX.Formatter;
using RenvoVo.Server;
using Resources = GalraNo.Manager.Mobile.MobileNote.Properties.Resources;
using GalraNo.iFX.Cache;
using ConfigurationOption = GalraNo.iFX.Cache.ConfigurationOption;

namespace GalraNo.Manager.Mobile.MobileNote
{
    [IntranetServiceBehavior]
    public class MobileNoteManager : ServiceBase, IMobileNoteManager
    {
        /// <summary>
        /// Prefix for each saved note's description; a running number is appended, and existing
        /// notes are counted by matching this text with Contains.
        /// </summary>
        private const string DocumentDescription = "MobileNote";

        #region ServiceBase Methods

        [OperationBehavior(TransactionScopeRequired = false)]
        public override void Dispose()
        {
            // Skips calling the base Dispose when the instance is already disposed.
            if (!Disposed)
                base.Dispose();
        }

        #endregion

        /// <summary>
        ///     Save mobile note when end user complete call
        /// </summary>
        public PatientDocument SaveMobileNote(MobileNoteSaveRequest mobileNoteSaveRequest)
        {
            // Check for clinical chart
            var clinicalChartDataAccess = new ClinicalChartDataAccess();
            // Loads encounters and documents so that the encounter lookup and the note count below
            // work on current data; the loaded chart replaces the one held in the session context.
            Session.GetContext<ClinicalContext>().Chart =
                clinicalChartDataAccess.GetClinicalChart(Session.GetContext<ClinicalContext>().Chart,
                    ChartSection.Encounters | ChartSection.Documents);

            var clinicalChart = Session.GetContext<ClinicalContext>().Chart;
            // With no chart, the method returns null before any encounter or document is created.
            if (clinicalChart == null)
                return null;

            PatientEncounter patientEncounter;

            // If encounter id is not there, create encounter
            if (mobileNoteSaveRequest.EncounterId == Guid.Empty)
            {
                // Creating an encounter requires the encounter-add permission; without it the save
                // throws before anything is written.
                if (!Session.User.OperationAllowed(OperationEnum.SajaEncounterAdd))
                    throw new ApplicationException(
                        string.Format(CultureInfo.CurrentUICulture, Resources.ExceptionEncounterAddPermsDenied));

                // The new encounter takes person and provider from the mobile context and location
                // and time from the request; the object returned by Add replaces this local one.
                patientEncounter = new PatientEncounter
                {
                    PersonId = Session.GetContext<MobileContext>().PersonId,
                    RenderingProviderId = Session.GetContext<MobileContext>().ProviderId,
                    LocationId = mobileNoteSaveRequest.EncounterLocationId,
                    ClinicalIndicator = true,
                    EncounterTimestamp = mobileNoteSaveRequest.EncounterTimestamp
                };

                var service = CreateService<IPatientHistoryEngine>();

                // Using on the result of the as cast disposes the service only when it implements
                // IDisposable; when the cast yields null, the using block skips disposal.
                using (service as IDisposable)
                {
                    patientEncounter = service.Add(Session.GetContext<MobileContext>().PersonId, patientEncounter, false, Guid.Empty);
                }
            }
            else
            {
                // Get patient encounter based on encounter id
                patientEncounter =
                    Session.GetContext<ClinicalContext>().Chart.Encounters.Where(
                        en => en.EncounterId == mobileNoteSaveRequest.EncounterId).Single();
            }

            // Single in the lookup branch already throws when zero or several encounters match, so
            // this check catches a null returned by Add.
            if (patientEncounter == null)
                throw new ApplicationException(
                    string.Format(CultureInfo.CurrentUICulture, Resources.ExceptionEncounterNotAvailable));

            // Mobile document id
            var fileId = Guid.NewGuid();

            // Transaction begin
            using (var scope = SmartTransactionManager.Begin())
            {
                // Create mobile note document
                var mobileNoteDocumentGeneratorService = CreateService<IMobileNoteDocumentGeneratorEngine>();

                // Generation and saving run inside the transaction scope, and Commit is reached
                // only if neither step throws.
                using (mobileNoteDocumentGeneratorService as IDisposable)
                {
                    // Prepare new mobile note document
                    var newMobileNoteDocumentFile =
                        mobileNoteDocumentGeneratorService.PreparePhoneCallDocument(Session.User.EnterpriseId,
                            Session.User.PracticeId, patientEncounter.LocationId,
                            Session.GetContext<MobileContext>().ProviderId,
                            patientEncounter.EncounterId, mobileNoteSaveRequest.Content, patientEncounter, clinicalChart);

                    var documentDataAccess = CreateService<IEHRDocumentDataAccess>();

                    // Counts this encounter's existing mobile notes using the chart loaded before
                    // the save. For example, two earlier notes give the new note the description
                    // MobileNote3.
                    using (documentDataAccess as IDisposable)
                    {
                        // Get mobile document count
                        var mobileNoteDocsCount = clinicalChart.PatientDocuments.Where(docs => docs.EncounterId == patientEncounter.EncounterId && docs.Description != null && docs.Description.Contains(DocumentDescription)).Count();

                        // Generate new document
                        var document = new PatientDocument
                        {
                            DocumentId = fileId,
                            EnterpriseId = Session.User.EnterpriseId,
                            PracticeId = Session.User.PracticeId,
                            EncounterId = patientEncounter.EncounterId,
                            PersonId = Session.GetContext<MobileContext>().PersonId,
                            AppCreatedBy = "Mobile",
                            Description = DocumentDescription + (mobileNoteDocsCount + 1),
                            EncounterTime = patientEncounter.EncounterTimestamp,
                            EncounterTimeTz = (short)patientEncounter.EncounterTimestampTimeZone,
                            Categories = GetMobileNoteCategories()
                        };

                        // Save document
                        documentDataAccess.SaveEHRDocument(document, newMobileNoteDocumentFile);
                    }
                }

                // Complete transaction
                scope.Commit();
            }

            // Get mobile document from chart
            clinicalChartDataAccess = new ClinicalChartDataAccess();
            // Reloads the chart so that it includes the document just saved under fileId.
            Session.GetContext<ClinicalContext>().Chart =
                clinicalChartDataAccess.GetClinicalChart(Session.GetContext<ClinicalContext>().Chart,
                    ChartSection.Encounters | ChartSection.Documents);
            var mobileDocClinicalChart = Session.GetContext<ClinicalContext>().Chart;

            // Picks the new document by the id generated before the transaction.
            var mobileDoc = mobileDocClinicalChart.PatientDocuments.Where(doc => doc.DocumentId == fileId).SingleOrDefault();

            #region Audit Log

            // The audited name stays empty when the chart or its person could not be loaded.
            var personName = string.Empty;
            if (mobileDocClinicalChart != null && mobileDocClinicalChart.Person != null)
                personName = Formatter.ToFullName(mobileDocClinicalChart.Person.LastName,
                    mobileDocClinicalChart.Person.FirstName, mobileDocClinicalChart.Person.MiddleName);

            // Records the document creation in the session's audit context, using the values as
            // stored rather than those sent in the request.
            AuditLog.Context[Session.SessionId].ChartSummary.DocumentCreated(mobileDoc.PersonId, personName,
                mobileDoc.DocumentId, mobileDoc.Description, mobileDoc.EncounterTime);
            #endregion

            return mobileDoc;
        }

        private List<string> GetMobileNoteCategories()
        {
            // The option is matched on the session's product id as a string and on the key; the
            // first match is used.
            var configValue = ListCache.Lists.ConfigOptions.Where(opt => opt.AppName == Session.ProductId.ToString() && opt.KeyName == "PhoneDocumentCategories").FirstOrDefault();
            // A missing option leaves this empty, so the split below returns no categories.
            var phoneDocCategories = "";
            if (configValue != null)
            {
                phoneDocCategories = configValue.OptionValue;
            }
            // Empty entries are dropped before trimming. For example, "Phone, Lab," yields "Phone"
            // and " Lab", which are trimmed to Phone and Lab.
            string[] phoneDocCategoryArray = phoneDocCategories.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            var phoneDocCategoriesList = phoneDocCategoryArray.Select(category => category.Trim()).ToList();
            return phoneDocCategoriesList;
        }
    }
}
