/*
 * Serves a mobile client's view of a patient's electronic content library: chart documents, images
 * and ICS documents, each listed, paged as JPEG bytes, signed with an annotation or faxed. Every
 * read first picks its source: when the requested person matches the PersonId in the session's
 * MobileContext, lists come from the Chart held in ClinicalContext, and otherwise from the private
 * GetEhrDocuments, GetEhrImages and GetIcsImages helpers that query ECLPatientDataAccess. Most
 * page requests go through FetchFile, which retrieves the stored file, converts or annotates the
 * requested page, shrinks it toward a letter-sized frame and deletes its temporary output only
 * when the service operation completes. Fax methods gather pages, write a file into the fax output
 * folder, record the fax and its audit, then leave a confirmation in MobileContext that
 * GetConfirmationMessages hands out once and clears.
 */
namespace GalraNo.Manager.Mobile.ElectronicContentLib
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.ServiceModel;
    using Aspose.Pdf;
    using Aspose.Pdf.Facades;
    using GalraNo.iFX.Cache;
    using GalraNo.Contract.ClinicalChart;
    using GalraNo.Contract.EHR;
    using GalraNo.Contract.ElectronicContentLib;
    using GalraNo.Contract.Fax;
    using GalraNo.Contract.ImageProcessor;
    using GalraNo.Contract.Mobile;
    using GalraNo.Contract.Mobile.ElectronicContentLib;
    using GalraNo.Contract.Persons;
    using GalraNo.Contract.Vault;
    using GalraNo.Core;
    using GalraNo.Data;
    using GalraNo.DataAccess.ECLPatient;
    using GalraNo.DataAccess.Fax;
    using GalraNo.DataAccess.PersonAccessibility;
    using GalraNo.DataAccess.Persons;
    using GalraNo.Engine.ElectronicContentLib;
    using GalraNo.Engine.ImageProcessor;
    using GalraNo.iFX.Core;
    using GalraNo.iFX.Formatter;
    using GalraNo.iFX.PermissionSets;
    using RenvoVo.Server;
    using GalraNo.Audit.Client;

    /// <summary>
    /// Manager class for Electronic Content Library.
    /// </summary>
#pragma warning disable SA1649 // File name should match first type name
    [IntranetServiceBehavior]
    public class ElectronicContentLibManager :
#pragma warning restore SA1649 // File name should match first type name
        ServiceBase,
        IElectronicContentLibManager
    {
        #region Document Permission Positions
        /// <summary>
        /// Document Permission Position - DMR - Documents - Rosetta
        /// </summary>
        private const int IDDMR_DOCUMENTS_ROSETTA = 664;

        /// <summary>
        /// Document Permission Position - DMR - Documents - RTF
        /// </summary>
        private const int IDDMR_DOCUMENTS_RTF = 662;

        /// <summary>
        /// Document Permission Position - DMR - Documents - Unassigned
        /// </summary>
        private const int IDDMR_DOCUMENTS_UNASSIGNED = 663;

        /// <summary>
        /// Permission Position Used for Faxing a Document
        /// </summary>
        private const int PERM_POS_FAX_DOCUMENT = 42;

        /// <summary>
        /// Permission Position Used for Faxing an Image
        /// </summary>
        private const int PERM_POS_FAX_IMAGE = 675;
        #endregion

        #region GetPatientECLSummary
        /// <summary>
        /// Get Patient ECL Summary Information.
        /// </summary>
        /// <param name="personId">
        /// Person Id.
        /// </param>
        /// <returns>
        /// <see cref="PatientECLSummary"/>.
        /// </returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public PatientECLSummary GetPatientECLSummary(Guid personId)
        {
            // create patient ecl listing object
            var patientECLSummary = new PatientECLSummary
                            {
                                ViewAllowed = true
                            };

            // Builds one flat list from three sources. Documents are always included, images only
            // when the user holds ViewImageDocs, and ICS documents always. Each entry is tagged
            // with its DocumentRepository so the client can request pages of the right kind. The
            // summary's own ViewAllowed stays true; per-item access is carried on each listing
            // instead, computed through GetDocumentPermission for documents and set to true for
            // images and ICS entries.
            patientECLSummary.PersonId = personId;

            // create items list for patient ecl listing
            var items = new List<PatientECLListing>();

            // declare patient ecl item
            PatientECLListing eclItem = null;

            // get ehr documents (patient documents kept in chart)
            IEnumerable<PatientDocument> ehrDocuments = personId != this.Session.GetContext<MobileContext>().PersonId ? this.GetEhrDocuments(personId) : this.Session.GetContext<ClinicalContext>().Chart.PatientDocuments;

            // create DateTime variable and pass by reference to 
            // TimeZoneDbHelper.GetLocalizedInfo to get localized encounter time
            var localizedEncounterDateTime = DateTime.MinValue;
            // These two locals are the ref outputs shared by every GetLocalizedInfo call in the
            // loops below. Each call overwrites both, so a value read from them is only meaningful
            // right after the call that filled it.
            var timeZoneAbbreviation = string.Empty;
            // Needed for time zone conversion
            var databaseClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString);


            // for each patient document populate a patient ecl listing item
            foreach (var ehrDoc in ehrDocuments)
            {
                // A new listing per document keeps entries independent; reusing one instance would
                // make every list entry refer to the same object holding the last document's
                // values.
                eclItem = new PatientECLListing();

                eclItem.EncounterId = ehrDoc.EncounterId;
                eclItem.Categories = ehrDoc.Categories;
                eclItem.Description = ehrDoc.Description;
                eclItem.Id = ehrDoc.DocumentId;
                eclItem.ItemType = DocumentRepository.Document;
                // Visibility depends on the creating application before the document's own
                // position. For example, a document created by ROSETTA is checked against the
                // Rosetta documents position whatever its PermPos is.
                eclItem.ViewAllowed = this.GetDocumentPermission(ehrDoc.PermPos, ehrDoc.AppCreatedBy);

                // test for Time zone enabling
                if (this.Session.TimeZonesEnabled)
                {
                    // With time zones enabled, the stored encounter time and its zone id become a
                    // local time plus an abbreviation. Otherwise the stored time passes through
                    // unchanged and the abbreviation is empty, so clients cannot count on an
                    // abbreviation being present.
                    databaseClient.TimeZoneDbHelper.GetLocalizedInfo(ehrDoc.EncounterTime, (int)ehrDoc.EncounterTimeTz, ref localizedEncounterDateTime, ref timeZoneAbbreviation);
                    eclItem.EncounterDateTime = localizedEncounterDateTime;
                    eclItem.EncounterTimeZoneAbbreviation = timeZoneAbbreviation;
                }
                else
                {
                    eclItem.EncounterDateTime = ehrDoc.EncounterTime;
                    eclItem.EncounterTimeZoneAbbreviation = string.Empty;
                }

                items.Add(eclItem);
            }

            // if user has permission to view images get ehr images and put into items list
            if (this.Session.User.HasPermission(PermissionType.Enterprise, PermissionTokenType.Permissions, PermPos.ViewImageDocs))
            {
                // The image lookup runs only inside the permission check, so a user without
                // ViewImageDocs gets no image rows at all, rather than rows marked as not
                // viewable.
                IEnumerable<PatientImage> images = personId != this.Session.GetContext<MobileContext>().PersonId ? this.GetEhrImages(personId) : this.Session.GetContext<ClinicalContext>().Chart.EhrImages;

                foreach (var image in images)
                {
                    eclItem = new PatientECLListing();

                    eclItem.Id = image.Id;
                    eclItem.EncounterId = image.EncounterId;
                    eclItem.Categories = image.Categories;
                    eclItem.Description = image.Description;
                    eclItem.ItemType = DocumentRepository.Image;
                    // Images that reach this point already passed the enterprise image permission,
                    // so each is marked viewable without a per-item check.
                    eclItem.ViewAllowed = true;

                    // test for Time Zone enabling
                    if (this.Session.TimeZonesEnabled)
                    {
                        databaseClient.TimeZoneDbHelper.GetLocalizedInfo(image.EncounterTime, (int)image.EncounterTimeTz, ref localizedEncounterDateTime, ref timeZoneAbbreviation);
                        eclItem.EncounterDateTime = localizedEncounterDateTime;
                        eclItem.EncounterTimeZoneAbbreviation = timeZoneAbbreviation;
                    }
                    else
                    {
                        eclItem.EncounterDateTime = image.EncounterTime;
                        eclItem.EncounterTimeZoneAbbreviation = string.Empty;
                    }

                    items.Add(eclItem);
                }
            }

            // get ics (lab) docs and add to patient ecl listing
            IEnumerable<PatientIcsDocument> icsDocuments = personId != this.Session.GetContext<MobileContext>().PersonId ? this.GetIcsImages(personId) : this.Session.GetContext<ClinicalContext>().Chart.IcsDocuments;

            // ICS entries are added without the ViewImageDocs check used for images and are marked
            // viewable. GetECLItemPageDetail applies that permission when a page is actually
            // requested.
            foreach (var icsImage in icsDocuments)
            {
                eclItem = new PatientECLListing();

                eclItem.Id = icsImage.IcsPatientDocumentId;
                eclItem.Categories = icsImage.Categories;
                eclItem.EncounterDateTime = icsImage.EncounterTime;
                eclItem.EncounterId = icsImage.EncounterId;
                // A null or empty Description falls back to MasterDescription. For example, a
                // blank description with master text "Panel A" is listed as "Panel A".
                eclItem.Description = string.IsNullOrEmpty(icsImage.Description) ? icsImage.MasterDescription : icsImage.Description;
                eclItem.ItemType = DocumentRepository.Ics;
                eclItem.ViewAllowed = true;

                // test if time zone enabled
                if (this.Session.TimeZonesEnabled)
                {
                    databaseClient.TimeZoneDbHelper.GetLocalizedInfo(icsImage.EncounterTime, (int)icsImage.EncounterTimeTz, ref localizedEncounterDateTime, ref timeZoneAbbreviation);
                    eclItem.EncounterDateTime = localizedEncounterDateTime;
                    eclItem.EncounterTimeZoneAbbreviation = timeZoneAbbreviation;

                    // ICS entries also carry a creation timestamp that is localized the same way.
                    // The encounter values must be copied out first, because this second call
                    // overwrites the same shared ref locals.
                    databaseClient.TimeZoneDbHelper.GetLocalizedInfo(icsImage.CreateTimestamp, icsImage.CreateTimestampTz, ref localizedEncounterDateTime, ref timeZoneAbbreviation);
                    eclItem.CreateTimestamp = localizedEncounterDateTime;
                    eclItem.CreateTimeZoneAbbreviation = timeZoneAbbreviation;
                }
                else
                {
                    eclItem.EncounterDateTime = icsImage.EncounterTime;
                    eclItem.EncounterTimeZoneAbbreviation = string.Empty;
                    eclItem.CreateTimestamp = icsImage.CreateTimestamp;
                    eclItem.CreateTimeZoneAbbreviation = string.Empty;
                }

                items.Add(eclItem);
            }

            // order items by encounter date time
            patientECLSummary.Items = items.OrderByDescending(fl => fl.EncounterDateTime).ToList();

            // dispose of databaseClient object
            databaseClient.Dispose();

            // Items were sorted with OrderByDescending, which is a stable sort, so entries with
            // equal encounter times keep their insertion order: documents, then images, then ICS
            // entries. For example, a document and an image both at 09:00 list document first, and
            // both come after a 10:00 ICS entry.
            return patientECLSummary;
        }
        #endregion

        #region GetECLItemPageDetail
        /// <summary>
        /// Get ECL Item Page Detail.
        /// </summary>
        /// <param name="personId">
        /// Person Id.
        /// </param>
        /// <param name="itemId">
        /// Item Id.
        /// </param>
        /// <param name="itemType">
        /// Item Type.
        /// </param>
        /// <param name="pageNumber">
        /// Page Number.
        /// </param>
        /// <returns>
        /// <see cref="ECLItemPageDetail"/>.
        /// </returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public ECLItemPageDetail GetECLItemPageDetail(Guid personId, Guid itemId, DocumentRepository itemType, int pageNumber)
        {
            // Returns one page of any repository item as JPEG bytes, with page counts and the
            // caller's view and fax rights, then writes an audit record. Defaults are view and fax
            // true, and each repository branch narrows them; ICS items keep FaxAllowed true
            // because only the image and document branches set it. pDoc is filled only in the
            // document branch, and that is what later allows a document view to be audited. The
            // patient name is resolved, and the audit written, even when viewing is denied.
            PatientDocument pDoc = null;

            var eclItemPageDetail = new ECLItemPageDetail
            {
                ViewAllowed = true,
                ItemType = itemType,
                PersonId = personId,
                FaxAllowed = true
            };

            // If it's an image - default permission will be false
            if (itemType == DocumentRepository.Image)
            {
                // Viewing needs the enterprise ViewImageDocs permission and faxing needs the image
                // fax operation position. The two rights are checked separately, so a user can
                // hold one without the other.
                eclItemPageDetail.ViewAllowed = this.Session.User.HasPermission(PermissionType.Enterprise, PermissionTokenType.Permissions, PermPos.ViewImageDocs);
                eclItemPageDetail.FaxAllowed = this.Session.User.OperationAllowed(PERM_POS_FAX_IMAGE);
            }
            else if (itemType == DocumentRepository.Ics)
            {
                eclItemPageDetail.ViewAllowed = this.Session.User.HasPermission(PermissionType.Enterprise, PermissionTokenType.Permissions, PermPos.ViewImageDocs);
            }
            else if (itemType == DocumentRepository.Document)
            {
                // get chart from CSContext
                eclItemPageDetail.FaxAllowed = this.Session.User.OperationAllowed(PERM_POS_FAX_DOCUMENT);

                IEnumerable<PatientDocument> patientDocs;
                if (personId != this.Session.GetContext<MobileContext>().PersonId)
                {
                    patientDocs = this.GetEhrDocuments(personId);
                }
                else
                {
                    var chart = this.Session.GetContext<ClinicalContext>().Chart;
                    patientDocs = chart.PatientDocuments;
                }

                // Single throws InvalidOperationException when no document, or more than one, has
                // this id. An id that does not belong to this patient therefore fails the call
                // before any file is fetched.
                pDoc = patientDocs.Where(doc => doc.DocumentId == itemId).Single();

                eclItemPageDetail.ViewAllowed = this.GetDocumentPermission(pDoc.PermPos, pDoc.AppCreatedBy);
            }

            // Only viewable items are fetched. When viewing is denied, FileBytes, TotalPages and
            // CurrentPage keep their defaults, but the detail is still returned and audited.
            if (eclItemPageDetail.ViewAllowed)
            {
                // call ProviderPortal FileMover - pass ID and item type
                var request = new FetchRequest()
                {
                    EntityId = itemId, 
                    repository = itemType, 
                    FrameNbr = pageNumber, 
                    ContentFormat = FileFormat.Jpg
                };

                // Fetch file
                var file = this.FetchFile(request);

                // A null result becomes an exception naming the repository, id and page, so the
                // failure carries that context.
                if (file == null)
                {
                    throw new Exception(string.Format("GetECLItemPageDetail - Fetched file is NULL - Repository: {0}, Id: {1}, PageNum: {2}", itemType, itemId, pageNumber));
                }

                // TotalPages is the converter's page count, set inside FetchFile, not a value read
                // from the stored record.
                eclItemPageDetail.TotalPages = file.TotalPages;
                eclItemPageDetail.CurrentPage = pageNumber;

                // write file stream to byte array
                file.FileByteStream.Position = 0;
                using (var memory = new MemoryStream())
                {
                    // The stream returned by FetchFile can be left at its end by the
                    // size-normalization copy. That is why its position is reset just before it is
                    // copied into the byte array.
                    file.FileByteStream.CopyTo(memory);
                    eclItemPageDetail.FileBytes = memory.ToArray();
                }

                // Closing the stream here releases it once its bytes are copied. The temporary
                // file behind it is removed later by the OperationCompleted handler that FetchFile
                // registered.
                file.FileByteStream.Close();
                file.FileByteStream.Dispose();
            }

            // The name comes from PersonDataAccess for a person other than the mobile context's
            // patient and from the cached chart otherwise, matching how the item lists are chosen.
            string patientFullName;
            // Based on if we're dealing with enterprise chart, fetch person demographics
            if (personId != this.Session.GetContext<MobileContext>().PersonId)
            {
                // Get the person demographic details
                using (var personDataAccess = new PersonDataAccess(this.Session))
                {
                    var patient = personDataAccess.Get(personId, Guid.Empty);
                    patientFullName = Formatter.ToFullName(patient.LastName, patient.FirstName, patient.MiddleName);
                }
            }
            else
            {
                // get patient chart from CSContext
                var patientChart = this.Session.GetContext<ClinicalContext>().Chart;
                patientFullName = Formatter.ToFullName(patientChart.Person.LastName, patientChart.Person.FirstName, patientChart.Person.MiddleName);
            }

            // ICS views are audited on every page request, with the page number, while documents
            // and images are audited only for page one. Paging through a five-page ICS item writes
            // five records; paging through a five-page document writes one.
            if (itemType == DocumentRepository.Ics)
            {
                IEnumerable<PatientIcsDocument> icsImages;
                // Based on if we're dealing with enterprise chart, fetch ICS Patient Documents
                if (personId != this.Session.GetContext<MobileContext>().PersonId)
                {
                    icsImages = this.GetIcsImages(personId);
                }
                else
                {
                    var chart = this.Session.GetContext<ClinicalContext>().Chart;
                    icsImages = chart.IcsDocuments;
                }

                // Single again requires exactly one ICS document with this id. The record's Nbr is
                // logged as the collection location, and its id fills both ICS id fields of the
                // audit entry.
                var pIcsDoc = icsImages.Where(i => i.IcsPatientDocumentId == itemId).Single();

                AuditLog.Context[Session.SessionId].Ics.PageViewed(
                    legacyPatientId: pIcsDoc.PersonId,
                    patientIcsImageId: pIcsDoc.IcsPatientDocumentId,
                    icsId: pIcsDoc.IcsPatientDocumentId,
                    patientFullName: patientFullName,
                    collectionLocation: pIcsDoc.Nbr,
                    pageNumber: pageNumber);
            }
            else if (pageNumber == 1)
            {
                // pDoc is non-null only when the document branch above ran, so the document audit
                // depends on that earlier lookup.
                if (itemType == DocumentRepository.Document && pDoc != null)
                {
                    AuditLog.Context[Session.SessionId].ChartSummary.DocumentViewed(
                        pid: personId,
                        patName: patientFullName,
                        docId: itemId,
                        desc: pDoc.Description,
                        dos: pDoc.EncounterTime);
                }
                else if (itemType == DocumentRepository.Image)
                {
                    PatientImage pImage;
                    // Based on if we're dealing with enterprise chart, fetch EHR Patient Images
                    if (personId != this.Session.GetContext<MobileContext>().PersonId)
                    {
                        var images = this.GetEhrImages(personId);
                        // The image record is looked up only here, for its description and
                        // encounter time in the audit. Single throws if the id is missing from the
                        // patient's images.
                        pImage = images.Where(i => i.Id == itemId).Single();
                    }
                    else
                    {
                        var images = this.Session.GetContext<ClinicalContext>().Chart.EhrImages;
                        pImage = images.Where(i => i.Id == itemId).Single();
                    }
                    AuditLog.Context[Session.SessionId].ChartSummary.ImageViewed(
                        pid: personId,
                        patName: patientFullName,
                        docId: itemId,
                        desc: pImage.Description,
                        dos: pImage.EncounterTime);
                }
            }
            return eclItemPageDetail;
        }
        #endregion

        #region Dispose Method
        /// <summary>
        /// Called by container to destroy this component instance.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public override void Dispose()
        {
            // call base
            if (!this.Disposed)
            {
                // The Disposed guard turns repeated Dispose calls into no-ops: only the first call
                // reaches the base implementation.
                base.Dispose();
            }
        }
        #endregion

        #region GetPatientDocumentSummary
        /// <summary>
        /// Get Patient Document Summary Information.
        /// </summary>
        /// <param name="personId">
        /// Person Id.
        /// </param>
        /// <returns>
        /// <see cref="PatientDocumentSummary"/>.
        /// </returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public PatientDocumentSummary GetPatientDocumentSummary(Guid personId)
        {
            // create patient document summary object
            var patientDocumentSummary = new PatientDocumentSummary();

            // Lists the patient's chart documents with per-document view rights and localized
            // encounter times, in the order the source yields them. Unlike GetPatientECLSummary,
            // this method does no sorting and no merging of images or ICS entries.
            IEnumerable<PatientDocument> ehrDocuments = personId != this.Session.GetContext<MobileContext>().PersonId ? this.GetEhrDocuments(personId) : this.Session.GetContext<ClinicalContext>().Chart.PatientDocuments;

            var documents = new List<PatientDocumentListing>();
            PatientDocumentListing document = null;

            // As in the other summaries, these ref locals are overwritten by every
            // GetLocalizedInfo call. The DatabaseClient exists only for those time-zone
            // conversions.
            var localizedEncounterDateTime = DateTime.MinValue;
            var timeZoneAbbreviation = string.Empty;
            var databaseClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString);

            foreach (var ehrDoc in ehrDocuments)
            {
                document = new PatientDocumentListing();

                document.EncounterId = ehrDoc.EncounterId;
                document.PersonId = ehrDoc.PersonId;
                document.Categories = ehrDoc.Categories;
                document.Description = ehrDoc.Description;
                document.Id = ehrDoc.DocumentId;
                document.AppCreatedBy = ehrDoc.AppCreatedBy;
                // AppCreatedBy is returned alongside ViewAllowed, so the client also sees the
                // creating application that helped decide access.
                document.ViewAllowed = this.GetDocumentPermission(ehrDoc.PermPos, ehrDoc.AppCreatedBy);

                // test for Time Zone enabling
                if (this.Session.TimeZonesEnabled)
                {
                    databaseClient.TimeZoneDbHelper.GetLocalizedInfo(ehrDoc.EncounterTime, (int)ehrDoc.EncounterTimeTz, ref localizedEncounterDateTime, ref timeZoneAbbreviation);
                    document.EncounterDateTime = localizedEncounterDateTime;
                    document.EncounterTimeZoneAbbreviation = timeZoneAbbreviation;
                }
                else
                {
                    document.EncounterDateTime = ehrDoc.EncounterTime;
                    document.EncounterTimeZoneAbbreviation = string.Empty;
                }

                documents.Add(document);
            }

            // The list is assigned as built, even when it is empty; a patient with no documents
            // gets an empty Documents list rather than null.
            patientDocumentSummary.Documents = documents;
            databaseClient.Dispose();

            return patientDocumentSummary;
        }
        #endregion

        #region GetPatientDocumentSummaryItem
        /// <summary>
        /// Get Patient Document Summary Item.
        /// </summary>
        /// <param name="personId">
        /// Person Id.
        /// </param>
        /// <param name="documentId">
        /// Document Id.
        /// </param>
        /// <returns>
        /// <see cref="PatientDocumentSummary"/>.
        /// </returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public PatientDocumentSummary GetPatientDocumentSummaryItem(Guid personId, Guid documentId)
        {
            // create patient document summary object
            var patientDocumentSummary = new PatientDocumentSummary();

            // Uses the same mapping as GetPatientDocumentSummary but filtered to one document id.
            // A missing id gives an empty Documents list instead of an exception, and duplicate
            // ids give one entry each.
            IEnumerable<PatientDocument> ehrDocuments = personId != this.Session.GetContext<MobileContext>().PersonId ? this.GetEhrDocuments(personId) : this.Session.GetContext<ClinicalContext>().Chart.PatientDocuments;

            var documents = new List<PatientDocumentListing>();
            PatientDocumentListing document = null;
            // create DateTime varaiable and pass by reference to 
            // TimeZondDbHelper.GetLocalizedInfo to get localized encounter time
            var localizedEncounterDateTime = DateTime.MinValue;
            var timeZoneAbbreviation = string.Empty;
            // Needed for time zone conversion
            var databaseClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString);

            // Where filters lazily as the loop enumerates, so the whole document source is scanned
            // and only matching records are mapped.
            foreach (var ehrDoc in ehrDocuments.Where(pdoc => pdoc.DocumentId == documentId))
            {
                document = new PatientDocumentListing();
                // This raw encounter time is overwritten in both time-zone branches below, so it
                // never reaches the result.
                document.EncounterDateTime = ehrDoc.EncounterTime;
                document.EncounterId = ehrDoc.EncounterId;
                document.PersonId = ehrDoc.PersonId;
                document.Categories = ehrDoc.Categories;
                document.Description = ehrDoc.Description;
                document.Id = ehrDoc.DocumentId;
                document.AppCreatedBy = ehrDoc.AppCreatedBy;
                document.ViewAllowed = this.GetDocumentPermission(ehrDoc.PermPos, ehrDoc.AppCreatedBy);

                // test for Time Zone enabling
                if (this.Session.TimeZonesEnabled)
                {
                    databaseClient.TimeZoneDbHelper.GetLocalizedInfo(ehrDoc.EncounterTime, (int)ehrDoc.EncounterTimeTz, ref localizedEncounterDateTime, ref timeZoneAbbreviation);
                    document.EncounterDateTime = localizedEncounterDateTime;
                    document.EncounterTimeZoneAbbreviation = timeZoneAbbreviation;
                }
                else
                {
                    document.EncounterDateTime = ehrDoc.EncounterTime;
                    document.EncounterTimeZoneAbbreviation = string.Empty;
                }

                documents.Add(document);
            }

            patientDocumentSummary.Documents = documents;
            databaseClient.Dispose();
            return patientDocumentSummary;
        }
        #endregion

        #region GetPatientImageSummary
        /// <summary>
        /// Get Patient Image Summary Information.
        /// </summary>
        /// <param name="personId">
        /// Person Id.
        /// </param>
        /// <returns>
        /// <see cref="PatientImageSummary"/>.
        /// </returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public PatientImageSummary GetPatientImageSummary(Guid personId)
        {
            // ViewAllowed also acts as the gate for the whole method. Without ViewImageDocs no
            // chart or database read happens, and Images is never assigned.
            var patientImageSummary = new PatientImageSummary
            {
                ViewAllowed = this.Session.User.HasPermission(PermissionType.Enterprise, PermissionTokenType.Permissions, PermPos.ViewImageDocs)
            };

            // if we get here user has permission - set view to True
            if (patientImageSummary.ViewAllowed)
            {
                // The source is chosen the same way as elsewhere: the chart's cached images for
                // the context patient, and a database read through GetEhrImages for anyone else.
                IEnumerable<PatientImage> ehrImages = personId != this.Session.GetContext<MobileContext>().PersonId ? this.GetEhrImages(personId) : this.Session.GetContext<ClinicalContext>().Chart.EhrImages;

                var images = new List<PatientImageListing>();
                PatientImageListing image = null;
                
                // create DateTime variable and pass by reference to 
                // TimeZoneDbHelper.GetLocalizedInfo to get localized encounter time
                var localizedEncounterDateTime = DateTime.MinValue;
                var timeZoneAbbreviation = string.Empty;
                // Needed for time zone conversion
                var databaseClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString);

                foreach (var ehrImage in ehrImages)
                {
                    image = new PatientImageListing();
                    image.Id = ehrImage.Id;
                    image.EncounterId = ehrImage.EncounterId;
                    image.PersonId = ehrImage.PersonId;
                    image.Categories = ehrImage.Categories;
                    image.Description = ehrImage.Description;
                    image.AppCreatedBy = ehrImage.AppCreatedBy;

                    // test for Time Zone enabling
                    if (this.Session.TimeZonesEnabled)
                    {
                        databaseClient.TimeZoneDbHelper.GetLocalizedInfo(ehrImage.EncounterTime, (int)ehrImage.EncounterTimeTz, ref localizedEncounterDateTime, ref timeZoneAbbreviation);
                        image.EncounterDateTime = localizedEncounterDateTime;
                        image.EncounterTimeZoneAbbreviation = timeZoneAbbreviation;
                    }
                    else
                    {
                        image.EncounterDateTime = ehrImage.EncounterTime;
                        image.EncounterTimeZoneAbbreviation = string.Empty;
                    }

                    images.Add(image);
                }
                // The DatabaseClient is created and disposed inside the permission branch, so a
                // denied request never opens one.
                patientImageSummary.Images = images;
                databaseClient.Dispose();
            }

            return patientImageSummary;
        }
        #endregion

        #region GetPatientImageSummaryItem
        /// <summary>
        /// Get Patient Image Summary Item.
        /// </summary>
        /// <param name="personId">
        /// Person Id.
        /// </param>
        /// <param name="imageId">
        /// Image Id.
        /// </param>
        /// <returns>
        /// <see cref="PatientImageSummary"/>.
        /// </returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public PatientImageSummary GetPatientImageSummaryItem(Guid personId, Guid imageId)
        {
            // This is the single-image version of GetPatientImageSummary, gated by the same
            // permission. Filtering by id yields an empty list for an unknown id rather than an
            // exception.
            var patientImageSummary = new PatientImageSummary
            {
                ViewAllowed = this.Session.User.HasPermission(PermissionType.Enterprise, PermissionTokenType.Permissions, PermPos.ViewImageDocs)
            };
            if (patientImageSummary.ViewAllowed)
            {
                // get chart from CSContext

                IEnumerable<PatientImage> ehrImages = personId != this.Session.GetContext<MobileContext>().PersonId ? this.GetEhrImages(personId) : this.Session.GetContext<ClinicalContext>().Chart.EhrImages;
                //get ehr images

                var images = new List<PatientImageListing>();
                PatientImageListing image = null;

                // create DateTime variable and pass by reference to 
                // TimeZOneDbHelper.GetLocalizedInfo to get localized encounter time
                var localizedEncounterDateTime = DateTime.MinValue;
                var timeZoneAbbreviation = string.Empty;
                // Needed for Time Zone Conversion
                var databaseClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString);

                // Every image with this id is mapped; normally that is zero or one, and the result
                // is a list either way.
                foreach (var ehrImage in ehrImages.Where(i => i.Id == imageId))
                {
                    image = new PatientImageListing();
                    image.Id = ehrImage.Id;
                    image.EncounterId = ehrImage.EncounterId;
                    image.PersonId = ehrImage.PersonId;
                    image.Categories = ehrImage.Categories;
                    image.Description = ehrImage.Description;
                    image.AppCreatedBy = ehrImage.AppCreatedBy;

                    // test if Time Zone enabling
                    if (this.Session.TimeZonesEnabled)
                    {
                        databaseClient.TimeZoneDbHelper.GetLocalizedInfo(ehrImage.EncounterTime, (int)ehrImage.EncounterTimeTz, ref localizedEncounterDateTime, ref timeZoneAbbreviation);
                        image.EncounterDateTime = localizedEncounterDateTime;
                        image.EncounterTimeZoneAbbreviation = timeZoneAbbreviation;
                    }
                    else
                    {
                        image.EncounterDateTime = ehrImage.EncounterTime;
                        image.EncounterTimeZoneAbbreviation = string.Empty;
                    }

                    images.Add(image);
                }

                patientImageSummary.Images = images;
                databaseClient.Dispose();
            }

            return patientImageSummary;
        }
        #endregion

        #region GetPatientIcsSummary
        /// <summary>
        /// Get Patient Ics Document Summary Information.
        /// </summary>
        /// <param name="personId">
        /// Person Id.
        /// </param>
        /// <returns>
        /// <see cref="PatientIcsSummary"/>.
        /// </returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public PatientIcsSummary GetPatientIcsSummary(Guid personId)
        {
            // create patient Ics document summary object
            var patientIcsDocumentSummary = new PatientIcsSummary
            {
                ViewAllowed = this.Session.User.HasPermission(PermissionType.Enterprise, PermissionTokenType.Permissions, PermPos.ViewImageDocs)
            };

            // ICS listings add paging data: TotalPages from the record's PageCount, PageOneId, and
            // a localized creation time. The whole list is gated by ViewImageDocs, unlike the ICS
            // rows in GetPatientECLSummary.
            if (patientIcsDocumentSummary.ViewAllowed)
            {
                // get chart from CSContext

                IEnumerable<PatientIcsDocument> icsDocuments = personId != this.Session.GetContext<MobileContext>().PersonId ? this.GetIcsImages(personId) : this.Session.GetContext<ClinicalContext>().Chart.IcsDocuments;
                // get ehr images

                var icsImages = new List<PatientIcsImageListing>();
                PatientIcsImageListing icsImage = null;
                // create DateTime variable and pass by reference to
                // TimeZondDbHelper.GetLocalizedInfo  to get localized encounter time
                var localizedEncounterDateTime = DateTime.MinValue;
                var timeZoneAbbreviation = string.Empty;
                // Needed for time zone conversion
                var databaseClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString);
                
                foreach (var icsDocument in icsDocuments)
                {
                    icsImage = new PatientIcsImageListing();
                    // PageCount is copied straight from the stored record here. The page views
                    // instead report the converter's count.
                    icsImage.TotalPages = icsDocument.PageCount;
                    icsImage.PageOneId = icsDocument.PageOneId;
                    icsImage.Id = icsDocument.IcsPatientDocumentId;
                    icsImage.Categories = icsDocument.Categories;
                    icsImage.EncounterDateTime = icsDocument.EncounterTime;
                    icsImage.EncounterId = icsDocument.EncounterId;
                    icsImage.PersonId = icsDocument.PersonId;
                    // A null or empty Description falls back to MasterDescription, the same rule
                    // GetPatientECLSummary uses, so the two listings show the same text for an
                    // item.
                    icsImage.Description = string.IsNullOrEmpty(icsDocument.Description) ? 
                        icsDocument.MasterDescription : 
                        icsDocument.Description;

                    // test if Time Zone enabling
                    if (this.Session.TimeZonesEnabled)
                    {
                        databaseClient.TimeZoneDbHelper.GetLocalizedInfo(icsDocument.EncounterTime, (int)icsDocument.EncounterTimeTz, ref localizedEncounterDateTime, ref timeZoneAbbreviation);
                        icsImage.EncounterDateTime = localizedEncounterDateTime;
                        icsImage.EncounterTimeZoneAbbreviation = timeZoneAbbreviation;

                        // The encounter results are copied out before this call because it reuses
                        // the same ref locals for the creation timestamp.
                        databaseClient.TimeZoneDbHelper.GetLocalizedInfo(icsDocument.CreateTimestamp, icsDocument.CreateTimestampTz, ref localizedEncounterDateTime, ref timeZoneAbbreviation);
                        icsImage.CreateTimestamp = localizedEncounterDateTime;
                        icsImage.CreateTimeZoneAbbreviation = timeZoneAbbreviation;
                    }
                    else
                    {
                        icsImage.EncounterDateTime = icsDocument.EncounterTime;
                        icsImage.EncounterTimeZoneAbbreviation = string.Empty;
                        icsImage.CreateTimestamp = icsDocument.CreateTimestamp;
                        icsImage.CreateTimeZoneAbbreviation = string.Empty;
                    }

                    icsImages.Add(icsImage);
                }

                patientIcsDocumentSummary.IcsImages = icsImages;
                databaseClient.Dispose();
            }

            return patientIcsDocumentSummary;
        }
        #endregion

        #region GetPatientIcsSummaryItem
        /// <summary>
        /// Get Patient Ics Document Summary Item - Grab the Item for the User Id.
        /// </summary>
        /// <param name="personId">
        /// Person Id.
        /// </param>
        /// <param name="icsImageId">
        /// Ics image Id.
        /// </param>
        /// <returns>
        /// <see cref="PatientIcsSummary"/>.
        /// </returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public PatientIcsSummary GetPatientIcsSummaryItem(Guid personId, Guid icsImageId)
        {
            // create patient Ics document summary object
            var patientIcsDocumentSummary = new PatientIcsSummary
            {
                ViewAllowed = this.Session.User.HasPermission(PermissionType.Enterprise, PermissionTokenType.Permissions, PermPos.ViewImageDocs)
            };

            // This is the one-document version of GetPatientIcsSummary, filtered by id. An unknown
            // id produces an empty IcsImages list.
            if (patientIcsDocumentSummary.ViewAllowed)
            {
                // get chart from CSContext

                IEnumerable<PatientIcsDocument> icsDocuments = personId != this.Session.GetContext<MobileContext>().PersonId ? this.GetIcsImages(personId) : this.Session.GetContext<ClinicalContext>().Chart.IcsDocuments;
                // get ehr images

                var icsImages = new List<PatientIcsImageListing>();
                PatientIcsImageListing icsImage = null;
                // create DateTime variable and pass by reference to
                // TimeZondDbHelper.GetLocalizedInfo  to get localized encounter time
                var localizedEncounterDateTime = DateTime.MinValue;
                var timeZoneAbbreviation = string.Empty;
                // Needed for time zone conversion
                var databaseClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString);

                foreach (var icsDocument in icsDocuments.Where(i => i.IcsPatientDocumentId == icsImageId))
                {
                    icsImage = new PatientIcsImageListing();
                    icsImage.TotalPages = icsDocument.PageCount;
                    icsImage.PageOneId = icsDocument.PageOneId;
                    icsImage.Id = icsDocument.IcsPatientDocumentId;
                    icsImage.Categories = icsDocument.Categories;
                    icsImage.EncounterDateTime = icsDocument.EncounterTime;
                    icsImage.EncounterId = icsDocument.EncounterId;
                    icsImage.PersonId = icsDocument.PersonId;
                    icsImage.Description = string.IsNullOrEmpty(icsDocument.Description) ? 
                        icsDocument.MasterDescription : 
                        icsDocument.Description;
                    // Here CreateTimestamp keeps the stored value in both branches and
                    // CreateTimeZoneAbbreviation is never set. Only the encounter time is
                    // localized, unlike in GetPatientIcsSummary.
                    icsImage.CreateTimestamp = icsDocument.CreateTimestamp;

                    // test if Time Zone enabling
                    if (this.Session.TimeZonesEnabled)
                    {
                        databaseClient.TimeZoneDbHelper.GetLocalizedInfo(icsDocument.EncounterTime, (int)icsDocument.EncounterTimeTz, ref localizedEncounterDateTime, ref timeZoneAbbreviation);
                        icsImage.EncounterDateTime = localizedEncounterDateTime;
                        icsImage.EncounterTimeZoneAbbreviation = timeZoneAbbreviation;
                    }
                    else
                    {
                        icsImage.EncounterDateTime = icsDocument.EncounterTime;
                        icsImage.EncounterTimeZoneAbbreviation = string.Empty;
                    }

                    icsImages.Add(icsImage);
                }

                patientIcsDocumentSummary.IcsImages = icsImages;
                databaseClient.Dispose();
            }

            return patientIcsDocumentSummary;
        }
        #endregion

        #region GetDocumentPageDetail
        /// <summary>
        /// Get Document Page Detail.
        /// </summary>
        /// <param name="personId">
        /// Person Id.
        /// </param>        
        /// <param name="documentId">
        /// Document Id.
        /// </param>
        /// <param name="pageNumber">
        /// Page Number.
        /// </param>
        /// <returns>
        /// <see cref="PatientDocumentPageDetail"/>.
        /// </returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public PatientDocumentPageDetail GetDocumentPageDetail(Guid personId, Guid documentId, int pageNumber)
        {
            // Returns one document page as JPEG without going through FetchFile. The stored
            // document is retrieved directly from FileMover, the requested page is rendered by the
            // image processor, and the rendered file is read into FileBytes; the page is not
            // passed through NormalizeImageSize. Fax rights come from the document fax position
            // and view rights from GetDocumentPermission.
            var detail = new PatientDocumentPageDetail
            {
                FaxAllowed = this.Session.User.OperationAllowed(PERM_POS_FAX_DOCUMENT)
            };

            IEnumerable<PatientDocument> patientDocs;
            // Based on if we're dealing with enterprise chart, fetch ECL chart
            if (personId != this.Session.GetContext<MobileContext>().PersonId)
            {
                patientDocs = this.GetEhrDocuments(personId);
            }
            else
            {
                // get chart from CSContext
                patientDocs = this.Session.GetContext<ClinicalContext>().Chart.PatientDocuments;
            }

            // Single throws unless exactly one document has this id. That lookup happens before
            // the permission check, so an unknown id fails even for a user who could not view it.
            PatientDocument pDoc = patientDocs.Where(doc => doc.DocumentId == documentId).Single();

            detail.ViewAllowed = this.GetDocumentPermission(pDoc.PermPos, pDoc.AppCreatedBy);

            if (detail.ViewAllowed)
            {
                // request for FileMover to get ehr document file
                var request = new FetchRequest
                {
                    EntityId = documentId,
                    repository = DocumentRepository.Document,
                    FrameNbr = pageNumber,
                    ContentFormat = FileFormat.Jpg
                };

                // FileMover - convert to jpg
                NGFileInfo file;
                using (var filemover = new FileMover())
                {
                    // The retrieval asks for frame 0 rather than the requested page. The page to
                    // render is chosen by PageNumber in the conversion info below, and the request
                    // built above only supplies the JPEG content format.
                    file = filemover.Retrieve(new FetchRequest()
                    {
                        repository = DocumentRepository.Document,
                        EntityId = documentId,
                        FrameNbr = 0,
                    });
                }

                // The input format comes from the stored file's BinaryType, and the output format
                // from the request's JPEG setting.
                var conversionInfo = new EHRDocumentPageConversionInfo()
                {
                    InputFileStream = file.FileByteStream,
                    OutputFileFormat = request.ContentFormat,
                    InputFileFormat = file.BinaryType,
                    PageNumber = pageNumber
                };

                // The image processor is disposed when this block ends, after the page is read and
                // the cleanup handler registered.
                using (var imageProcessor = this.CreateService<IImageProcessor>())
                {
                    // convert document page to jpg
                    EHRDocumentPageOutput pageOutput = imageProcessor.ConvertDocumentPageToImage(conversionInfo);

                    // the stored file is read; release it now (Mono raises no OperationCompleted to close it)
                    file.FileByteStream.Dispose();

                    // The rendered page lives in a file on disk; its length is read from the file
                    // system to size the byte array.
                    FileInfo fileData = new FileInfo(pageOutput.OutputFilePath);
                    FileStream fs = new FileStream(pageOutput.OutputFilePath, FileMode.Open, FileAccess.Read);

                    detail.TotalPages = pageOutput.TotalPages;
                    detail.CurrentPage = pageNumber;
                    // The whole file is read into FileBytes. Disposing the BinaryReader also
                    // closes the FileStream, which releases the file before the completion handler
                    // deletes it.
                    detail.FileBytes = new byte[fileData.Length];
                    using (var br = new BinaryReader(fs))
                    {
                        detail.FileBytes = new byte[fileData.Length];
                        br.Read(detail.FileBytes, 0, (int)fileData.Length);
                    }

                    // Deletion waits for OperationCompleted, which is raised when the service
                    // operation has finished. The existence check lets the handler tolerate a file
                    // that is already gone.
                    OperationContext.Current.OperationCompleted += (sender, e) =>
                    {
                        if (File.Exists(pageOutput.OutputFilePath))
                        {
                            File.Delete(pageOutput.OutputFilePath);
                        }
                    };
                }
            }

            // Only page one is audited, so paging through a document produces a single
            // DocumentViewed record, and the name lookup is done only in that case.
            if (pageNumber == 1)
            {
                string patientFullName;
                // Based on if we're dealing with enterprise chart, fetch person demographics
                if (personId != this.Session.GetContext<MobileContext>().PersonId)
                {
                    // Get the person demographic details
                    using (var personDataAccess = new PersonDataAccess(Session))
                    {
                        var patient = personDataAccess.Get(personId, Guid.Empty);
                        patientFullName = Formatter.ToFullName(patient.LastName, patient.FirstName, patient.MiddleName);
                    }
                }
                else
                {
                    // get chart from CSContext
                    var chart = this.Session.GetContext<ClinicalContext>().Chart;
                    patientFullName = Formatter.ToFullName(chart.Person.LastName, chart.Person.FirstName, chart.Person.MiddleName);
                }

                // The audit uses PersonId and DocumentId from the record found earlier, not the
                // request arguments.
                AuditLog.Context[Session.SessionId].ChartSummary.DocumentViewed(
                    pid: pDoc.PersonId,
                    patName: patientFullName,
                    docId: pDoc.DocumentId,
                    desc: pDoc.Description,
                    dos: pDoc.EncounterTime);
            }

            return detail;
        }
        #endregion

        #region GetImagePageDetail
        /// <summary>
        /// Get Image Page Detail.
        /// </summary>
        /// <param name="personId">
        /// Person Id.
        /// </param>
        /// <param name="imageId">
        /// Image Id.
        /// </param>
        /// <param name="pageNumber">
        /// Page Number.
        /// </param>
        /// <returns>
        /// <see cref="PatientImagePageDetail"/>.
        /// </returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public PatientImagePageDetail GetImagePageDetail(Guid personId, Guid imageId, int pageNumber)
        {
            // Unlike the other page methods, the image record and patient name are looked up
            // before the permission check. An unknown image id therefore throws even for a user
            // who cannot view images, and page one is audited whether or not bytes were returned.
            var detail = new PatientImagePageDetail
            {
                ViewAllowed = this.Session.User.HasPermission(PermissionType.Enterprise, PermissionTokenType.Permissions, PermPos.ViewImageDocs),
                FaxAllowed = this.Session.User.OperationAllowed(PERM_POS_FAX_IMAGE)
            };

            PatientImage image;
            string patientFullName;
            // Based on if we're dealing with enterprise chart, fetch EHR Patient Images
            if (personId != this.Session.GetContext<MobileContext>().PersonId)
            {
                using (var personDataAccess = new PersonDataAccess(Session))
                {
                    var patient = personDataAccess.Get(personId, Guid.Empty);
                    patientFullName = Formatter.ToFullName(patient.LastName, patient.FirstName, patient.MiddleName);
                }

                var images = this.GetEhrImages(personId);
                // Single requires exactly one image with this id in the person's database results.
                image = images.Where(i => i.Id == imageId).Single();
            }
            else
            {
                // get patient chart from CSContext
                var patientChart = this.Session.GetContext<ClinicalContext>().Chart;
                patientFullName = Formatter.ToFullName(patientChart.Person.LastName, patientChart.Person.FirstName, patientChart.Person.MiddleName);

                var images = this.Session.GetContext<ClinicalContext>().Chart.EhrImages;
                image = images.Where(i => i.Id == imageId).Single();
            }

            // Bytes are fetched only with ViewImageDocs. The fax right set above does not affect
            // whether anything is fetched.
            if (detail.ViewAllowed)
            {
                // call ProviderPortal FileMover - pass ID and item type
                var request = new FetchRequest() { EntityId = imageId, repository = DocumentRepository.Image, FrameNbr = pageNumber, ContentFormat = FileFormat.Jpg };

                // FetchFile applies the image annotation and the size normalization, so TotalPages
                // and Length describe the converted page, not the stored file.
                var file = this.FetchFile(request);

                detail.TotalPages = file.TotalPages;
                detail.CurrentPage = pageNumber;

                // read the fetched file stream into the byte array
                using (BinaryReader br = new BinaryReader(file.FileByteStream))
                {
                    // The position is reset before reading because the normalized stream is left
                    // at its end after being filled. file.Length was taken from that same stream,
                    // so the array matches its size, and disposing the reader closes the stream.
                    file.FileByteStream.Position = 0;
                    detail.FileBytes = new byte[file.Length];
                    br.Read(detail.FileBytes, 0, (int)file.Length);
                }
            }

            // Page one is audited with the image record's own PersonId and Id, regardless of
            // ViewAllowed.
            if (pageNumber == 1)
            {
                AuditLog.Context[Session.SessionId].ChartSummary.ImageViewed(
                    pid: image.PersonId,
                    patName: patientFullName,
                    docId: image.Id,
                    desc: image.Description,
                    dos: image.EncounterTime);
            }

            // return patient image page detail object
            return detail;
        }
        #endregion

        #region GetIcsPageDetail
        /// <summary>
        /// Get Ics page detail.
        /// </summary>
        /// <param name="personId">
        /// Person Id.
        /// </param>
        /// <param name="icsImageId">
        /// Ics Image Id.
        /// </param>
        /// <param name="pageNumber">
        /// Page Number.
        /// </param>
        /// <returns>
        /// <see cref="PatientIcsPageDetail"/>.
        /// </returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public PatientIcsPageDetail GetIcsPageDetail(Guid personId, Guid icsImageId, int pageNumber)
        {
            // create patient Ics page detail object
            var detail = new PatientIcsPageDetail
            {
                ViewAllowed = this.Session.User.HasPermission(PermissionType.Enterprise, PermissionTokenType.Permissions, PermPos.ViewImageDocs)
            };

            // Returns ICS page bytes through FetchFile's ICS annotation path when the user holds
            // ViewImageDocs. TotalPages and CurrentPage are not filled on this result. Every
            // positive page number is audited, whether or not viewing was allowed; page zero or a
            // negative page skips both the lookup and the audit.
            if (detail.ViewAllowed)
            {
                // request for FileMover to get ehr document file
                var request = new FetchRequest()
                {
                    EntityId = icsImageId,
                    repository = DocumentRepository.Ics,
                    FrameNbr = pageNumber,
                    ContentFormat = FileFormat.Jpg
                };

                // FetchFile receives the ICS repository, so the page is annotated with
                // ApplyICSAnnotation before normalization.
                var file = this.FetchFile(request);

                // read the fetched file stream into the byte array
                using (var br = new BinaryReader(file.FileByteStream))
                {
                    // The position is reset for the same reason as in the image page: the
                    // normalized stream is left at its end after being filled.
                    file.FileByteStream.Position = 0;
                    detail.FileBytes = new byte[file.Length];
                    br.Read(detail.FileBytes, 0, (int)file.Length);
                }
            }

            // test if page number greater than 0
            if (pageNumber > 0)
            {
                IEnumerable<PatientIcsDocument> icsDocuments;
                string patientFullName;
                // Based on if we're dealing with enterprise chart, fetch ICS Patient Documents
                if (personId != this.Session.GetContext<MobileContext>().PersonId)
                {
                    icsDocuments = this.GetIcsImages(personId);
                    // Get the person demographic details
                    using (var personDataAccess = new PersonDataAccess(Session))
                    {
                        var patient = personDataAccess.Get(personId, Guid.Empty);
                        patientFullName = Formatter.ToFullName(patient.LastName, patient.FirstName, patient.MiddleName);
                    }
                }
                else
                {
                    // try to get ics image from chart
                    var chart = this.Session.GetContext<ClinicalContext>().Chart;
                    icsDocuments = chart.IcsDocuments;
                    patientFullName = Formatter.ToFullName(chart.Person.LastName, chart.Person.FirstName, chart.Person.MiddleName);
                }

                // The ICS record is needed only for the audit fields, and Single throws if the id
                // is missing or duplicated in the person's ICS documents.
                var icsDoc = icsDocuments.Where(i => i.IcsPatientDocumentId == icsImageId).Single();

                AuditLog.Context[Session.SessionId].Ics.PageViewed(
                   legacyPatientId: icsDoc.PersonId,
                   patientIcsImageId: icsDoc.IcsPatientDocumentId,
                   icsId: icsDoc.IcsPatientDocumentId,
                   patientFullName: patientFullName,
                   collectionLocation: icsDoc.Nbr,
                   pageNumber: pageNumber);
            }

            return detail;
        }
        #endregion

        #region CreateEmrImageSignatureAnnotation
        /// <summary>
        /// Create EMR Image Signature Annotation.
        /// </summary>
        /// <param name="personId">
        /// Person Id.
        /// </param>
        /// <param name="signOffProviderId">
        /// Sign Off Provider Id.
        /// </param>
        /// <param name="imageId">
        /// Image Id.
        /// </param>
        [OperationBehavior(TransactionScopeRequired = false)]
        public void CreateEmrImageSignatureAnnotation(Guid personId, Guid signOffProviderId, Guid imageId)
        {
            // get the image associated with the imageId
            var imageDetail = this.GetImagePageDetail(
                personId,
                imageId,
                1);

            // Create Temp File
            var imageFilePath = Path.GetTempFileName();
            // Signs page one of an image. The page is fetched through GetImagePageDetail, which
            // also writes an image-view audit, then written to a temp file that the annotation
            // helper reads. GetTempFileName already creates an empty file, so FileMode.Create
            // truncates and reuses it. Without ViewImageDocs, FileBytes is null and
            // BinaryWriter.Write throws ArgumentNullException before anything is stored.
            using (var fileWriter = new BinaryWriter(File.Open(imageFilePath, FileMode.Create)))
            {
                fileWriter.Write(imageDetail.FileBytes);
            }

            // The data access is scoped by the session's enterprise, practice, user and time zone.
            // It supplies the annotation preferences, the server time and the final insert.
            var dataAccess = new ECLPatientDataAccess(this.Session.User.EnterpriseId, this.Session.User.PracticeId, this.Session.User.UserId.ToString(), this.Session.TimeZone);

            using (dataAccess)
            {
                // get signature preferences
                var preferences = dataAccess.GetAnnotationPreferences();

                // get the server date time
                var serverDate = dataAccess.GetServerDateTime();

                // build the comment string and create the signature annotation
                var signOffProvider = ListCache.Lists.Providers.Where(p => p.ProviderId == signOffProviderId).Single();

                var signOffProviderName = Formatter.ToFullName(signOffProvider.LastName, signOffProvider.FirstName, signOffProvider.MiddleName);

                // Single requires the sign-off provider to appear exactly once in the cached
                // provider list and the session user exactly once in the cached user list.
                // Otherwise InvalidOperationException is thrown and no annotation is saved.
                var cachedUser = ListCache.Lists.Users.Where(u => u.UserId == this.Session.User.UserId).Single();

                // The displayed name is formatted first name first. The comparison below formats
                // the same user last name first, matching the argument order used for the
                // provider's name.
                var cachedUserName = Formatter.ToFullName(cachedUser.FirstName, cachedUser.LastName, cachedUser.MiddleInitial);

                // Resource.ProviderSignature receives the user's name as its format argument. The
                // server date, not the local clock, is appended after a space.
                var comment = string.Format(Resource.ProviderSignature, cachedUserName) + " " + serverDate;

                // The case-insensitive comparison detects signing on someone else's behalf. If the
                // sign-off provider's formatted name differs from the user's, an on-behalf-of
                // clause naming the provider is appended; signing as oneself leaves it out.
                if (string.Compare(signOffProviderName, Formatter.ToFullName(cachedUser.LastName, cachedUser.FirstName, cachedUser.MiddleInitial), true) != 0)
                {
                    comment = comment + " " + string.Format(Resource.OnBehalfOfSignature, signOffProviderName);
                }

                string base64EncodedSignatureAnnotation;

                // The helper reads the temp image and returns a base64 annotation string shaped by
                // the stored preferences and the comment. That string is what gets stored against
                // the image id.
                using (var signatureHelper = new SignatureAnnotationHelper())
                {
                    base64EncodedSignatureAnnotation = signatureHelper.GetEmrSignaturePreferenceString(
                        imageFilePath,
                        preferences,
                        comment);
                }

                // add the annotation
                dataAccess.AddEmrImageSignatureAnnotation(imageId, base64EncodedSignatureAnnotation);
            }
        }
        #endregion

        #region CreateIcsImageSignatureAnnotation
        /// <summary>
        /// Create ICS Image Signature Annotation.
        /// </summary>
        /// <param name="personId">
        /// Person Id.
        /// </param>
        /// <param name="icsImageId">
        /// Ics Image Id.
        /// </param>
        /// <param name="pageId">
        /// Page Id.
        /// </param>
        /// <param name="signOffProviderId">
        /// Sign Off Provider Id.
        /// </param>
        [OperationBehavior(TransactionScopeRequired = false)]
        public void CreateIcsImageSignatureAnnotation(Guid personId, Guid icsImageId, Guid pageId, Guid signOffProviderId)
        {
            // get the image associated with the imageId
            var imageDetail = this.GetIcsPageDetail(
                personId,
                icsImageId,
                1);

            // Create Temp File
            var imageFilePath = Path.GetTempFileName();
            // Follows the image signing flow, but for ICS. Page one is fetched through
            // GetIcsPageDetail, which also writes an ICS page audit, and the annotation is stored
            // as a byte blob against both the ICS image id and the caller's pageId. The pageId
            // only goes to storage; the image bytes always come from page one.
            using (var fileWriter = new BinaryWriter(File.Open(imageFilePath, FileMode.Create)))
            {
                fileWriter.Write(imageDetail.FileBytes);
            }

            // The data access gets the same session scoping as in the image signing method, and it
            // is disposed when the using block ends.
            var dataAccess = new ECLPatientDataAccess(this.Session.User.EnterpriseId, this.Session.User.PracticeId, this.Session.User.UserId.ToString(), this.Session.TimeZone);

            using (dataAccess)
            {
                // get preferences
                var preferences = dataAccess.GetAnnotationPreferences();

                // get the server date time
                var serverDate = dataAccess.GetServerDateTime();

                // As in image signing, Single throws unless the provider and the session user each
                // appear exactly once in the cached lists.
                var signOffProvider = ListCache.Lists.Providers.Where(p => p.ProviderId == signOffProviderId).Single();

                var signOffProviderName = Formatter.ToFullName(signOffProvider.LastName, signOffProvider.FirstName, signOffProvider.MiddleName);

                var cachedUser = ListCache.Lists.Users.Where(u => u.UserId == this.Session.User.UserId).Single();

                // The comment uses the first-name-first form. The comparison below uses the
                // last-name-first form to match the provider's formatted name.
                var cachedUserName = Formatter.ToFullName(cachedUser.FirstName, cachedUser.LastName, cachedUser.MiddleInitial);

                var comment = string.Format(Resource.ProviderSignature, cachedUserName) + " " + serverDate;

                // A different sign-off provider, compared without regard to case, adds the
                // on-behalf-of clause naming that provider.
                if (string.Compare(signOffProviderName, Formatter.ToFullName(cachedUser.LastName, cachedUser.FirstName, cachedUser.MiddleInitial), true) != 0)
                {
                    comment = comment + " " + string.Format(Resource.OnBehalfOfSignature, signOffProviderName);
                }

                byte[] blob;

                // Here the helper is created as a service, and it returns raw blob bytes rather
                // than a base64 string.
                using (var signatureHelper = this.CreateService<ISignatureAnnotationHelper>())
                {
                    blob = signatureHelper.GetIcsImageSignatureAnnotationsBlob(
                        imageFilePath,
                        preferences,
                        comment);
                }

                // add the signature annotation
                dataAccess.AddIcsImageSignatureAnnotation(icsImageId, pageId, blob);
            }
        }
        #endregion

        #region CreateEmrDocumentSignatureAnnotation
        /// <summary>
        /// Create EMR Document Signature Annotation.
        /// </summary>
        /// <param name="signOffProviderId">
        /// Sign Off Provider Id.
        /// </param>
        /// <param name="documentId">
        /// Document Id.
        /// </param>
        /// <returns>
        /// <see cref="AnnotationResult"/>.
        /// </returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public AnnotationResult CreateEmrDocumentSignatureAnnotation(Guid signOffProviderId, Guid documentId)
        {
            // Document signing is handed entirely to the engine service. The engine is disposed by
            // the using block after its result is taken.
            IElectronicContentLibEngine eng = CreateService<IElectronicContentLibEngine>();
            AnnotationResult myAnnotationResult;
            using (eng)
            {
                myAnnotationResult = eng.CreateEmrDocumentSignatureAnnotation(signOffProviderId, documentId);
            }

            return myAnnotationResult;
        }
        #endregion

        #region GetSettings
        /// <summary>
        /// Get ECL settings for Person.
        /// </summary>
        /// <param name="personId">
        /// Person Id.
        /// </param>
        /// <returns>
        /// <see cref="ElectronicContentLibSummary"/>.
        /// </returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public ElectronicContentLibSummary GetSettings(Guid personId)
        {
            // Get Chart from CSContext
            int ehrDocuments, ehrImages, icsImages;
            // Counts come from database queries for another person and from the cached chart for
            // the context patient. All three counts are computed whatever ViewImagesAllowed turns
            // out to be.
            if (personId != this.Session.GetContext<MobileContext>().PersonId)
            {
                ehrDocuments = this.GetEhrDocuments(personId).Count();
                ehrImages = this.GetEhrImages(personId).Count();
                icsImages = this.GetIcsImages(personId).Count();
            }
            else
            {
                var chart = this.Session.GetContext<ClinicalContext>().Chart;
                ehrDocuments = chart.PatientDocuments.Count();
                ehrImages = chart.EhrImages.Count();
                icsImages = chart.IcsDocuments.Count();
            }

            // create patient ecl settings object
            var eclSettings = new ElectronicContentLibSummary
            {
                EhrDocumentsCount = ehrDocuments,
                IcsDocumentsCount = icsImages,
                EhrImagesCount = ehrImages,
                ViewImagesAllowed = this.Session.User.HasPermission(PermissionType.Enterprise, PermissionTokenType.Permissions, PermPos.ViewImageDocs)
            };

            // return patient ecl settings
            return eclSettings;
        }
        #endregion

        #region FaxImage
        /// <summary>
        /// Faxes an Image
        /// </summary>
        /// <param name="imageId">The image Id</param>
        /// <param name="patientImagePageDetail">The image page detail</param>
        /// <param name="faxDetails">Contains information required to fax</param>
        /// <param name="patientImageListing">Contains information about the ECL image</param>
        public void FaxImage(Guid imageId, PatientImagePageDetail patientImagePageDetail, FaxDetails faxDetails, PatientImageListing patientImageListing)
        {
            // Faxes every page of an image. Pages 1 through TotalPages are fetched again, each
            // JPEG is converted to a PDF, and the PDFs are joined into one file named by a new
            // GUID in the fax output folder. That GUID then serves as the fax record key, and the
            // per-page PDFs are deleted after concatenation. The caller's FileBytes are not used;
            // every page comes from a fresh fetch.
            List<string> faxedFiles = new List<string>();
            List<PatientImagePageDetail> patientImagePageDetails = new List<PatientImagePageDetail>();

            int currentPage;
            // Pages are one-based: TotalPages 3 fetches pages 1, 2 and 3 in order, and that order
            // becomes the page order of the faxed PDF. Fetching page one also writes an image-view
            // audit.
            for (currentPage = 1; currentPage <= patientImagePageDetail.TotalPages; currentPage++)
            {
                // The parameter is reassigned on each pass, and the loop condition reads
                // TotalPages from it. After the first pass, the bound is therefore the page count
                // returned by the fresh fetch, not the caller's value.
                patientImagePageDetail = this.GetImagePageDetail(patientImageListing.PersonId, imageId, currentPage);
                patientImagePageDetails.Add(patientImagePageDetail);
            }

            IImageProcessor imageProcessor = this.CreateService<IImageProcessor>();

            using (imageProcessor)
            {
                foreach (PatientImagePageDetail patientImagePageDetail1 in patientImagePageDetails)
                {
                    // Each page's bytes go into a memory stream that is rewound to position 0, so
                    // the converter reads from the start.
                    using (var ms = new System.IO.MemoryStream())
                    {
                        ms.Write(patientImagePageDetail1.FileBytes, 0, patientImagePageDetail1.FileBytes.Length);
                        ms.Flush();
                        ms.Position = 0;

                        // convert jpg file to Pdf format - used for Faxing
                        var conversionDetails = new ConversionInfo
                        {
                            InputFileStream = ms,
                            InputFormat = FileFormat.Jpg,
                            OutputFormat = FileFormat.Pdf
                        };

                        // The converter writes each PDF to its own output path. The list keeps
                        // those paths in page order for concatenation.
                        ConversionOutput pdfConversionOutput = imageProcessor.ConvertFormat(conversionDetails);

                        faxedFiles.Add(pdfConversionOutput.OutputFilePath);
                    }
                }
            }

            // Combine pdf outfiles into one pdf file
            Guid tempFileName = Guid.NewGuid();

            string destinationFolder = PreferenceHelper.GetUniversalPreference<string>(string.Empty, UniversalPreferenceKey.FaxPrintOutputLocation);

            // The combined file is the fax folder, a backslash, the GUID and ".pdf". The same GUID
            // and folder are passed to CreateFaxFile later, so the name and the record stay
            // linked.
            string outputFile = destinationFolder + "\\" + tempFileName + ".pdf";

            // The Aspose license is loaded from Aspose.Pdf.lic in the application base directory
            // before PdfFileEditor is used.
            License asposeLicense = new License();
            asposeLicense.SetLicense(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Aspose.Pdf.lic"));

            PdfFileEditor pdfEditor = new PdfFileEditor();
            // Concatenate joins the input PDFs in array order into the output file, so the page
            // order from the fetch loop is preserved.
            pdfEditor.Concatenate(faxedFiles.ToArray(), outputFile);

            // The intermediate PDFs are removed only after concatenation, and only the ones that
            // still exist.
            foreach (string file in faxedFiles)
            {
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
            }

            // The fax record and audit use the location and person from the session's
            // MobileContext, not the PersonId on the image listing that drove the page fetches.
            Guid locationId = this.Session.GetContext<MobileContext>().LocationId;

            Guid personId = this.Session.GetContext<MobileContext>().PersonId;

            FaxDataAccess faxDataAccess = new FaxDataAccess(this.Session);
            using (faxDataAccess)
            {
                // The fax is recorded with status Pending and record type ImageMasterTable. The
                // GUID file name doubles as the record key, and the image id is stored as text
                // alongside the encounter id.
                faxDataAccess.AddToFaxResult(
                    tempFileName,
                    this.Session.User.EnterpriseId,
                    this.Session.User.PracticeId,
                    locationId,
                    this.Session.User.UserId,
                    faxDetails.PharmacyChiefName,
                    string.Empty,
                    faxDetails.DestinationFaxNo,
                    faxDetails.CoverPage,
                    "Pending",
                    FaxDataAccess.EnumFaxRecordType.ImageMasterTable.ToString(),
                    string.Empty,
                    string.Empty,
                    string.Empty,
                    string.Empty,
                    string.Empty,
                    personId,
                    faxDetails.Prefix1ForFax,
                    faxDetails.IncludeCoverPage,
                    patientImageListing.EncounterId,
                    imageId.ToString());

                faxDataAccess.AddToAudit(
                    personId,
                    this.Session.User.UserId,
                    faxDetails.CoverPage,
                    FaxDataAccess.EnumFaxRecordType.ImageMasterTable.ToString(),
                    faxDetails.PharmacyChiefName,
                    this.Session.User.EnterpriseId,
                    this.Session.User.PracticeId,
                    faxDetails.DestinationFaxNo,
                    patientImageListing.EncounterId,
                    imageId.ToString());

                // The sender name and enterprise are written onto the caller's FaxDetails before
                // CreateFaxFile, so the same object leaves this method changed.
                faxDetails.FromName = this.Session.User.UserName;
                faxDetails.FromEnterprise = this.Session.User.EnterpriseName;

                string sentItemsPath = PreferenceHelper.GetUniversalPreference<string>(string.Empty, UniversalPreferenceKey.SENTITEMS);
                faxDataAccess.CreateFaxFile(
                    tempFileName,
                    destinationFolder,
                    sentItemsPath,
                    faxDetails,
                    FaxDataAccess.EnumFaxFileType.PDF,
                    FaxDataAccess.EnumFaxRecordType.ImageMasterTable,
                    faxDetails.CoverPage,
                    imageId);
            }

            // A single confirmation is stored in MobileContext, replacing any earlier list.
            // GetConfirmationMessages returns it once and then clears it.
            this.Session.GetContext<MobileContext>().ConfirmationItemType = ConfirmationItemType.Fax;

            ConfirmationMessage confirmationMessage = new ConfirmationMessage()
            {
                ConfirmationAction = ConfirmationAction.ImageFaxSuccess,
                ItemDescription = patientImageListing.Description,
                ItemId = patientImageListing.Id,
                ItemSelectable = true
            };

            var confirmationMessages = new List<ConfirmationMessage>();
            confirmationMessages.Add(confirmationMessage);
            this.Session.GetContext<MobileContext>().ConfirmationMessages = confirmationMessages;
        } 
        #endregion

        #region FaxIcsImage
        /// <summary>
        /// Faxes an ICS Image
        /// </summary>
        /// <param name="icsImageId">The Ics image Id</param>
        /// <param name="patientIcsPageDetail">The page details</param>
        /// <param name="faxDetails">Contains information required to fax</param>
        /// <param name="patientIcsImageListing">Contains information about the ECL image</param>
        public void FaxIcsImage(Guid icsImageId, PatientIcsPageDetail patientIcsPageDetail, FaxDetails faxDetails, PatientIcsImageListing patientIcsImageListing)
        {
            // Follows the FaxImage flow for ICS pages. Every page from 1 to the passed TotalPages
            // is fetched through GetIcsPageDetail, which audits each page, converted from JPEG to
            // PDF, joined, and recorded with record type ICSSDTable.
            List<string> faxedFiles = new List<string>();
            List<PatientIcsPageDetail> patientIcsPageDetails = new List<PatientIcsPageDetail>();

            int currentPage;
            // Unlike FaxImage, each fetched detail goes into a new local, so the loop bound stays
            // the caller's TotalPages; GetIcsPageDetail does not set TotalPages on what it
            // returns.
            for (currentPage = 1; currentPage <= patientIcsPageDetail.TotalPages; currentPage++)
            {
                var detail = this.GetIcsPageDetail(patientIcsImageListing.PersonId, icsImageId, currentPage);
                patientIcsPageDetails.Add(detail);
            }

            IImageProcessor imageProcessor = this.CreateService<IImageProcessor>();

            using (imageProcessor)
            {
                foreach (PatientIcsPageDetail individualPatientIcsPageDetail in patientIcsPageDetails)
                {
                    using (var ms = new System.IO.MemoryStream())
                    {
                        ms.Write(individualPatientIcsPageDetail.FileBytes, 0, individualPatientIcsPageDetail.FileBytes.Length);
                        ms.Flush();
                        ms.Position = 0;

                        // convert jpg file to Pdf format - used for Faxing
                        var conversionDetails = new ConversionInfo
                        {
                            InputFileStream = ms,
                            InputFormat = FileFormat.Jpg,
                            OutputFormat = FileFormat.Pdf
                        };

                        // Output paths are collected in page order, so the combined PDF follows
                        // the order of the fetch loop.
                        ConversionOutput pdfConversionOutput = imageProcessor.ConvertFormat(conversionDetails);
                        faxedFiles.Add(pdfConversionOutput.OutputFilePath);
                    }
                }
            }

            // Combine pdf outfiles into one pdf file
            Guid tempFileName = Guid.NewGuid();

            string destinationFolder = PreferenceHelper.GetUniversalPreference<string>(string.Empty, UniversalPreferenceKey.FaxPrintOutputLocation);

            string outputFile = destinationFolder + "\\" + tempFileName + ".pdf";

            License asposeLicense = new License();
            asposeLicense.SetLicense(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Aspose.Pdf.lic"));

            PdfFileEditor pdfEditor = new PdfFileEditor();
            pdfEditor.Concatenate(faxedFiles.ToArray(), outputFile);

            foreach (string file in faxedFiles)
            {
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
            }

            Guid locationId = this.Session.GetContext<MobileContext>().LocationId;

            // As in FaxImage, the fax is attributed to the MobileContext person and location, not
            // to the listing's PersonId.
            Guid personId = this.Session.GetContext<MobileContext>().PersonId;
            FaxDataAccess faxDataAccess = new FaxDataAccess(this.Session);
            using (faxDataAccess)
            {
                faxDataAccess.AddToFaxResult(
                    tempFileName,
                    this.Session.User.EnterpriseId,
                    this.Session.User.PracticeId,
                    locationId,
                    this.Session.User.UserId,
                    faxDetails.PharmacyChiefName,
                    string.Empty,
                    faxDetails.DestinationFaxNo,
                    faxDetails.CoverPage,
                    "Pending",
                    FaxDataAccess.EnumFaxRecordType.ICSSDTable.ToString(),
                    string.Empty,
                    string.Empty,
                    string.Empty,
                    string.Empty,
                    string.Empty,
                    personId,
                    faxDetails.Prefix1ForFax,
                    faxDetails.IncludeCoverPage,
                    patientIcsImageListing.EncounterId,
                    icsImageId.ToString());

                faxDataAccess.AddToAudit(
                    personId,
                    this.Session.User.UserId,
                    faxDetails.CoverPage,
                    FaxDataAccess.EnumFaxRecordType.ICSSDTable.ToString(),
                    faxDetails.PharmacyChiefName,
                    this.Session.User.EnterpriseId,
                    this.Session.User.PracticeId,
                    faxDetails.DestinationFaxNo,
                    patientIcsImageListing.EncounterId,
                    icsImageId.ToString());

                faxDetails.FromName = this.Session.User.UserName;
                faxDetails.FromEnterprise = this.Session.User.EnterpriseName;

                string sentItemsPath = PreferenceHelper.GetUniversalPreference<string>(string.Empty, UniversalPreferenceKey.SENTITEMS);

                faxDataAccess.CreateFaxFile(
                    tempFileName,
                    destinationFolder,
                    sentItemsPath,
                    faxDetails,
                    FaxDataAccess.EnumFaxFileType.PDF,
                    FaxDataAccess.EnumFaxRecordType.ICSSDTable,
                    faxDetails.CoverPage,
                    icsImageId);
            }

            // The confirmation uses item type IcsImageFax, for which GetConfirmationMessages
            // requires a non-empty list, and the action FaxSuccess rather than ImageFaxSuccess.
            this.Session.GetContext<MobileContext>().ConfirmationItemType = ConfirmationItemType.IcsImageFax;

            ConfirmationMessage confirmationMessage = new ConfirmationMessage()
            {
                ConfirmationAction = ConfirmationAction.FaxSuccess,
                ItemDescription = patientIcsImageListing.Description,
                ItemId = patientIcsImageListing.Id,
                ItemSelectable = true
            };

            var confirmationMessages = new List<ConfirmationMessage>();
            confirmationMessages.Add(confirmationMessage);
            this.Session.GetContext<MobileContext>().ConfirmationMessages = confirmationMessages;
        }
        #endregion

        #region FaxDocument
        /// <summary>
        /// Faxes a document
        /// </summary>
        /// <param name="documentId">The document ID</param>
        /// <param name="documentPageDetail">document page detail</param>
        /// <param name="faxDetails">Contains information required to fax</param>
        /// <param name="patientDocumentListing">Contains information about the ECL document</param>
        public void FaxDocument(Guid documentId, PatientDocumentPageDetail documentPageDetail, FaxDetails faxDetails, PatientDocumentListing patientDocumentListing)
        {
            // Faxes a document in its stored format rather than as PDF pages. The stored file is
            // retrieved, ConvertDocumentForFaxing produces a temp file, and that file is copied
            // into the fax output folder under a new GUID. Its extension is derived from the input
            // format, and a DMRMasterTable fax record and audit are written. Of the page detail,
            // only CurrentPage is used.
            var request = new FetchRequest()
            {
                EntityId = documentId,
                repository = DocumentRepository.Document,
                FrameNbr = documentPageDetail.CurrentPage,
                ContentFormat = FileFormat.Jpg
            };

            NGFileInfo file;
            // Here the file mover runs in-process through InProcServiceStreamed and is asked for
            // the frame equal to the detail's CurrentPage.
            using (var filemover = new InProcServiceStreamed<FileMover, IFileMover>())
            {
                file = filemover.Proxy.Retrieve(request);
            }

            var conversionInfo = new EHRDocumentPageConversionInfo()
            {
                InputFileStream = file.FileByteStream,
                OutputFileFormat = request.ContentFormat,
                InputFileFormat = file.BinaryType,
                PageNumber = documentPageDetail.CurrentPage
            };

            EHRDocumentPageOutput pageOutput;
            using (var imageProcessor = this.CreateService<IImageProcessor>())
            {
                // The processor is disposed right after conversion; only the output's temp file
                // path is used afterwards.
                pageOutput = imageProcessor.ConvertDocumentForFaxing(conversionInfo);
            }

            Guid tempFileName = Guid.NewGuid();

            string destinationFolder = PreferenceHelper.GetUniversalPreference<string>(string.Empty, UniversalPreferenceKey.FaxPrintOutputLocation);

            // Extensions follow the input format: Rtf gives ".RTF", Doc gives ".doc", and any
            // other format uses its enum name, so FileFormat.Pdf would give ".Pdf".
            string ext = conversionInfo.InputFileFormat == FileFormat.Rtf ? "RTF" : conversionInfo.InputFileFormat.ToString();
            if (file.BinaryType == FileFormat.Doc)
            {
                ext = "doc";
            }

            string outputFile = destinationFolder + "\\" + tempFileName + string.Format(".{0}", ext);

            // The converted temp file is moved by copying then deleting, and only if it exists.
            // When it does not, the fax record is still written but no file lands in the output
            // folder.
            if (File.Exists(pageOutput.OutputTempFilePath))
            {
                File.Copy(pageOutput.OutputTempFilePath, outputFile);
                File.Delete(pageOutput.OutputTempFilePath);
            }

            var locationId = this.Session.GetContext<MobileContext>().LocationId;

            Guid personId = this.Session.GetContext<MobileContext>().PersonId;

            FaxDataAccess faxDataAccess = new FaxDataAccess(this.Session);
            using (faxDataAccess)
            {
                // Save to Fax master table
                faxDataAccess.AddToFaxResult(
                    tempFileName,
                    this.Session.User.EnterpriseId,
                    this.Session.User.PracticeId,
                    locationId,
                    this.Session.User.UserId,
                    faxDetails.PharmacyChiefName,
                    string.Empty,
                    faxDetails.DestinationFaxNo,
                    faxDetails.CoverPage,
                    "Pending",
                    FaxDataAccess.EnumFaxRecordType.DMRMasterTable.ToString(),
                    string.Empty,
                    string.Empty,
                    string.Empty,
                    string.Empty,
                    string.Empty,
                    personId,
                    faxDetails.Prefix1ForFax,
                    faxDetails.IncludeCoverPage,
                    patientDocumentListing.EncounterId,
                    documentId.ToString());

                faxDataAccess.AddToAudit(
                    personId,
                    this.Session.User.UserId,
                    faxDetails.CoverPage,
                    FaxDataAccess.EnumFaxRecordType.DMRMasterTable.ToString(),
                    faxDetails.PharmacyChiefName,
                    this.Session.User.EnterpriseId,
                    this.Session.User.PracticeId,
                    faxDetails.DestinationFaxNo,
                    patientDocumentListing.EncounterId,
                    documentId.ToString());

                faxDetails.FromName = this.Session.User.UserName;
                faxDetails.FromEnterprise = this.Session.User.EnterpriseName;

                // The file type passed to CreateFaxFile is RTF for Rtf input and Doc for every
                // other input, including formats that received a different extension above.
                var documentFileType = conversionInfo.InputFileFormat == FileFormat.Rtf ? FaxDataAccess.EnumFaxFileType.RTF : FaxDataAccess.EnumFaxFileType.Doc; 
                string sentItemsPath = PreferenceHelper.GetUniversalPreference<string>(string.Empty, UniversalPreferenceKey.SENTITEMS);
                faxDataAccess.CreateFaxFile(
                    tempFileName,
                    destinationFolder,
                    sentItemsPath,
                    faxDetails,
                    documentFileType,
                    FaxDataAccess.EnumFaxRecordType.DMRMasterTable,
                    faxDetails.CoverPage,
                    documentId);
            }

            // The confirmation uses item type IcsImageFax, so GetConfirmationMessages returns it
            // only while the stored list is non-empty.
            this.Session.GetContext<MobileContext>().ConfirmationItemType = ConfirmationItemType.IcsImageFax;

            ConfirmationMessage confirmationMessage = new ConfirmationMessage()
            {
                ConfirmationAction = ConfirmationAction.FaxSuccess,
                ItemDescription = patientDocumentListing.Description,
                ItemId = patientDocumentListing.Id,
                ItemSelectable = true
            };

            var confirmationMessages = new List<ConfirmationMessage>();
            confirmationMessages.Add(confirmationMessage);
            this.Session.GetContext<MobileContext>().ConfirmationMessages = confirmationMessages;
        }
        #endregion

        #region FaxECLDocument
        /// <summary>
        /// Faxes an ECL Document
        /// </summary>
        /// <param name="itemid">The Id of the item</param>
        /// <param name="faxDetails">Contains information required to fax</param>
        /// <param name="itemPageDetail">Contains information about the ECL item page detail</param>
        /// <param name="patientECLListing">Contains information about the ECL listing</param>
        public void FaxECLDocument(Guid itemid, FaxDetails faxDetails, ECLItemPageDetail itemPageDetail, PatientECLListing patientECLListing)
        {
            // Adapts the generic ECL item and listing into the type-specific contracts, then
            // dispatches on ItemType; any other ItemType does nothing. The image and ICS paths use
            // TotalPages to fetch every page again, while the document path uses only CurrentPage.
            switch (itemPageDetail.ItemType)
            {
                case DocumentRepository.Ics:
                    PatientIcsPageDetail icsPageDetail = new PatientIcsPageDetail()
                    {
                        FileBytes = itemPageDetail.FileBytes,
                        TotalPages = itemPageDetail.TotalPages,
                        ViewAllowed = itemPageDetail.ViewAllowed,
                        CurrentPage = itemPageDetail.CurrentPage
                    };

                    // PageOneId is filled with the listing id and PersonId with the page detail's
                    // person, so the ICS listing can be built without another lookup.
                    PatientIcsImageListing icsImageListing = new PatientIcsImageListing()
                    {
                        Categories = patientECLListing.Categories,
                        CreateTimestamp = patientECLListing.CreateTimestamp,
                        CreateTimeZoneAbbreviation = patientECLListing.CreateTimeZoneAbbreviation,
                        Description = patientECLListing.Description,
                        EncounterDateTime = patientECLListing.EncounterDateTime,
                        EncounterId = patientECLListing.EncounterId,
                        EncounterTimeZoneAbbreviation = patientECLListing.EncounterTimeZoneAbbreviation,
                        Id = patientECLListing.Id,
                        PageOneId = patientECLListing.Id,
                        PersonId = itemPageDetail.PersonId,
                        TotalPages = itemPageDetail.TotalPages
                    };

                    this.FaxIcsImage(itemid, icsPageDetail, faxDetails, icsImageListing);
                    break;

                case DocumentRepository.Document:
                    // FaxAllowed is copied across, but FaxDocument does not read it.
                    PatientDocumentPageDetail docPageDetail = new PatientDocumentPageDetail()
                    {
                        FileBytes = itemPageDetail.FileBytes,
                        TotalPages = itemPageDetail.TotalPages,
                        ViewAllowed = itemPageDetail.ViewAllowed,
                        CurrentPage = itemPageDetail.CurrentPage,
                        FaxAllowed = itemPageDetail.FaxAllowed
                    };

                    PatientDocumentListing docListing = new PatientDocumentListing()
                    {
                        Categories = patientECLListing.Categories,
                        Description = patientECLListing.Description,
                        EncounterDateTime = patientECLListing.EncounterDateTime,
                        EncounterId = patientECLListing.EncounterId,
                        EncounterTimeZoneAbbreviation = patientECLListing.EncounterTimeZoneAbbreviation,
                        Id = patientECLListing.Id,
                        PersonId = itemPageDetail.PersonId,
                        ViewAllowed = patientECLListing.ViewAllowed
                    };

                    // The item id is passed separately from the listing, and FaxDocument uses it
                    // for the retrieval and the fax record.
                    this.FaxDocument(itemid, docPageDetail, faxDetails, docListing);
                    break;

                case DocumentRepository.Image:
                    PatientImagePageDetail imagePageDetail = new PatientImagePageDetail()
                    {
                        FileBytes = itemPageDetail.FileBytes,
                        TotalPages = itemPageDetail.TotalPages,
                        ViewAllowed = itemPageDetail.ViewAllowed,
                        CurrentPage = itemPageDetail.CurrentPage,
                        FaxAllowed = itemPageDetail.FaxAllowed
                    };

                    PatientImageListing imageListing = new PatientImageListing()
                    {
                        Categories = patientECLListing.Categories,
                        Description = patientECLListing.Description,
                        EncounterDateTime = patientECLListing.EncounterDateTime,
                        EncounterId = patientECLListing.EncounterId,
                        EncounterTimeZoneAbbreviation = patientECLListing.EncounterTimeZoneAbbreviation,
                        Id = patientECLListing.Id,
                        PersonId = itemPageDetail.PersonId
                    };

                    this.FaxImage(itemid, imagePageDetail, faxDetails, imageListing);
                    break;
            }
        } 
        #endregion

        #region GetFaxUniversalPreferences
        /// <summary>
        /// Gets the Fax Universal Preferences
        /// </summary>
        /// <returns>A <see cref="FaxPreferences"/> Data contract</returns>
        public FaxPreferences GetFaxUniversalPreferences()
        {
            // Both preferences are read with false as their default, so a missing setting means
            // cover pages are disabled and not sent by default.
            FaxPreferences faxPreferences = new FaxPreferences()
            {
                EnableFaxCoverPage = PreferenceHelper.GetUniversalPreference<bool>(false, UniversalPreferenceKey.EnableFaxCoverPage),
                SendFaxCoverPageByDefault = PreferenceHelper.GetUniversalPreference<bool>(false, UniversalPreferenceKey.SendFaxCoverPageByDefault)
            };

            return faxPreferences;
        } 
        #endregion

        #region GetConfirmationMessages
        /// <summary>
        /// Gets the confirmation messages
        /// </summary>
        /// <returns>A enumerable of <see cref="ConfirmationMessage"/></returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<ConfirmationMessage> GetConfirmationMessages()
        {
            // Hands out stored confirmations once. With item type Fax the stored list is returned
            // as it is, even if empty or null; with IcsImageFax only a non-empty list is returned;
            // any other type returns null. The context is reset either way, so a second call
            // returns null.
            IEnumerable<ConfirmationMessage> confirmationMessagesToReturn = null;

            // For example, after FaxDocument stores one message under IcsImageFax, the first call
            // returns that one-item list and the next call finds type None and returns null.
            if (this.Session.GetContext<MobileContext>().ConfirmationItemType == ConfirmationItemType.Fax ||
                (this.Session.GetContext<MobileContext>().ConfirmationItemType == ConfirmationItemType.IcsImageFax &&
                this.Session.GetContext<MobileContext>().ConfirmationMessages != null &&
                this.Session.GetContext<MobileContext>().ConfirmationMessages.Any()))
            {
                confirmationMessagesToReturn = this.Session.GetContext<MobileContext>().ConfirmationMessages;
            }

            // Reset the confirmation message as we never need to display it more than once
            this.Session.GetContext<MobileContext>().ConfirmationItemType = ConfirmationItemType.None;
            // Resetting to an empty list rather than null keeps later Any() checks from throwing,
            // and they stay false until a fax stores a new list.
            this.Session.GetContext<MobileContext>().ConfirmationMessages = new List<ConfirmationMessage>();

            return confirmationMessagesToReturn;
        }
        #endregion
        #region GetEhrDocuments
        /// <summary>
        /// Gets the documents for the specfied person
        /// </summary>
        /// <param name="personId">The person Id</param>
        /// <returns>An enumerable of <see cref="PatientDocument"/></returns>
        private IEnumerable<PatientDocument> GetEhrDocuments(Guid personId)
        {
            // Enterprise charts are read by person only; other charts are limited to the session's
            // enterprise and practice. The query result is returned from inside the using block as
            // the data access produced it, without a ToArray call.
            bool isEnterpriseChart;
            using (var pra = new PersonRules())
            {
                isEnterpriseChart = pra.IsEnterpriseChart(this.Session.User.EnterpriseId, personId);
            }

            var dataAccess = new ECLPatientDataAccess(this.Session.User.EnterpriseId, this.Session.User.PracticeId, this.Session.User.UserId.ToString(), this.Session.TimeZone);
            using (dataAccess)
            {
                // The enterprise-chart flag picks the overload: person only for enterprise charts,
                // and person plus the session's enterprise and practice for the rest.
                if (isEnterpriseChart)
                {
                    return dataAccess.GetPatientDocuments(personId);
                }

                return dataAccess.GetPatientDocuments(personId, this.Session.User.EnterpriseId, this.Session.User.PracticeId);
            }
        }
        #endregion

        #region GetEhrImages
        /// <summary>
        /// Gets the Images for the specified person
        /// </summary>
        /// <param name="personId">The person Id</param>
        /// <returns>An enumerable of <see cref="PatientImage"/></returns>
        private IEnumerable<PatientImage> GetEhrImages(Guid personId)
        {
            // Chooses between person-only and enterprise-and-practice scoped image queries in the
            // same way as GetEhrDocuments.
            bool isEnterpriseChart;
            using (var pra = new PersonRules())
            {
                isEnterpriseChart = pra.IsEnterpriseChart(this.Session.User.EnterpriseId, personId);
            }

            var dataAccess = new ECLPatientDataAccess(this.Session.User.EnterpriseId, this.Session.User.PracticeId, this.Session.User.UserId.ToString(), this.Session.TimeZone);
            using (dataAccess)
            {
                if (isEnterpriseChart)
                {
                    // ToArray materializes the images before the data access is disposed at the
                    // end of the using block, so callers can enumerate the result repeatedly.
                    return dataAccess.GetPatientImages(personId).ToArray();
                }

                return dataAccess.GetPatientImages(personId, this.Session.User.EnterpriseId, this.Session.User.PracticeId).ToArray();
            }
        }
        #endregion

        #region GetIcsImages
        /// <summary>
        /// Gets the ICS images
        /// </summary>
        /// <param name="personId">The person Id</param>
        /// <returns>An enumerable of <see cref="PatientIcsDocument"/></returns>
        private IEnumerable<PatientIcsDocument> GetIcsImages(Guid personId)
        {
            // Unlike the document and image helpers, this one passes the enterprise-chart flag
            // into a single query instead of choosing between overloads.
            bool isEnterpriseChart;
            using (var pra = new PersonRules())
            {
                isEnterpriseChart = pra.IsEnterpriseChart(this.Session.User.EnterpriseId, personId);
            }

            var dataAccess = new ECLPatientDataAccess(this.Session.User.EnterpriseId, this.Session.User.PracticeId, this.Session.User.UserId.ToString(), this.Session.TimeZone);
            using (dataAccess)
            {
                // The ICS documents are materialized with ToArray before the data access is
                // disposed.
                return dataAccess.GetPatientIcsDocuments(personId, isEnterpriseChart).ToArray();
            }
        } 
        #endregion

        #region FetchFile
        /// <summary>
        /// Fetches the document page requested.
        /// </summary>
        /// <param name="request">Fetch request.</param>
        /// <returns>
        /// Represents the binary data for the document page returned from the file mover.
        /// </returns>
        private NGFileInfo FetchFile(FetchRequest request)
        {
            // Turns a fetch request into a normalized JPEG page stream. The stored file is
            // retrieved, the requested page is annotated or rendered according to the repository,
            // and the converter's output file is opened and capped to letter size. The returned
            // NGFileInfo is repointed at that stream, with TotalPages and Length describing the
            // converted page. The output file is deleted only when the service operation
            // completes, because the returned stream may still be reading it.
            NGFileInfo file;

            // call ProviderPortal FileMover - pass ID and item type
            using (var filemover = this.CreateService<IFileMover>())
            {
                // The file mover is disposed right after Retrieve, but the returned file's
                // FileByteStream is still consumed by the conversion below.
                file = filemover.Retrieve(request);
            }

            // call ImageProcessor ApplyEhrAnnotation
            var imageProcessor = this.CreateService<IImageProcessor>();
            using (imageProcessor)
            {
                // call imageProcessor.ApplyEHRAnnotation - pass file stream
                var conversionInfo = new EHRDocumentPageConversionInfo()
                {
                    EntityID = request.EntityId,
                    InputFileStream = file.FileByteStream,
                    InputFileFormat = file.BinaryType,
                    OutputFileFormat = request.ContentFormat,
                    PageNumber = request.FrameNbr,
                };

                // Any repository other than Ics, Document or Image leaves convertedPageOutput
                // null, and reading its TotalPages below then throws NullReferenceException.
                ConversionOutput convertedPageOutput = null;
                switch (request.repository)
                {
                    case DocumentRepository.Ics:
                        // If annotating an ICS page
                        convertedPageOutput = imageProcessor.ApplyICSAnnotation(conversionInfo);
                        break;
                    case DocumentRepository.Document:
                        // If annotating an document page
                        EHRDocumentPageOutput pageOutput = imageProcessor.ConvertDocumentPageToImage(conversionInfo);

                        // Document pages are rendered to an image and wrapped in a
                        // ConversionOutput, so all three branches share the code below;
                        // OutputFormat records the stored file's type.
                        convertedPageOutput = new ConversionOutput
                                                  {
                                                      OutputFilePath = pageOutput.OutputFilePath,
                                                      OutputFormat = file.BinaryType,
                                                      TotalPages = pageOutput.TotalPages
                                                  };
                        break;
                    case DocumentRepository.Image:
                        // If annotating an image
                        convertedPageOutput = imageProcessor.ApplyEHRAnnotation(conversionInfo);
                        break;
                }

                // The stored file's stream is closed once the conversion has consumed it. From
                // here on the file object is repointed at the converted output.
                file.FileByteStream.Close();
                file.FileByteStream.Dispose();

                // TotalPages comes from the converter, so callers paging through an item use the
                // converter's count.
                file.TotalPages = convertedPageOutput.TotalPages;

                FileInfo fileData = new FileInfo(convertedPageOutput.OutputFilePath);
                // This on-disk length is replaced below by the normalized stream's length, which
                // is what callers use to size their buffers.
                file.Length = fileData.Length;
                
                // Can't dispose of this FileStream because it is returned
                FileStream fs = new FileStream(convertedPageOutput.OutputFilePath, FileMode.Open, FileAccess.Read);
                // The converted file is opened for reading and then normalized. When no resize is
                // needed, NormalizeImageSize hands back this same FileStream, which is why it is
                // not closed here; otherwise the returned MemoryStream holds a resized copy.
                Stream normalizedImageStream = this.NormalizeImageSize(fs);
                file.FileByteStream = normalizedImageStream;
                // Length is taken from the stream actually returned, so a resized page reports the
                // size of the resized bytes.
                file.Length = normalizedImageStream.Length;

                // Cleanup waits until the operation completes: the handler closes the FileStream,
                // which may be the stream handed to the caller, and then deletes the converted
                // file. If the file is already gone, this handler does not close the stream.
                OperationContext.Current.OperationCompleted += (sender, e) =>
                    {
                        if (File.Exists(convertedPageOutput.OutputFilePath))
                        {
                            fs.Close();
                            File.Delete(convertedPageOutput.OutputFilePath);
                        }
                    };
            }

            return file;
        } 
        #endregion

        /// <summary>
        /// Normalizes the image size to page dimensions
        /// </summary>
        /// <param name="image">
        /// The input image.
        /// </param>
        /// <returns>
        /// <see cref="Stream"/> representing the normalized image.
        /// </returns>
        private Stream NormalizeImageSize(Stream image)
        {
            // Caps a page image at 816 pixels wide for landscape or square images and 1056 pixels
            // tall for portrait ones, keeping the aspect ratio and truncating to whole pixels.
            // Images within those bounds come back as the same stream object. For example,
            // 2000x1500 becomes 816x612, 1200 wide by 3000 tall becomes 422 by 1056, 900x900
            // becomes 816x816, and 800x600 is returned unchanged.
            Stream normalizedImage = new MemoryStream();

            using (System.Drawing.Bitmap originalImage = new System.Drawing.Bitmap(image))
            {
                int normalizedImageHeight = originalImage.Height;
                int normalizedImageWidth = originalImage.Width;

                // If the originalImage is taller than 8.5 x 11 inches page, make it a standard US letter sized image and scale width relative to this
                if (originalImage.Height > originalImage.Width && originalImage.Height > 1056)
                {
                    normalizedImageHeight = 1056; // 11 x 96 image
                    // Dividing as double before multiplying avoids integer division; with
                    // integers, 1056 / 3000 would be 0 and the width would collapse to zero.
                    normalizedImageWidth = (int)((double)1056 / originalImage.Height * originalImage.Width); // 8.5 x 96 image
                }

                // If the originalImage is wider than 8.5 x 11 inches page, make it a standard US letter sized image scaling the height to align with this
                if (originalImage.Width >= originalImage.Height && originalImage.Width > 816)
                {
                    // This condition and the portrait one above cannot both hold, because one
                    // requires Height > Width and the other Width >= Height, so at most one
                    // rescale applies.
                    normalizedImageWidth = 816; // 8.5 x 96 image
                    normalizedImageHeight = (int)((double)816 / originalImage.Width * originalImage.Height); // 11 x 96 image
                }

                // If the normalized dimensions are the same as the original dimensions - return now to prevent any quality loss
                if (originalImage.Width == normalizedImageWidth && originalImage.Height == normalizedImageHeight)
                {
                    // The caller receives the original stream object rather than a copy, so its
                    // readers rewind it before reading.
                    return image;
                }

                // The Bitmap constructor that takes a width and height draws the original into the
                // new size; ImageConverter then serializes the result to a byte array.
                System.Drawing.Image newImage = new System.Drawing.Bitmap((System.Drawing.Image)originalImage, normalizedImageWidth, normalizedImageHeight);
                var imageConverter = new System.Drawing.ImageConverter();
                var byteArray = (byte[])imageConverter.ConvertTo(newImage, typeof(byte[]));

                // The bytes are copied into the MemoryStream created at the top and the temporary
                // stream is disposed. The copy leaves normalizedImage positioned at its end, which
                // is why readers rewind it.
                Stream newImageStream = new System.IO.MemoryStream(byteArray);
                using (newImageStream)
                {
                    newImageStream.CopyTo(normalizedImage);
                }
            }

            // return the resulting image
            return normalizedImage;
        }

        #region GetDocumentPermission
        /// <summary>
        /// Get Document Permission
        /// </summary>
        /// <param name="docPermPos">
        /// Document Permission Position
        /// </param>
        /// <param name="appName">
        /// Application Name
        /// </param>
        /// <returns>
        /// Boolean value indicating whether document can be viewed.
        /// </returns>
        private bool GetDocumentPermission(int docPermPos, string appName)
        {
            // Checks run in order and the first match wins. Creator ROSETTA uses the Rosetta
            // documents position, FILEMON or DOCMON the RTF documents position, and a non-positive
            // docPermPos the unassigned position, all as enterprise permissions. Only otherwise is
            // the document's own position checked. For example, appName "docmon" with PermPos 12
            // checks the RTF position and ignores 12; a null appName with PermPos 0 checks the
            // unassigned position.
            if (!string.IsNullOrEmpty(appName))
            {
                appName = appName.ToUpper();
            }

            // The comparisons ignore case, and a null appName matches none of the names, so it
            // falls through to the position checks.
            if (string.Compare(appName, "ROSETTA", true) == 0)
            {
                return this.Session.User.HasPermission(
                    PermissionType.Enterprise,
                    PermissionTokenType.Permissions,
                    IDDMR_DOCUMENTS_ROSETTA);
            }

            if (string.Compare(appName, "FILEMON", true) == 0 ||
                string.Compare(appName, "DOCMON", true) == 0)
            {
                return this.Session.User.HasPermission(
                    PermissionType.Enterprise,
                    PermissionTokenType.Permissions,
                    IDDMR_DOCUMENTS_RTF);
            }

            // A zero or negative position counts as unassigned, so such documents share one
            // enterprise-level permission.
            if (docPermPos <= 0)
            {
                return this.Session.User.HasPermission(
                    PermissionType.Enterprise,
                    PermissionTokenType.Permissions,
                    IDDMR_DOCUMENTS_UNASSIGNED);
            }

            // A positive position is checked with PermissionTokenType.Patient, the only branch
            // that uses a patient token instead of an enterprise permission.
            return this.Session.User.HasPermission(
                    PermissionType.Enterprise,
                    PermissionTokenType.Patient,
                    docPermPos);
        }
        #endregion
    }
}
