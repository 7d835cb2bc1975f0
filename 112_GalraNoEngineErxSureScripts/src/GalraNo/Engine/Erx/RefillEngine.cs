/*
 * Handles SureScripts pharmacy refill requests: it parses a stored request message into a flat
 * DetailedRefillRequest for display, and approves or denies the request by building a response
 * message and queuing it for export. Each public operation reads the configured format version
 * once and dispatches to a 4.20, 8.1E or 10.6 implementation, with every other version handled as
 * 10.6. Approvals validate before renewing the medication. Both outcomes then store the response
 * XML in history, link it to the request, close the workflow task, write a patient email (10.6
 * denial: only with an encounter) and set the request status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RenvoVo.Server;
using System.ServiceModel;
using System.Text;
using System.IO;
using System.Xml.Serialization;

using GalraNo.Engine.Erx.SureScripts;
using GalraNo.Contract.ClinicalChart;
using GalraNo.Contract.Erx;
using GalraNo.Contract.EHR;
using GalraNo.Contract.ErxRefills;
using GalraNo.Contract.Persons;

using GalraNo.Core.Logging;
using GalraNo.DataAccess.Erx;
using GalraNo.DataAccess.ApplicationInfo;
using GalraNo.DataAccess.ClinicalChart;
using GalraNo.DataAccess.MedicationMaster;
using GalraNo.DataAccess.Persons;
using GalraNo.Erx;
using GalraNo.Erx.Data;

using IXE_RefillDataAccess = GalraNo.DataAccess.ClinicalChart.IPatientMedicationDataAccess;
using Version = GalraNo.Engine.Erx.SureScripts.Version;

using GalraNo.iFX.Cache;

namespace GalraNo.Engine.Erx
{
    /// <summary>
    /// Keeps no fields of its own. Each call gets its data afresh from data-access services created
    /// per step, from the ListCache and PreferenceCache lists, and from Session for the acting
    /// enterprise, practice and user. Because nothing is held on the instance, calls do not share
    /// state through it, and the three format-specific versions of each operation can be changed
    /// independently.
    /// </summary>
    [IxlaTra, InProcServiceBehavior]
    public class RefillEngine : InProcServiceBase, IRefillEngine
    {
        #region property of IRefillEngine

        /// <summary>
        /// With TransactionScopeRequired set to false, WCF does not wrap this operation in a
        /// transaction scope. The reads below therefore run as separate data-access calls rather
        /// than inside one transaction managed for the operation.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public DetailedRefillRequest GetDetailedRefillRequest(Guid requestId)
        {
            // Starts as null but every branch below assigns it, because the final else catches any
            // version not matched earlier.
            DetailedRefillRequest returnList = null;

            // The version is looked up from the database on every call rather than cached, so a
            // change to the stored version takes effect on the next request.
            Version sureScriptsVersion = GetSureScriptsFormatVersion();

            // The dispatch order matters: only 4.20 and 8.1E are tested explicitly. Any other
            // value, including a version added later, falls through to the 10.6 reader.
            if (sureScriptsVersion == Version._4_20)
            {
                returnList = GetDetailedRefillRequestPerSureScriptsVersion420Format(requestId);
            }
            else if (sureScriptsVersion == Version._8_1E)
            {
                returnList = GetDetailedRefillRequestPerSureScriptsVersion81EFormat(requestId);
            }
            else
            {
                // The 10.6 path parses with the shared RxRefillRequestReader instead of a
                // version-specific RefillRequestReader, and it also fills DateofBirth, which the
                // 4.20 and 8.1E paths leave unset.
                returnList = GetDetailedRefillRequestPerSureScriptsVersion106Format(requestId);
            }

            return returnList;
        }

        /// <summary>
        /// Produces the same DetailedRefillRequest as the 10.6 path but ignores the configured
        /// version and always parses with the 10.6 schema. A caller that reaches this entry point
        /// gets 10.6 field mapping even when the database is set to 4.20 or 8.1E.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public DetailedRefillRequest GetDetailedUnRefillRequest(Guid requestId)
        {
            DetailedRefillRequest detailedRequest = null;

            RequestMessage requestMessage = null;
            // The data-access service is disposed as soon as the single read finishes. Later steps
            // that need data access open their own service.
            using (IErxDataAccess dataAccess = CreateService<IErxDataAccess>())
            {
                requestMessage = dataAccess.GetRequestMessage(requestId);
            }
            // A missing stored message is reported as an exception rather than a null result, so
            // callers never receive a half-filled request.
            if (requestMessage == null)
            {
                throw new Exception(String.Format("unable to load erx request message for id ({0})", requestId));
            }

            // The reader is created for the 10.6 schema and parses the raw message text. A null
            // result means the text could not be turned into a refill request, and that is
            // reported with the request id.
            RxRefillRequestReader requestReader = new RxRefillRequestReader(enumMessageSchema.Surescripts_V10_6);
            RxRefillRequest request = requestReader.GetRxRefillRequestReader(requestMessage.Message);
            if (request == null)
            {
                throw new Exception(String.Format("unable to load rx refill request for id ({0})", requestId));
            }

            detailedRequest = new DetailedRefillRequest();

            // Guid.TryParse sets orderId to Guid.Empty when the header value is missing or not a
            // GUID. For example, an order number such as ABC-12 yields an OrderId of Guid.Empty
            // rather than an exception.
            Guid orderId = Guid.Empty;
            Guid.TryParse(request.Header.PrescriberOrderNumber, out orderId);
            detailedRequest.OrderId = orderId;
            detailedRequest.RxReferenceNumber = request.Header.RxReferenceNumber;
            // The message id is taken from the parsed header here. The 8.1E path instead copies
            // the stored request id into MessageId.
            Guid messageId = Guid.Empty;
            Guid.TryParse(request.Header.MessageID, out messageId);
            detailedRequest.MessageId = messageId;

            detailedRequest.PatientName = request.Patient.Name.ToString();
            detailedRequest.ProviderName = request.Prescriber.Name.ToString();
            String contactNumber = String.Empty;
            // Only the first contact number is used. When the list is empty the field is set to an
            // empty string, never null. The same pattern repeats below for the supervisor and the
            // pharmacy.
            if (request.Prescriber.ContactNumbers.Count > 0)
            {
                contactNumber = request.Prescriber.ContactNumbers[0].Number;
            }
            detailedRequest.ProviderContactNumber = contactNumber;
            detailedRequest.ProviderClinicName = request.Prescriber.ClinicName;
            detailedRequest.ProviderSpecialty = request.Prescriber.SpecialtyCode;
            detailedRequest.PrescriberAgentName = request.Prescriber.AgentName.ToString();
            // The supervisor section is read from the pharmacy's message as it arrived. The local
            // supervisor lookup that approval and denial do is not used for display.
            detailedRequest.SupervisorName = request.Supervisor.Name.ToString();
            contactNumber = String.Empty;
            if (request.Supervisor.ContactNumbers.Count > 0)
            {
                contactNumber = request.Supervisor.ContactNumbers[0].Number;
            }
            detailedRequest.SupervisorContactNumber = contactNumber;
            detailedRequest.SupervisorClinicName = request.Supervisor.ClinicName;
            detailedRequest.SupervisorSpecialty = request.Supervisor.SpecialtyCode;
            detailedRequest.PharmacyName = request.Pharmacy.StoreName;
            detailedRequest.PharmacyAddress = request.Pharmacy.Address.ToString();
            contactNumber = String.Empty;
            if (request.Pharmacy.ContactNumbers.Count > 0)
            {
                contactNumber = request.Pharmacy.ContactNumbers[0].Number;
            }
            detailedRequest.PharmacyContactNumber = contactNumber;
            detailedRequest.MedicationName = request.MedicationPrescribed.DrugDescription;
            detailedRequest.DaysSupply = request.MedicationPrescribed.DaysSupplied;
            // Both dates compare against the 10.6 Utility.DefaultDate() value, which the reader
            // uses when a date is absent. A match is shown as DateTime.MinValue, so consumers test
            // for MinValue rather than for the reader's own default.
            detailedRequest.LastFillDate = (request.MedicationPrescribed.LastFillDate == Engine.Erx.SureScripts._10_6.Utility.DefaultDate() ? DateTime.MinValue : request.MedicationPrescribed.LastFillDate);
            detailedRequest.WrittenDate = (request.MedicationPrescribed.WrittenDate == Engine.Erx.SureScripts._10_6.Utility.DefaultDate() ? DateTime.MinValue : request.MedicationPrescribed.WrittenDate);
            detailedRequest.Substitution = request.MedicationPrescribed.SubstitutionAllowed;
            detailedRequest.Sig = request.MedicationPrescribed.Directions;
            detailedRequest.Note = request.MedicationPrescribed.Note;
            detailedRequest.Strength = request.MedicationPrescribed.DrugCoded.Strength;
            // Dosage form and strength units arrive as codes. The 10.6 Utility turns them into
            // display descriptions, while Strength and the NDC product code are passed through
            // unchanged.
            detailedRequest.DosageForm = Engine.Erx.SureScripts._10_6.Utility.GetDoseFormDescription(request.MedicationPrescribed.DrugCoded.DosageForm);
            detailedRequest.Units = Engine.Erx.SureScripts._10_6.Utility.GetUnitDescription(request.MedicationPrescribed.DrugCoded.StrengthUnits);
            detailedRequest.NdcId = request.MedicationPrescribed.DrugCoded.ProductCode;
            detailedRequest.Refills = request.MedicationPrescribed.Refills.Quantity;
            // Date of birth is formatted as MM/dd/yyyy text. The 4.20 and 8.1E detail builders
            // never set this field.
            detailedRequest.DateofBirth = String.Format("{0:MM/dd/yyyy}", request.Patient.DateOfBirth);
            string quantity = request.MedicationPrescribed.Quantity.Value;
            // The qualifier is upper-cased and trimmed before comparing, so " prn" also matches.
            // When it matches, the displayed quantity becomes the literal PRN in place of the
            // numeric value. Otherwise the numeric value from the message is kept.
            if (String.Equals("PRN", request.MedicationPrescribed.Quantity.Qualifier.ToUpper().Trim()))
            {
                quantity = "PRN";
            }
            detailedRequest.Quantity = quantity;

            return detailedRequest;
        }

        /// <summary>
        /// Resolves a refill message to the patient's medication in three lookups: refill details
        /// by message id, then the medication's unique id by person, NDC and practice, then the
        /// medication itself. Missing details and an empty unique id raise exceptions. The final
        /// lookup's result is returned as is, without a null check.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public PatientMedication GetPatientMedicationToRenewFromRefillRequestMessageId(Guid messageId)
        {
            PatientMedication patientMedication = null;
            ErxRefillDetails erxRefillDetails = null;

            using (IErxDataAccess erxDataAccess = CreateService<IErxDataAccess>())
            {
                erxRefillDetails = erxDataAccess.GetErxRefillDetails(messageId);
            }
            if (erxRefillDetails == null)
            {
                throw new Exception(String.Format("unable to load erx refill details for id ({0})", messageId));
            }

            Guid uniqueId = Guid.Empty;

            // A second, separate data-access service is opened for the unique-id lookup; the first
            // was already disposed after reading the details.
            using (IErxDataAccess erxDataAccess = CreateService<IErxDataAccess>())
            {
                uniqueId = erxDataAccess.GetRefillMedicationUniqueId(erxRefillDetails.PersonId, erxRefillDetails.NdcId, erxRefillDetails.PracticeId);
            }
            // An empty GUID is how the lookup signals no matching medication for this person and
            // NDC in the practice. It is turned into an exception naming both values.
            if (uniqueId.Equals(Guid.Empty))
            {
                throw new Exception(String.Format("unable to load refill medication for person ({0}) and ndc ({1})", erxRefillDetails.PersonId, erxRefillDetails.NdcId));
            }

            using (IXE_RefillDataAccess medicationDataAccess = CreateService<IXE_RefillDataAccess>())
            {
                // The second argument is passed as Guid.Empty here, as at every GetByUniqueId call
                // in this class.
                patientMedication = medicationDataAccess.GetByUniqueId(uniqueId, Guid.Empty);
            }

            return patientMedication;
        }

        /// <summary>
        /// Dispatches approval to the format-specific implementation. The returned RefillResult
        /// carries Succeeded and a list of validation messages; hard failures such as missing
        /// records surface as exceptions instead.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public RefillResult Approve(ApprovedRefillRequest approvedRefillRequest, Guid encounterId)
        {
            RefillResult result = null;

            // Uses the same database lookup as GetDetailedRefillRequest, so approval and display
            // agree on the format as long as the stored version does not change between calls.
            Version sureScriptsVersion = GetSureScriptsFormatVersion();

            if (sureScriptsVersion == Version._4_20)
            {
                result = ApprovePerSureScriptsVersion420Format(approvedRefillRequest, encounterId);
            }
            else if (sureScriptsVersion == Version._8_1E)
            {
                result = ApprovePerSureScriptsVersion81EFormat(approvedRefillRequest, encounterId);
            }
            else
            {
                result = ApprovePerSureScriptsVersion106Format(approvedRefillRequest, encounterId);
            }

            return result;
        }

        /// <summary>
        /// Dispatches denial the same way Approve does. The only validation errors a denial can
        /// return come from the supervisor check in the 4.20 and 8.1E paths.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public RefillResult Deny(DeniedRefillRequest deniedRefillRequest, Guid encounterId)
        {
            RefillResult result = null;

            Version sureScriptsVersion = GetSureScriptsFormatVersion();

            if (sureScriptsVersion == Version._4_20)
            {
                result = DenyPerSureScriptsVersion420Format(deniedRefillRequest, encounterId);
            }
            else if (sureScriptsVersion == Version._8_1E)
            {
                result = DenyPerSureScriptsVersion81EFormat(deniedRefillRequest, encounterId);
            }
            else
            {
                result = DenyPerSureScriptsVersion106Format(deniedRefillRequest, encounterId);
            }

            return result;
        }

        #endregion property of IRefillEngine

        #region private implementation

        /// <summary>
        /// Builds the display request from a 4.20 message. Unlike 10.6, the parsed request exposes
        /// OrderId directly, and quantity and qualifier are separate properties. DateofBirth is not
        /// set on this path.
        /// </summary>
        private DetailedRefillRequest GetDetailedRefillRequestPerSureScriptsVersion420Format(Guid requestId)
        {
            DetailedRefillRequest detailedRequest = null;

            RequestMessage requestMessage = null;
            using (IErxDataAccess dataAccess = CreateService<IErxDataAccess>())
            {
                requestMessage = dataAccess.GetRequestMessage(requestId);
            }
            if (requestMessage == null)
            {
                throw new Exception(String.Format("unable to load erx request message for id ({0})", requestId));
            }

            // The 4.20 reader is constructed with the stored message Type, so parsing depends on
            // the type recorded with the message and not on the configured version alone.
            Engine.Erx.SureScripts._4_20.RefillRequestReader requestReader = new Engine.Erx.SureScripts._4_20.RefillRequestReader(requestMessage.Type);
            Engine.Erx.SureScripts._4_20.RefillRequest request = requestReader.GetRxRefillRequest(requestMessage.Message);
            if (request == null)
            {
                throw new Exception(String.Format("unable to load rx refill request for id ({0})", requestId));
            }

            detailedRequest = new DetailedRefillRequest();
            // OrderId and the header MessageId are copied from the parsed object without TryParse,
            // since this reader exposes them already typed.
            detailedRequest.OrderId = request.OrderId;
            detailedRequest.RxReferenceNumber = request.RxReferenceNumber;
            detailedRequest.MessageId = request.Header.MessageId;
            detailedRequest.PatientName = request.Patient.Name.ToString();
            detailedRequest.ProviderName = request.Prescriber.Name.ToString();
            String contactNumber = String.Empty;
            if (request.Prescriber.ContactNumbers.Count > 0)
            {
                contactNumber = request.Prescriber.ContactNumbers[0].Number;
            }
            detailedRequest.ProviderContactNumber = contactNumber;
            detailedRequest.ProviderClinicName = request.Prescriber.ClinicName;
            detailedRequest.ProviderSpecialty = request.Prescriber.SpecialtyCode;
            detailedRequest.PrescriberAgentName = request.Prescriber.AgentName.ToString();
            detailedRequest.SupervisorName = request.Supervisor.Name.ToString();
            contactNumber = String.Empty;
            if (request.Supervisor.ContactNumbers.Count > 0)
            {
                contactNumber = request.Supervisor.ContactNumbers[0].Number;
            }
            detailedRequest.SupervisorContactNumber = contactNumber;
            detailedRequest.SupervisorClinicName = request.Supervisor.ClinicName;
            detailedRequest.SupervisorSpecialty = request.Supervisor.SpecialtyCode;
            detailedRequest.PharmacyName = request.Pharmacy.StoreName;
            detailedRequest.PharmacyAddress = request.Pharmacy.Address.ToString();
            contactNumber = String.Empty;
            if (request.Pharmacy.ContactNumbers.Count > 0)
            {
                contactNumber = request.Pharmacy.ContactNumbers[0].Number;
            }
            detailedRequest.PharmacyContactNumber = contactNumber;
            detailedRequest.MedicationName = request.Medication.DrugDescription;
            detailedRequest.DaysSupply = request.Medication.DaysSupplied;
            // The sentinel test uses the 4.20 Utility.DefaultDate(). Each format has its own
            // Utility, so the comparison must use the one matching the reader that produced the
            // dates.
            detailedRequest.LastFillDate = (request.Medication.LastFillDate == Engine.Erx.SureScripts._4_20.Utility.DefaultDate() ? DateTime.MinValue : request.Medication.LastFillDate);
            detailedRequest.WrittenDate = (request.Medication.WrittenDate == Engine.Erx.SureScripts._4_20.Utility.DefaultDate() ? DateTime.MinValue : request.Medication.WrittenDate);
            detailedRequest.Substitution = request.Medication.SubstitutionAllowed;
            detailedRequest.Sig = request.Medication.Directions;
            detailedRequest.Note = request.Medication.Note;
            detailedRequest.Strength = request.Medication.DrugCoded.Strength;
            detailedRequest.DosageForm = Engine.Erx.SureScripts._4_20.Utility.GetDoseFormDescription(request.Medication.DrugCoded.DosageForm);
            detailedRequest.Units = Engine.Erx.SureScripts._4_20.Utility.GetUnitDescription(request.Medication.DrugCoded.StrengthUnits);
            detailedRequest.NdcId = request.Medication.DrugCoded.ProductCode;
            detailedRequest.Refills = request.Medication.Refills.Quantity;
            // For 4.20 the quantity is a plain string property. PRN detection looks at the
            // separate QuantityQualifier property, with the same upper-case and trim rule as the
            // 10.6 path.
            string quantity = request.Medication.Quantity;
            if (String.Equals("PRN", request.Medication.QuantityQualifier.ToUpper().Trim()))
            {
                quantity = "PRN";
            }
            detailedRequest.Quantity = quantity;

            return detailedRequest;
        }

        /// <summary>
        /// Builds the display request from an 8.1E message. Parsing and mapping match 4.20, except
        /// that medication data lives under MedicationPrescribed.
        /// </summary>
        private DetailedRefillRequest GetDetailedRefillRequestPerSureScriptsVersion81EFormat(Guid requestId)
        {
            DetailedRefillRequest detailedRequest = null;

            RequestMessage requestMessage = null;
            using (IErxDataAccess dataAccess = CreateService<IErxDataAccess>())
            {
                requestMessage = dataAccess.GetRequestMessage(requestId);
            }
            if (requestMessage == null)
            {
                throw new Exception(String.Format("unable to load erx request message for id ({0})", requestId));
            }

            Engine.Erx.SureScripts._8_1E.RefillRequestReader requestReader = new Engine.Erx.SureScripts._8_1E.RefillRequestReader(requestMessage.Type);
            Engine.Erx.SureScripts._8_1E.RefillRequest request = requestReader.GetRxRefillRequest(requestMessage.Message);
            if (request == null)
            {
                throw new Exception(String.Format("unable to load rx refill request for id ({0})", requestId));
            }

            detailedRequest = new DetailedRefillRequest();
            detailedRequest.OrderId = request.OrderId;
            detailedRequest.RxReferenceNumber = request.RxReferenceNumber;
            // Here MessageId is the stored request id passed in by the caller, not a value read
            // from the message header as in the 4.20 and 10.6 paths.
            detailedRequest.MessageId = requestId;
            detailedRequest.PatientName = request.Patient.Name.ToString();
            detailedRequest.ProviderName = request.Prescriber.Name.ToString();
            String contactNumber = String.Empty;
            if (request.Prescriber.ContactNumbers.Count > 0)
            {
                contactNumber = request.Prescriber.ContactNumbers[0].Number;
            }
            detailedRequest.ProviderContactNumber = contactNumber;
            detailedRequest.ProviderClinicName = request.Prescriber.ClinicName;
            detailedRequest.ProviderSpecialty = request.Prescriber.SpecialtyCode;
            detailedRequest.PrescriberAgentName = request.Prescriber.AgentName.ToString();
            detailedRequest.SupervisorName = request.Supervisor.Name.ToString();
            contactNumber = String.Empty;
            if (request.Supervisor.ContactNumbers.Count > 0)
            {
                contactNumber = request.Supervisor.ContactNumbers[0].Number;
            }
            detailedRequest.SupervisorContactNumber = contactNumber;
            detailedRequest.SupervisorClinicName = request.Supervisor.ClinicName;
            detailedRequest.SupervisorSpecialty = request.Supervisor.SpecialtyCode;
            detailedRequest.PharmacyName = request.Pharmacy.StoreName;
            detailedRequest.PharmacyAddress = request.Pharmacy.Address.ToString();
            contactNumber = String.Empty;
            if (request.Pharmacy.ContactNumbers.Count > 0)
            {
                contactNumber = request.Pharmacy.ContactNumbers[0].Number;
            }
            detailedRequest.PharmacyContactNumber = contactNumber;
            detailedRequest.MedicationName = request.MedicationPrescribed.DrugDescription;
            detailedRequest.DaysSupply = request.MedicationPrescribed.DaysSupplied;
            // Dates are compared with the 8.1E Utility.DefaultDate(). A match is mapped to
            // DateTime.MinValue, as in the other formats.
            detailedRequest.LastFillDate = (request.MedicationPrescribed.LastFillDate == Engine.Erx.SureScripts._8_1E.Utility.DefaultDate() ? System.DateTime.MinValue : request.MedicationPrescribed.LastFillDate);
            detailedRequest.WrittenDate = (request.MedicationPrescribed.WrittenDate == Engine.Erx.SureScripts._8_1E.Utility.DefaultDate() ? System.DateTime.MinValue : request.MedicationPrescribed.WrittenDate);
            detailedRequest.Substitution = request.MedicationPrescribed.SubstitutionAllowed;
            detailedRequest.Sig = request.MedicationPrescribed.Directions;
            detailedRequest.Note = request.MedicationPrescribed.Note;
            detailedRequest.Strength = request.MedicationPrescribed.DrugCoded.Strength;
            detailedRequest.DosageForm = Engine.Erx.SureScripts._8_1E.Utility.GetDoseFormDescription(request.MedicationPrescribed.DrugCoded.DosageForm);
            detailedRequest.Units = Engine.Erx.SureScripts._8_1E.Utility.GetUnitDescription(request.MedicationPrescribed.DrugCoded.StrengthUnits);
            detailedRequest.NdcId = request.MedicationPrescribed.DrugCoded.ProductCode;
            detailedRequest.Refills = request.MedicationPrescribed.Refills.Quantity;
            string quantity = request.MedicationPrescribed.Quantity;
            if (String.Equals("PRN", request.MedicationPrescribed.QuantityQualifier.ToUpper().Trim()))
            {
                quantity = "PRN";
            }
            detailedRequest.Quantity = quantity;

            return detailedRequest;
        }

        /// <summary>
        /// Builds the display request from a 10.6 message. The mapping matches
        /// GetDetailedUnRefillRequest field for field. DateofBirth is filled here, and the order
        /// and message ids go through TryParse.
        /// </summary>
        private DetailedRefillRequest GetDetailedRefillRequestPerSureScriptsVersion106Format(Guid requestId)
        {
            DetailedRefillRequest detailedRequest = null;

            RequestMessage requestMessage = null;
            using (IErxDataAccess dataAccess = CreateService<IErxDataAccess>())
            {
                requestMessage = dataAccess.GetRequestMessage(requestId);
            }
            if (requestMessage == null)
            {
                throw new Exception(String.Format("unable to load erx request message for id ({0})", requestId));
            }

            // The 10.6 reader is chosen by schema constant and parses the stored message text. The
            // stored message Type is not consulted here.
            RxRefillRequestReader requestReader = new RxRefillRequestReader(enumMessageSchema.Surescripts_V10_6);
            RxRefillRequest request = requestReader.GetRxRefillRequestReader(requestMessage.Message);
            if (request == null)
            {
                throw new Exception(String.Format("unable to load rx refill request for id ({0})", requestId));
            }

            // The patient name shown comes from the pharmacy's message, as in the other formats.
            string personName = request.Patient.Name.ToString();

            detailedRequest = new DetailedRefillRequest();

            Guid orderId = Guid.Empty;
            // A non-GUID prescriber order number leaves OrderId as Guid.Empty, and parsing
            // continues.
            Guid.TryParse(request.Header.PrescriberOrderNumber, out orderId);
            detailedRequest.OrderId = orderId;

            detailedRequest.RxReferenceNumber = request.Header.RxReferenceNumber;
            // A header id that is missing or is not a GUID leaves Guid.Empty, as for the order
            // number just above.
            Guid messageId = Guid.Empty;
            Guid.TryParse(request.Header.MessageID, out messageId);
            detailedRequest.MessageId = messageId;
            detailedRequest.PatientName = personName;
            detailedRequest.ProviderName = request.Prescriber.Name.ToString();
            String contactNumber = String.Empty;
            if (request.Prescriber.ContactNumbers.Count > 0)
            {
                contactNumber = request.Prescriber.ContactNumbers[0].Number;
            }
            detailedRequest.ProviderContactNumber = contactNumber;
            detailedRequest.ProviderClinicName = request.Prescriber.ClinicName;
            detailedRequest.ProviderSpecialty = request.Prescriber.SpecialtyCode;
            detailedRequest.PrescriberAgentName = request.Prescriber.AgentName.ToString();
            detailedRequest.SupervisorName = request.Supervisor.Name.ToString();
            contactNumber = String.Empty;
            if (request.Supervisor.ContactNumbers.Count > 0)
            {
                contactNumber = request.Supervisor.ContactNumbers[0].Number;
            }
            detailedRequest.SupervisorContactNumber = contactNumber;
            detailedRequest.SupervisorClinicName = request.Supervisor.ClinicName;
            detailedRequest.SupervisorSpecialty = request.Supervisor.SpecialtyCode;
            detailedRequest.PharmacyName = request.Pharmacy.StoreName;
            detailedRequest.PharmacyAddress = request.Pharmacy.Address.ToString();
            contactNumber = String.Empty;
            if (request.Pharmacy.ContactNumbers.Count > 0)
            {
                contactNumber = request.Pharmacy.ContactNumbers[0].Number;
            }
            detailedRequest.PharmacyContactNumber = contactNumber;
            detailedRequest.MedicationName = request.MedicationPrescribed.DrugDescription;
            detailedRequest.DaysSupply = request.MedicationPrescribed.DaysSupplied;
            detailedRequest.LastFillDate = (request.MedicationPrescribed.LastFillDate == Engine.Erx.SureScripts._10_6.Utility.DefaultDate() ? DateTime.MinValue : request.MedicationPrescribed.LastFillDate);
            detailedRequest.WrittenDate = (request.MedicationPrescribed.WrittenDate == Engine.Erx.SureScripts._10_6.Utility.DefaultDate() ? DateTime.MinValue : request.MedicationPrescribed.WrittenDate);
            detailedRequest.Substitution = request.MedicationPrescribed.SubstitutionAllowed;
            detailedRequest.Sig = request.MedicationPrescribed.Directions;
            detailedRequest.Note = request.MedicationPrescribed.Note;
            detailedRequest.Strength = request.MedicationPrescribed.DrugCoded.Strength;
            detailedRequest.DosageForm = Engine.Erx.SureScripts._10_6.Utility.GetDoseFormDescription(request.MedicationPrescribed.DrugCoded.DosageForm);
            detailedRequest.Units = Engine.Erx.SureScripts._10_6.Utility.GetUnitDescription(request.MedicationPrescribed.DrugCoded.StrengthUnits);
            detailedRequest.NdcId = request.MedicationPrescribed.DrugCoded.ProductCode;
            detailedRequest.Refills = request.MedicationPrescribed.Refills.Quantity;
            // The 10.6 patient record carries a date of birth, which is rendered as MM/dd/yyyy
            // text for display.
            detailedRequest.DateofBirth = String.Format("{0:MM/dd/yyyy}", request.Patient.DateOfBirth);
            string quantity = request.MedicationPrescribed.Quantity.Value;
            if (String.Equals("PRN", request.MedicationPrescribed.Quantity.Qualifier.ToUpper().Trim()))
            {
                quantity = "PRN";
            }
            detailedRequest.Quantity = quantity;

            return detailedRequest;
        }

        /// <summary>
        /// Approves a 4.20 refill request. Cheap checks come first: refill count, refill details,
        /// pharmacy, DEA class, medication, provider and supervisor. Then the medication is
        /// renewed, and the response is built from the original request, written to history and the
        /// export queue, audited, the workflow task is closed, and a patient email is created. A
        /// validation failure returns Succeeded = false with messages; a missing record throws.
        /// </summary>
        private RefillResult ApprovePerSureScriptsVersion420Format(ApprovedRefillRequest approvedRefillRequest, Guid encounterId)
        {
            // Succeeded starts true and is set to false only right before each early return. Any
            // call that reaches the end therefore reports success.
            RefillResult refillResult = new RefillResult();

            refillResult.Succeeded = true;
            List<string> validationErrors = new List<string>();
            // Errors refers to the same list that validationErrors adds to, so messages added
            // later appear on the returned result without reassigning it.
            refillResult.Errors = validationErrors;

            // At least one fill must be approved. For example, Refills = 0 returns
            // INVALID_REFILL_AMOUNT before any data is read or written.
            if (approvedRefillRequest.Refills < 1)
            {
                StringBuilder refillError = new StringBuilder();
                refillError.AppendFormat(Resources.INVALID_REFILL_AMOUNT);
                validationErrors.Add(refillError.ToString());
                refillResult.Succeeded = false;
                return refillResult;
            }

            ErxRefillDetails erxRefillDetails = null;
            using (IErxDataAccess erxDataAccess = CreateService<IErxDataAccess>())
            {
                // Refill details are keyed by the request id from the caller's request object. A
                // missing row is an exception, not a validation message.
                erxRefillDetails = erxDataAccess.GetErxRefillDetails(approvedRefillRequest.Request.RequestId);
            }
            if (erxRefillDetails == null)
            {
                throw new Exception(String.Format("approve refill failed, unable to load erx refill details for ({0})", approvedRefillRequest.Request.RequestId));
            }

            // The requesting pharmacy must have both a name and a non-empty id. They are used
            // later for the audit and the patient email, so their absence stops the approval with
            // an exception.
            if (String.IsNullOrEmpty(erxRefillDetails.PharmacyName) || erxRefillDetails.PharmacyId == Guid.Empty)
            {
                throw new Exception(String.Format("approve refill failed, unable to find requesting pharmacy for ({0})", approvedRefillRequest.Request.RequestId));
            }

            // DeaClass is converted to an int, and any value above zero blocks approval. For
            // example, a class of 2 produces REFILL_DEA_NOT_SUPPORTED with the 2 formatted into
            // the message, and nothing is renewed.
            int deaClass = Convert.ToInt32(erxRefillDetails.DeaClass);

            if (deaClass > 0)
            {
                StringBuilder deaError = new StringBuilder();
                deaError.AppendFormat(Resources.REFILL_DEA_NOT_SUPPORTED, deaClass);
                validationErrors.Add(deaError.ToString());
                refillResult.Succeeded = false;
                return refillResult;
            }

            // get medication from med history
            PatientMedication patientMedicationToRenew = null;
            using (IXE_RefillDataAccess medicationDataAccess = CreateService<IXE_RefillDataAccess>())
            {
                // The medication being renewed is loaded mainly for its PracticeId, which scopes
                // the provider and supervisor lookups that follow.
                patientMedicationToRenew = medicationDataAccess.GetByUniqueId(approvedRefillRequest.MedicationUniqueIdToRenew, Guid.Empty);
            }
            if (patientMedicationToRenew == null)
            {
                throw new Exception(String.Format("approve refill failed, unable to load medication id ({0})", approvedRefillRequest.MedicationUniqueIdToRenew));
            }

            // get provider associated with refill request
            ErxProvider erxProvider = null;
            // DefaultIfEmpty(null).First() returns null when no cached eRx provider matches both
            // the request's provider and the medication's practice. That null is turned into an
            // exception just below.
            erxProvider = (from p in ListCache.Lists.ErxProviders
                           where p.ProviderId == erxRefillDetails.ProviderId && p.PracticeId == patientMedicationToRenew.PracticeId
                           select p).DefaultIfEmpty(null).First();

            if (erxProvider == null)
            {
                throw new Exception(String.Format("approve refill failed, unable to load provider ({0})", erxRefillDetails.ProviderId));
            }

            // using provider get supervising provider; if provider required supervisor but supervisor not present or associated with invalid contact ERROR
            Guid supervisingProviderId = Guid.Empty;
            // The supervisor check runs only for providers flagged as requiring one. Otherwise
            // supervisingProviderId stays Guid.Empty, and the response later keeps the supervisor
            // section from the pharmacy's request.
            if (erxProvider.RequireSupervisorInd == true)
            {
                // Finds the configured supervising provider's practice row in the same practice.
                // The row is joined to the provider and eRx provider by ProviderId. It qualifies
                // only if at least one of DEA number, NPI or SPI is present, the supervisor needs
                // no supervisor itself, and the provider is not deleted. The eRx provider join
                // ignores practice.
                var supervisor = (from pp in ListCache.Lists.ProviderPractices
                                  where
                                        pp.ProviderId == erxProvider.SupervisingProviderId &&
                                        pp.PracticeId == erxProvider.PracticeId
                                  join pm in ListCache.Lists.Providers
                                   on pp.ProviderId equals pm.ProviderId
                                  join pe in ListCache.Lists.ErxProviders
                                   on pp.ProviderId equals pe.ProviderId
                                  where
                                            (!string.IsNullOrEmpty(pp.DeaNumber) ||
                                            !string.IsNullOrEmpty(pm.NationalProviderId) ||
                                            !string.IsNullOrEmpty(pe.SpiNbr)) &&
                                            pe.RequireSupervisorInd == false &&
                                            pm.DeleteInd == false
                                  select pp).DefaultIfEmpty(null).First();

                // A provider that requires a supervisor but has no qualifying one ends with a
                // SUPERVISOR_REQUIRED validation message. Nothing has been renewed at this point.
                if (supervisor == null)
                {
                    validationErrors.Add(Resources.SUPERVISOR_REQUIRED);
                    refillResult.Succeeded = false;
                    return refillResult;
                }

                // A second lookup requires an eRx provider record in the supervisor's own
                // practice. The join above could match an eRx record from any practice, so this
                // check can still fail.
                ErxProvider erxSupervisor = (from p in ListCache.Lists.ErxProviders
                                             where p.ProviderId == supervisor.ProviderId
                                              && p.PracticeId == supervisor.PracticeId
                                             select p).DefaultIfEmpty(null).First();
                if (erxSupervisor == null)
                {
                    validationErrors.Add(Resources.SUPERVISOR_REQUIRED);
                    refillResult.Succeeded = false;
                    return refillResult;
                }
                // Only a supervisor that passed both lookups reaches this point. Its id selects
                // the locally built supervisor section later.
                supervisingProviderId = erxSupervisor.ProviderId;
            }

            // renew medication
            Guid medicationTargetUniqueId = Guid.Empty;
            // Every early return above happens before this call. From here on the renewed
            // medication exists, so later failures leave it in place.
            using (IErxDataAccess dataAccess = CreateService<IErxDataAccess>())
            {
                // The approved count includes the first fill, so the renewal is given one less.
                // For example, approving 3 passes refillNumber 2, and approving 1 passes 0.
                int refillNumber = approvedRefillRequest.Refills - 1;
                medicationTargetUniqueId = dataAccess.RenewMedication(approvedRefillRequest.MedicationUniqueIdToRenew,
                                                                        refillNumber,
                                                                        encounterId,
                                                                        approvedRefillRequest.MedicationDurAuditId,
                                                                        erxRefillDetails.RequestedAmount,
                                                                        erxRefillDetails.ProviderId);
            }
            // An empty id from RenewMedication means no renewed medication was created. It is
            // reported as a validation message rather than an exception.
            if (medicationTargetUniqueId == Guid.Empty)
            {
                validationErrors.Add(Resources.UNABLE_TO_RENEW_MEDICATION);
                refillResult.Succeeded = false;
                return refillResult;
            }

            // create and send response message

            RequestMessage requestMessage = null;
            // The stored request message is reloaded here because the response is built by copying
            // sections from the pharmacy's original request.
            using (IErxDataAccess dataAccess = CreateService<IErxDataAccess>())
            {
                requestMessage = dataAccess.GetRequestMessage(approvedRefillRequest.Request.RequestId);
            }
            if (requestMessage == null)
            {
                throw new Exception(String.Format(
                        "approve refill failed, unable to load erx request message for id ({0})",
                        approvedRefillRequest.Request.RequestId)
                    );
            }

            // The request is parsed again with the 4.20 reader for its stored Type. Its header
            // supplies the routing ids and the message id the response relates to.
            Engine.Erx.SureScripts._4_20.RefillRequestReader requestReader =
                new Engine.Erx.SureScripts._4_20.RefillRequestReader(requestMessage.Type);
            Engine.Erx.SureScripts._4_20.RefillRequest request = requestReader.GetRxRefillRequest(requestMessage.Message);

            Engine.Erx.SureScripts._4_20.RefillResponse response = new Engine.Erx.SureScripts._4_20.RefillResponse();
            // The response is stamped with the current session's enterprise and practice, and the
            // user id as text, not with values from the refill details.
            response.SetIds(Session.EnterpriseId, Session.PracticeId, Session.UserId.ToString());
            response.PersonId = erxRefillDetails.PersonId;
            response.ProviderId = erxRefillDetails.ProviderId;
            response.PharmacyId = erxRefillDetails.PharmacyId;
            // GetIDFromEMail reduces the request's From and To header values to ids. They are
            // passed to SetTransactionData in the same order they were read.
            string from = Engine.Erx.SureScripts._4_20.Utility.GetIDFromEMail(request.Header.From);
            string to = Engine.Erx.SureScripts._4_20.Utility.GetIDFromEMail(request.Header.To);
            Guid messageId = Guid.NewGuid();
            // The new message id identifies this response. relatesToMessageId, the request's
            // header id converted by ToSSGuid, ties the response to the request being answered.
            string relatesToMessageId = Engine.Erx.SureScripts._4_20.Utility.ToSSGuid(request.Header.MessageId);
            response.SetTransactionData(from, to, messageId, relatesToMessageId);
            // The test indicator is carried over from the request, so a response to a test request
            // is marked as a test as well.
            response.Header.TestMessageInd = request.Header.TestMessageInd;
            // Pharmacy, prescriber, patient and medication sections are taken from the request as
            // received. Only the refill, status, date and supervisor fields are changed below.
            response.Pharmacy = request.Pharmacy;
            response.Prescriber = request.Prescriber;
            response.Patient = request.Patient;
            response.Medication = request.Medication;
            if (supervisingProviderId == Guid.Empty)
            {
                response.Supervisor = request.Supervisor;
            }
            else
            {
                // The local supervisor is rebuilt from three cached lists scoped to the
                // medication's practice. Only the Provider record is checked for null; the other
                // two are passed to SetSupervisor as found.
                ErxProvider erxSupervisor = (from p in ListCache.Lists.ErxProviders
                                             where p.ProviderId == supervisingProviderId
                                             && p.PracticeId == patientMedicationToRenew.PracticeId
                                             select p).DefaultIfEmpty(null).First();
                ProviderPractice supervisor = (from p in ListCache.Lists.ProviderPractices
                                               where p.ProviderId == supervisingProviderId
                                               && p.PracticeId == patientMedicationToRenew.PracticeId
                                               select p).DefaultIfEmpty(null).First();
                Provider supervisorProvider = (from p in ListCache.Lists.Providers
                                               where p.ProviderId == supervisingProviderId
                                               select p).DefaultIfEmpty(null).First();
                if (supervisorProvider == null)
                {
                    throw new Exception(String.Format("approve refill failed, unable to load supervising provider for id ({0})", supervisingProviderId));
                }
                response.SetSupervisor(erxSupervisor, supervisor, supervisorProvider);
            }
            response.RxReferenceNumber = request.RxReferenceNumber;
            response.OrderId = request.OrderId;
            // Starts as eAPPROVED and becomes eAPPROVED_WITH_CHANGES when the approved count
            // differs from what the pharmacy asked for. For example, requested 3 and approved 2
            // gives approved with changes.
            Engine.Erx.SureScripts._4_20.enumSureScriptsRefillStatus approvalStatus =
                Engine.Erx.SureScripts._4_20.enumSureScriptsRefillStatus.eAPPROVED;
            int requestedRefillQuantity = 0;
            try
            {
                // A requested quantity that Convert.ToInt32 cannot handle is logged with its value
                // and message id, then rethrown wrapped. The medication has already been renewed
                // at this point.
                requestedRefillQuantity = Convert.ToInt32(erxRefillDetails.RequestedRefillQuantity);
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("unable to convert requested refill quantity of '{0}' ToInt32 for message ({1})", erxRefillDetails.RequestedRefillQuantity, erxRefillDetails.MessageId));
                throw new Exception("approve refill failed, see inner exception", ex);
            }
            if (approvedRefillRequest.Refills != requestedRefillQuantity)
            {
                approvalStatus = Engine.Erx.SureScripts._4_20.enumSureScriptsRefillStatus.eAPPROVED_WITH_CHANGES;
            }
            response.ApprovalStatus.Response = approvalStatus;
            response.ApprovalStatus.Note = approvedRefillRequest.Note;
            response.ApprovalStatus.Approved = true;
            // The refill quantity sent is the full approved count, while RenewMedication above
            // received that count minus one. WrittenDate is set to the local current time.
            response.Medication.Refills.Quantity = approvedRefillRequest.Refills.ToString();
            response.Medication.Refills.RefillType = Engine.Erx.SureScripts._4_20.enumSureScriptRefillType.eNUMBER_OF_REFILLS;
            response.Medication.WrittenDate = DateTime.Now;

            // The SureScripts settings are loaded fresh and handed to the writer, which needs them
            // to produce the response XML.
            SureScriptsSettings settings = null;
            using (ISureScriptsSettingsDataAccess dataAccess = CreateService<ISureScriptsSettingsDataAccess>())
            {
                settings = dataAccess.GetSettings();
            }
            Engine.Erx.SureScripts._4_20.RefillResponseWriter refillResponseWriter = new Engine.Erx.SureScripts._4_20.RefillResponseWriter();
            refillResponseWriter.Settings = settings;
            // WriteXML stores the produced text in the writer's Xml property. That text is what
            // every history and export call below records.
            refillResponseWriter.WriteXML(response);

            using (IErxDataAccess dataAccess = CreateService<IErxDataAccess>())
            {
                // The first history argument is the response's enrollment type as text. The 10.6
                // path passes a fixed event-source string in that position instead.
                string preferredEnrollment = response.EnrollmentType.ToString();
                string eventSource = Engine.Erx.SureScripts._4_20.enumSureScriptsMessageType.RefillResponse.ToString();
                // The request's history entry is updated with the response XML, a new history
                // entry is added for the response, the XML is queued for export, and the refill
                // request is linked to the response id. All four calls share one data-access
                // service.
                dataAccess.UpdateErxHistory(approvedRefillRequest.Request.RequestId,
                                                eventSource,
                                                refillResponseWriter.Xml
                                                );
                // The history entry and the export are keyed by the id read back from the response
                // header, and the history entry is tagged with the response's pharmacy, provider,
                // person and order ids.
                dataAccess.AddToErxHistory(preferredEnrollment,
                                                eventSource,
                                                refillResponseWriter.Xml,
                                                response.Header.MessageId,
                                                response.PharmacyId,
                                                response.ProviderId,
                                                response.PersonId,
                                                response.OrderId
                                                );
                dataAccess.AddToSureScriptsMsgExport(refillResponseWriter.Xml, eventSource,
                                                     response.Header.MessageId, "P"
                                                     );
                dataAccess.UpdateErxRefillRequest(approvedRefillRequest.Request.RequestId, response.Header.MessageId);
            }

            PatientMedication approvedMedication = null;
            using (IXE_RefillDataAccess medicationDataAccess = CreateService<IXE_RefillDataAccess>())
            {
                // The renewed medication is loaded by the id that RenewMedication returned, so the
                // audit records what was actually created, not the medication being renewed.
                approvedMedication = medicationDataAccess.GetByUniqueId(medicationTargetUniqueId, Guid.Empty);
            }
            using (IErxDataAccess erxDataAccess = CreateService<IErxDataAccess>())
            {
                erxDataAccess.AuditSentMedication(approvedMedication, erxRefillDetails.PharmacyId, erxRefillDetails.PharmacyName, response.Header.MessageId);

                // The workflow task is completed only when it has not been accepted, so an
                // accepted task is left as it is.
                if (!erxDataAccess.IsWorkflowTaskAccepted(approvedRefillRequest.Request.WorkflowTaskId))
                {
                    erxDataAccess.CompleteErxRefillRequestWorkflowTask(approvedRefillRequest.Request.WorkflowTaskId);
                }
            }

            // The approved count drives the refill wording in the email. eNONE is passed as the
            // deny reason, and the approved branch does not read it.
            Guid emailId = CreatePatientEmailPerSureScriptsVersion420Format(
                                erxRefillDetails,
                                encounterId,
                                true,
                                approvedRefillRequest.Refills,
                                Engine.Erx.SureScripts._4_20.enumSureScriptsDenyReason.eNONE,
                                approvedRefillRequest.Note
                            );

            using (IErxDataAccess erxDataAccess = CreateService<IErxDataAccess>())
            {
                // The status update stores the email id with the request. Approval paths pass "A",
                // and denial paths pass "D".
                erxDataAccess.UpdateErxRefillRequestStatus(approvedRefillRequest.Request.RequestId, emailId, "A");
            }

            return refillResult;
        }

        /// <summary>
        /// Approves an 8.1E refill request with the same checks and order of steps as 4.20. The
        /// response carries both prescribed and dispensed medication segments, and it uses the
        /// locally generated messageId, passed as text, for history, export and audit.
        /// </summary>
        private RefillResult ApprovePerSureScriptsVersion81EFormat(ApprovedRefillRequest approvedRefillRequest, Guid encounterId)
        {
            RefillResult refillResult = new RefillResult();

            refillResult.Succeeded = true;
            List<string> validationErrors = new List<string>();
            refillResult.Errors = validationErrors;

            // Refills below one are rejected before any lookup, exactly as in the 4.20 approval.
            if (approvedRefillRequest.Refills < 1)
            {
                StringBuilder refillError = new StringBuilder();
                refillError.AppendFormat(Resources.INVALID_REFILL_AMOUNT);
                validationErrors.Add(refillError.ToString());
                refillResult.Succeeded = false;
                return refillResult;
            }

            ErxRefillDetails erxRefillDetails = null;
            using (IErxDataAccess erxDataAccess = CreateService<IErxDataAccess>())
            {
                erxRefillDetails = erxDataAccess.GetErxRefillDetails(approvedRefillRequest.Request.RequestId);
            }
            if (erxRefillDetails == null)
            {
                throw new Exception(String.Format("approve refill failed, unable to load erx refill details for ({0})", approvedRefillRequest.Request.RequestId));
            }

            if (String.IsNullOrEmpty(erxRefillDetails.PharmacyName) || erxRefillDetails.PharmacyId == Guid.Empty)
            {
                throw new Exception(String.Format("approve refill failed, unable to find requesting pharmacy for ({0})", approvedRefillRequest.Request.RequestId));
            }

            // Any DEA class above zero stops the approval with a validation message and no
            // renewal, the same rule as 4.20.
            int deaClass = Convert.ToInt32(erxRefillDetails.DeaClass);

            if (deaClass > 0)
            {
                StringBuilder deaError = new StringBuilder();
                deaError.AppendFormat(Resources.REFILL_DEA_NOT_SUPPORTED, deaClass);
                validationErrors.Add(deaError.ToString());
                refillResult.Succeeded = false;
                return refillResult;
            }

            // get medication from med history
            PatientMedication patientMedicationToRenew = null;
            using (IXE_RefillDataAccess medicationDataAccess = CreateService<IXE_RefillDataAccess>())
            {
                patientMedicationToRenew = medicationDataAccess.GetByUniqueId(approvedRefillRequest.MedicationUniqueIdToRenew, Guid.Empty);
            }
            if (patientMedicationToRenew == null)
            {
                throw new Exception(String.Format("approve refill failed, unable to load medication id ({0})", approvedRefillRequest.MedicationUniqueIdToRenew));
            }

            // get provider associated with refill request
            ErxProvider erxProvider = null;
            erxProvider = (from p in ListCache.Lists.ErxProviders
                           where p.ProviderId == erxRefillDetails.ProviderId && p.PracticeId == patientMedicationToRenew.PracticeId
                           select p).DefaultIfEmpty(null).First();

            if (erxProvider == null)
            {
                throw new Exception(String.Format("approve refill failed, unable to load provider ({0})", erxRefillDetails.ProviderId));
            }

            // using provider get supervising provider; if provider required supervisor but supervisor not present or associated with invalid contact ERROR
            Guid supervisingProviderId = Guid.Empty;
            if (erxProvider.RequireSupervisorInd == true)
            {
                // Same qualification as the 4.20 approval: at least one identifier among DEA, NPI
                // and SPI, no supervisor requirement of its own, and not deleted.
                var supervisor = (from pp in ListCache.Lists.ProviderPractices
                                  where
                                        pp.ProviderId == erxProvider.SupervisingProviderId &&
                                        pp.PracticeId == erxProvider.PracticeId
                                  join pm in ListCache.Lists.Providers
                                   on pp.ProviderId equals pm.ProviderId
                                  join pe in ListCache.Lists.ErxProviders
                                   on pp.ProviderId equals pe.ProviderId
                                  where
                                            (!string.IsNullOrEmpty(pp.DeaNumber) ||
                                            !string.IsNullOrEmpty(pm.NationalProviderId) ||
                                            !string.IsNullOrEmpty(pe.SpiNbr)) &&
                                            pe.RequireSupervisorInd == false &&
                                            pm.DeleteInd == false
                                  select pp).DefaultIfEmpty(null).First();

                if (supervisor == null)
                {
                    validationErrors.Add(Resources.SUPERVISOR_REQUIRED);
                    refillResult.Succeeded = false;
                    return refillResult;
                }

                ErxProvider erxSupervisor = (from p in ListCache.Lists.ErxProviders
                                             where p.ProviderId == supervisor.ProviderId
                                              && p.PracticeId == supervisor.PracticeId
                                             select p).DefaultIfEmpty(null).First();
                if (erxSupervisor == null)
                {
                    validationErrors.Add(Resources.SUPERVISOR_REQUIRED);
                    refillResult.Succeeded = false;
                    return refillResult;
                }
                supervisingProviderId = erxSupervisor.ProviderId;
            }

            // renew medication
            Guid medicationTargetUniqueId = Guid.Empty;
            using (IErxDataAccess dataAccess = CreateService<IErxDataAccess>())
            {
                // The renewal again receives one less than the approved count. For example,
                // approving 4 gives refillNumber 3.
                int refillNumber = approvedRefillRequest.Refills - 1;
                medicationTargetUniqueId = dataAccess.RenewMedication(approvedRefillRequest.MedicationUniqueIdToRenew,
                                                                        refillNumber,
                                                                        encounterId,
                                                                        approvedRefillRequest.MedicationDurAuditId,
                                                                        erxRefillDetails.RequestedAmount,
                                                                        erxRefillDetails.ProviderId);
            }
            if (medicationTargetUniqueId == Guid.Empty)
            {
                validationErrors.Add(Resources.UNABLE_TO_RENEW_MEDICATION);
                refillResult.Succeeded = false;
                return refillResult;
            }

            // create and send response message

            RequestMessage requestMessage = null;
            using (IErxDataAccess dataAccess = CreateService<IErxDataAccess>())
            {
                requestMessage = dataAccess.GetRequestMessage(approvedRefillRequest.Request.RequestId);
            }
            if (requestMessage == null)
            {
                throw new Exception(String.Format(
                        "approve refill failed, unable to load erx request message for id ({0})",
                        approvedRefillRequest.Request.RequestId)
                    );
            }

            Engine.Erx.SureScripts._8_1E.RefillRequestReader requestReader =
                new Engine.Erx.SureScripts._8_1E.RefillRequestReader(requestMessage.Type);
            Engine.Erx.SureScripts._8_1E.RefillRequest request = requestReader.GetRxRefillRequest(requestMessage.Message);

            Engine.Erx.SureScripts._8_1E.RefillResponse response = new Engine.Erx.SureScripts._8_1E.RefillResponse();
            response.SetIds(Session.EnterpriseId, Session.PracticeId, Session.UserId.ToString());
            response.PersonId = erxRefillDetails.PersonId;
            response.ProviderId = erxRefillDetails.ProviderId;
            response.PharmacyId = erxRefillDetails.PharmacyId;
            string from = Engine.Erx.SureScripts._8_1E.Utility.GetIDFromEMail(request.Header.From);
            string to = Engine.Erx.SureScripts._8_1E.Utility.GetIDFromEMail(request.Header.To);
            Guid messageId = Guid.NewGuid();
            string relatesToMessageId = Engine.Erx.SureScripts._8_1E.Utility.ToSSGuid(request.Header.MessageId);
            // Unlike 4.20, SetTransactionData receives the new id as a string, and this local
            // messageId is then used directly for history, export, the request link and the audit.
            response.SetTransactionData(from, to, messageId.ToString(), relatesToMessageId);
            response.Header.TestMessageInd = request.Header.TestMessageInd;
            response.Pharmacy = request.Pharmacy;
            response.Prescriber = request.Prescriber;
            response.Patient = request.Patient;
            // Both segments are copied from the request, so each needs its refill count, refill
            // type and written date updated below.
            response.MedicationPrescribed = request.MedicationPrescribed;
            response.MedicationDispensed = request.MedicationDispensed;
            if (supervisingProviderId == Guid.Empty)
            {
                response.Supervisor = request.Supervisor;
            }
            else
            {
                ErxProvider erxSupervisor = (from p in ListCache.Lists.ErxProviders
                                             where p.ProviderId == supervisingProviderId
                                             && p.PracticeId == patientMedicationToRenew.PracticeId
                                             select p).DefaultIfEmpty(null).First();
                ProviderPractice supervisor = (from p in ListCache.Lists.ProviderPractices
                                               where p.ProviderId == supervisingProviderId
                                               && p.PracticeId == patientMedicationToRenew.PracticeId
                                               select p).DefaultIfEmpty(null).First();
                Provider supervisorProvider = (from p in ListCache.Lists.Providers
                                               where p.ProviderId == supervisingProviderId
                                               select p).DefaultIfEmpty(null).First();
                if (supervisorProvider == null)
                {
                    throw new Exception(String.Format("approve refill failed, unable to load supervising provider for id ({0})", supervisingProviderId));
                }
                response.SetSupervisor(erxSupervisor, supervisor, supervisorProvider);
            }
            response.RxReferenceNumber = request.RxReferenceNumber;
            response.OrderId = request.OrderId;
            Engine.Erx.SureScripts._8_1E.enumSureScriptsRefillStatus approvalStatus =
                Engine.Erx.SureScripts._8_1E.enumSureScriptsRefillStatus.eAPPROVED;
            int requestedRefillQuantity = 0;
            try
            {
                requestedRefillQuantity = Convert.ToInt32(erxRefillDetails.RequestedRefillQuantity);
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("unable to convert requested refill quantity of '{0}' ToInt32 for message ({1})", erxRefillDetails.RequestedRefillQuantity, erxRefillDetails.MessageId));
                throw new Exception("approve refill failed, see inner exception", ex);
            }
            // The comparison uses the integer form of the pharmacy's requested count. Any
            // difference, higher or lower, yields eAPPROVED_WITH_CHANGES.
            if (approvedRefillRequest.Refills != requestedRefillQuantity)
            {
                approvalStatus = Engine.Erx.SureScripts._8_1E.enumSureScriptsRefillStatus.eAPPROVED_WITH_CHANGES;
            }
            response.ApprovalStatus.Response = approvalStatus;
            response.ApprovalStatus.Note = approvedRefillRequest.Note;
            response.ApprovalStatus.Approved = true;
            // Both segments carry the full approved count with the additional-refills-authorized
            // type, unlike 4.20's number-of-refills type.
            response.MedicationPrescribed.Refills.Quantity = approvedRefillRequest.Refills.ToString();
            response.MedicationDispensed.Refills.Quantity = approvedRefillRequest.Refills.ToString();
            response.MedicationPrescribed.Refills.RefillType = Engine.Erx.SureScripts._8_1E.enumSureScriptRefillType.eADDITIONAL_REFILLS_AUTHORIZED;
            response.MedicationDispensed.Refills.RefillType = Engine.Erx.SureScripts._8_1E.enumSureScriptRefillType.eADDITIONAL_REFILLS_AUTHORIZED;
            response.MedicationPrescribed.WrittenDate = DateTime.Now;
            response.MedicationDispensed.WrittenDate = DateTime.Now;

            SureScriptsSettings settings = null;
            using (ISureScriptsSettingsDataAccess dataAccess = CreateService<ISureScriptsSettingsDataAccess>())
            {
                settings = dataAccess.GetSettings();
            }
            // The writer gets its settings through an object initializer. It produces Xml the same
            // way as the 4.20 writer.
            Engine.Erx.SureScripts._8_1E.RefillResponseWriter refillResponseWriter =
                new Engine.Erx.SureScripts._8_1E.RefillResponseWriter() { Settings = settings };
            refillResponseWriter.WriteXML(response);

            using (IErxDataAccess dataAccess = CreateService<IErxDataAccess>())
            {
                string preferredEnrollment = response.EnrollmentType.ToString();
                string eventSource = Engine.Erx.SureScripts._8_1E.enumSureScriptsMessageType.RefillResponse.ToString();
                dataAccess.UpdateErxHistory(approvedRefillRequest.Request.RequestId,
                                                eventSource,
                                                refillResponseWriter.Xml
                                                );
                // The local messageId is recorded in place of reading it back from the response
                // header as the 4.20 path does.
                dataAccess.AddToErxHistory(preferredEnrollment,
                                                eventSource,
                                                refillResponseWriter.Xml,
                                                messageId,
                                                response.PharmacyId,
                                                response.ProviderId,
                                                response.PersonId,
                                                response.OrderId
                                                );
                dataAccess.AddToSureScriptsMsgExport(refillResponseWriter.Xml, eventSource,
                                                     messageId, "P"
                                                     );
                dataAccess.UpdateErxRefillRequest(approvedRefillRequest.Request.RequestId, messageId);
            }

            PatientMedication approvedMedication = null;
            using (IXE_RefillDataAccess medicationDataAccess = CreateService<IXE_RefillDataAccess>())
            {
                approvedMedication = medicationDataAccess.GetByUniqueId(medicationTargetUniqueId, Guid.Empty);
            }
            using (IErxDataAccess erxDataAccess = CreateService<IErxDataAccess>())
            {
                erxDataAccess.AuditSentMedication(approvedMedication, erxRefillDetails.PharmacyId, erxRefillDetails.PharmacyName, messageId);

                if (!erxDataAccess.IsWorkflowTaskAccepted(approvedRefillRequest.Request.WorkflowTaskId))
                {
                    erxDataAccess.CompleteErxRefillRequestWorkflowTask(approvedRefillRequest.Request.WorkflowTaskId);
                }
            }

            // The 8.1E email builder is given the approved count and eNONE; the deny reason is
            // ignored on approval.
            Guid emailId = CreatePatientEmailPerSureScriptsVersion81EFormat(
                                erxRefillDetails,
                                encounterId,
                                true,
                                approvedRefillRequest.Refills,
                                Engine.Erx.SureScripts._8_1E.enumSureScriptsDenyReason.eNONE,
                                approvedRefillRequest.Note
                            );

            using (IErxDataAccess erxDataAccess = CreateService<IErxDataAccess>())
            {
                erxDataAccess.UpdateErxRefillRequestStatus(approvedRefillRequest.Request.RequestId, emailId, "A");
            }

            return refillResult;
        }

        /// <summary>
        /// Approves a 10.6 refill request. After the count, details, pharmacy and DEA checks it
        /// renews right away, with no medication, provider or supervisor lookup. The response is
        /// built from the parsed request by RxRefillResponse, and the renewed medication id is
        /// recorded in history in place of an order id.
        /// </summary>
        private RefillResult ApprovePerSureScriptsVersion106Format(ApprovedRefillRequest approvedRefillRequest, Guid encounterId)
        {
            RefillResult refillResult = new RefillResult();

            refillResult.Succeeded = true;
            List<string> validationErrors = new List<string>();
            refillResult.Errors = validationErrors;

            // The same minimum of one approved fill applies here as in the older formats.
            if (approvedRefillRequest.Refills < 1)
            {
                StringBuilder refillError = new StringBuilder();
                refillError.AppendFormat(Resources.INVALID_REFILL_AMOUNT);
                validationErrors.Add(refillError.ToString());
                refillResult.Succeeded = false;
                return refillResult;
            }

            ErxRefillDetails erxRefillDetails = null;
            using (IErxDataAccess erxDataAccess = CreateService<IErxDataAccess>())
            {
                erxRefillDetails = erxDataAccess.GetErxRefillDetails(approvedRefillRequest.Request.RequestId);
            }
            if (erxRefillDetails == null)
            {
                throw new Exception(String.Format("approve refill failed, unable to load erx refill details for ({0})", approvedRefillRequest.Request.RequestId));
            }

            if (String.IsNullOrEmpty(erxRefillDetails.PharmacyName) || erxRefillDetails.PharmacyId == Guid.Empty)
            {
                throw new Exception(String.Format("approve refill failed, unable to find requesting pharmacy for ({0})", approvedRefillRequest.Request.RequestId));
            }

            // The same DEA rule applies: a class above zero returns a validation message before
            // anything is written.
            int deaClass = Convert.ToInt32(erxRefillDetails.DeaClass);

            if (deaClass > 0)
            {
                StringBuilder deaError = new StringBuilder();
                deaError.AppendFormat(Resources.REFILL_DEA_NOT_SUPPORTED, deaClass);
                validationErrors.Add(deaError.ToString());
                refillResult.Succeeded = false;
                return refillResult;
            }

            // create renewed medication
            Guid medicationTargetUniqueId = Guid.Empty;
            using (IErxDataAccess dataAccess = CreateService<IErxDataAccess>())
            {
                // For example, approving 2 renews with refillNumber 1. An empty returned id
                // becomes UNABLE_TO_RENEW_MEDICATION.
                int refillNumber = approvedRefillRequest.Refills - 1;
                medicationTargetUniqueId = dataAccess.RenewMedication(approvedRefillRequest.MedicationUniqueIdToRenew,
                                                                        refillNumber,
                                                                        encounterId,
                                                                        approvedRefillRequest.MedicationDurAuditId,
                                                                        erxRefillDetails.RequestedAmount,
                                                                        erxRefillDetails.ProviderId);
            }
            if (medicationTargetUniqueId == Guid.Empty)
            {
                validationErrors.Add(Resources.UNABLE_TO_RENEW_MEDICATION);
                refillResult.Succeeded = false;
                return refillResult;
            }

            // create and send response message

            RequestMessage requestMessage = null;
            using (IErxDataAccess dataAccess = CreateService<IErxDataAccess>())
            {
                requestMessage = dataAccess.GetRequestMessage(approvedRefillRequest.Request.RequestId);
            }
            if (requestMessage == null)
            {
                throw new Exception(String.Format(
                        "approve refill failed, unable to load erx request message for id ({0})",
                        approvedRefillRequest.Request.RequestId)
                    );
            }

            // The message is parsed with the 10.6 schema reader. The result seeds the response, so
            // every section not overwritten below comes from the pharmacy's request.
            RxRefillRequestReader requestReader = new RxRefillRequestReader(enumMessageSchema.Surescripts_V10_6);
            RxRefillRequest request = requestReader.GetRxRefillRequestReader(requestMessage.Message);

            RxRefillResponse response = new RxRefillResponse(request);
            Guid messageId = Guid.NewGuid();
            // Guid.ToString() with no format gives the hyphenated 32-digit form. The 10.6 denial
            // uses the N format, which has no hyphens.
            response.Header.MessageID = messageId.ToString();

            // Header mail types and indicators are set to fixed values here rather than copied
            // from the request, as the older formats copy the test indicator.
            response.Header.ToMailType = enumERxMailType.Doctor;
            response.Header.FromMailType = enumERxMailType.Pharmacy;
            response.Header.TestMessageInd = false;
            response.Header.AuthenticateInd = false;
            response.ApprovalStatus.Note = approvedRefillRequest.Note;
            response.ApprovalStatus.Approved = true;

            // Update Prescribed segment
            response.MedicationPrescribed.Refills.Quantity = approvedRefillRequest.Refills.ToString();
            // The refill type is fixed to additional refills authorized for approvals. Quantity,
            // written date and potency unit code are then set on the prescribed segment.
            response.MedicationPrescribed.Refills.RefillType = enumSureScriptRefillType.RpcgAdditionalRefillsAuth; //hard coded.
            response.MedicationPrescribed.WrittenDate = DateTime.Now;
            // The potency unit code is copied from the parsed request onto the response's
            // prescribed quantity after the response is constructed.
            response.MedicationPrescribed.Quantity.PotencyUnitCode = request.MedicationPrescribed.Quantity.PotencyUnitCode;

            // Update Dispensed segment
            response.MedicationDispensed.Refills.Quantity = approvedRefillRequest.Refills.ToString();
            response.MedicationDispensed.Refills.RefillType = enumSureScriptRefillType.RpcgAdditionalRefillsAuth; //hard coded.
            response.MedicationDispensed.WrittenDate = DateTime.Now;
            response.MedicationDispensed.Quantity.PotencyUnitCode = request.MedicationDispensed.Quantity.PotencyUnitCode;
            // When the dispensed segment has no drug description, it is replaced by the prescribed
            // segment, so the response always carries a described dispensed medication.
            if (string.IsNullOrEmpty(response.MedicationDispensed.DrugDescription))
            {
                response.MedicationDispensed = response.MedicationPrescribed;
            }

            // Starts at ApprovedRpnh and becomes ApprovedChanged when the approved count differs
            // from the integer requested count. For example, requested 1 and approved 3 gives
            // ApprovedChanged.
            enumSureScriptsRefillStatus approvalStatus = enumSureScriptsRefillStatus.ApprovedRpnh;
            int requestedRefillQuantity = 0;
            try
            {
                // A conversion failure is logged with the raw value and message id, then rethrown
                // wrapped, after the renewal has already been stored.
                requestedRefillQuantity = Convert.ToInt32(erxRefillDetails.RequestedRefillQuantity);
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("unable to convert requested refill quantity of '{0}' ToInt32 for message ({1})", erxRefillDetails.RequestedRefillQuantity, erxRefillDetails.MessageId));
                throw new Exception("approve refill failed, see inner exception", ex);
            }

            if (approvedRefillRequest.Refills != requestedRefillQuantity)
            {
                approvalStatus = enumSureScriptsRefillStatus.ApprovedChanged;
            }
            response.ApprovalStatus.Response = approvalStatus;

            RxRefillResponseWriter refillWriter = new RxRefillResponseWriter(enumMessageSchema.Surescripts_V10_6);
            // This writer returns the XML as a string, where the older writers expose it through
            // their Xml property.
            string responseMessageXml = refillWriter.WriteXML(response);

            using (IErxDataAccess dataAccess = CreateService<IErxDataAccess>())
            {
                // History is tagged with the fixed event source SURESCRIPTS and message type
                // RefillResponse. The export call below is given the message type rather than the
                // event source.
                string eventSource = "SURESCRIPTS";
                string responseMessageType = "RefillResponse";
                dataAccess.UpdateErxHistory(
                    approvedRefillRequest.Request.RequestId,
                    responseMessageType,
                    responseMessageXml
                    );
                // The last history argument is the renewed medication id here, where the 4.20 and
                // 8.1E approvals pass the request's order id.
                dataAccess.AddToErxHistory(
                    eventSource,
                    responseMessageType,
                    responseMessageXml,
                    messageId,
                    erxRefillDetails.PharmacyId,
                    erxRefillDetails.ProviderId,
                    erxRefillDetails.PersonId,
                    medicationTargetUniqueId
                    );
                dataAccess.AddToSureScriptsMsgExport(
                    responseMessageXml,
                    responseMessageType,
                    messageId,
                    "P"
                    );
                dataAccess.UpdateErxRefillRequest(approvedRefillRequest.Request.RequestId, messageId);
            }

            PatientMedication approvedMedication = null;
            using (IXE_RefillDataAccess medicationDataAccess = CreateService<IXE_RefillDataAccess>())
            {
                approvedMedication = medicationDataAccess.GetByUniqueId(medicationTargetUniqueId, Guid.Empty);
            }
            using (IErxDataAccess erxDataAccess = CreateService<IErxDataAccess>())
            {
                erxDataAccess.AuditSentMedication(
                    approvedMedication,
                    erxRefillDetails.PharmacyId,
                    erxRefillDetails.PharmacyName,
                    messageId
                    );
                if (!erxDataAccess.IsWorkflowTaskAccepted(approvedRefillRequest.Request.WorkflowTaskId))
                {
                    erxDataAccess.CompleteErxRefillRequestWorkflowTask(approvedRefillRequest.Request.WorkflowTaskId);
                }
            }

            // enumSureScriptsDenyReason.Other is passed with approved set to true. The approved
            // branch of the email builder never reads the reason.
            Guid emailId = CreatePatientEmailPerSureScriptsVersion106Format(
                                erxRefillDetails,
                                encounterId,
                                true,
                                approvedRefillRequest.Refills,
                                enumSureScriptsDenyReason.Other,
                                approvedRefillRequest.Note
                            );

            using (IErxDataAccess erxDataAccess = CreateService<IErxDataAccess>())
            {
                erxDataAccess.UpdateErxRefillRequestStatus(approvedRefillRequest.Request.RequestId, emailId, "A");
            }

            return refillResult;
        }

        /// <summary>
        /// Denies a 4.20 refill request. It builds the response from the stored request, finds the
        /// medication's practice (falling back to the request's), checks the supervisor like
        /// approval does but with a stricter identifier rule, then records the response, closes the
        /// workflow task, writes a denial email and sets status "D". No medication is renewed.
        /// </summary>
        private RefillResult DenyPerSureScriptsVersion420Format(DeniedRefillRequest deniedRefillRequest,
            Guid encounterId)
        {
            RefillResult refillResult = new RefillResult();
            refillResult.Succeeded = true;
            List<string> validationErrors = new List<string>();
            refillResult.Errors = validationErrors;

            // load refill details

            ErxRefillDetails erxRefillDetails = null;
            using (IErxDataAccess erxDataAccess = CreateService<IErxDataAccess>())
            {
                // Refill details and the request message are each read in their own data-access
                // service. Their results feed the response and the email below.
                erxRefillDetails = erxDataAccess.GetErxRefillDetails(deniedRefillRequest.Request.RequestId);
            }

            RequestMessage requestMessage = null;
            using (IErxDataAccess dataAccess = CreateService<IErxDataAccess>())
            {
                requestMessage = dataAccess.GetRequestMessage(deniedRefillRequest.Request.RequestId);
            }

            // create and send response message
            Engine.Erx.SureScripts._4_20.RefillRequestReader requestReader =
                new Engine.Erx.SureScripts._4_20.RefillRequestReader(requestMessage.Type);
            // The stored message is parsed with the 4.20 reader for its Type. Sections copied from
            // it form the body of the denial.
            Engine.Erx.SureScripts._4_20.RefillRequest request =
                requestReader.GetRxRefillRequest(requestMessage.Message);

            Engine.Erx.SureScripts._4_20.RefillResponse response = new Engine.Erx.SureScripts._4_20.RefillResponse();
            response.SetIds(Session.EnterpriseId, Session.PracticeId, Session.UserId.ToString());
            response.PersonId = erxRefillDetails.PersonId;
            response.ProviderId = erxRefillDetails.ProviderId;
            response.PharmacyId = erxRefillDetails.PharmacyId;
            string from = Engine.Erx.SureScripts._4_20.Utility.GetIDFromEMail(request.Header.From);
            string to = Engine.Erx.SureScripts._4_20.Utility.GetIDFromEMail(request.Header.To);
            // Each denial gets a fresh message id. The relates-to id comes from the request header
            // through ToSSGuid, the same as on approval.
            Guid messageId = Guid.NewGuid();
            string relatesToMessageId = Engine.Erx.SureScripts._4_20.Utility.ToSSGuid(request.Header.MessageId);
            response.SetTransactionData(from, to, messageId, relatesToMessageId);
            response.Header.TestMessageInd = request.Header.TestMessageInd;
            response.Pharmacy = request.Pharmacy;
            response.Prescriber = request.Prescriber;
            response.Patient = request.Patient;
            response.Medication = request.Medication;

            // The medication id is found by person, NDC and practice, because a denial receives no
            // medication id from the caller.
            Guid uniqueId = Guid.Empty;
            using (IErxDataAccess dataAccess = CreateService<IErxDataAccess>())
            {
                uniqueId = dataAccess.GetRefillMedicationUniqueId(erxRefillDetails.PersonId,
                    erxRefillDetails.NdcId, erxRefillDetails.PracticeId);
            }

            // get medication from med history
            PatientMedication patientMedicationToRenew = null;
            using (IXE_RefillDataAccess medicationDataAccess = CreateService<IXE_RefillDataAccess>())
            {
                patientMedicationToRenew = medicationDataAccess.GetByUniqueId(uniqueId, Guid.Empty);
            }
            // A medication missing from history falls back to the request's practice.
            var medicationPracticeId = patientMedicationToRenew != null ? patientMedicationToRenew.PracticeId : erxRefillDetails.PracticeId;

            // get provider associated with refill request
            ErxProvider erxProvider = null;
            // The provider is matched in the medication's practice, or in the request's practice
            // when the medication was not found.
            erxProvider = (from p in ListCache.Lists.ErxProviders
                           where p.ProviderId == erxRefillDetails.ProviderId && p.PracticeId == medicationPracticeId
                           select p).DefaultIfEmpty(null).First();

            // using provider get supervising provider; if provider required supervisor but supervisor not present or associated with invalid contact ERROR
            Guid supervisingProviderId = Guid.Empty;
            if (erxProvider.RequireSupervisorInd == true)
            {
                // Unlike approval, denial requires all three identifiers to be present: DEA
                // number, NPI and SPI, along with no supervisor requirement of its own and not
                // deleted. A supervisor with only an NPI passes approval but not denial.
                var supervisor = (from pp in ListCache.Lists.ProviderPractices
                                  where
                                        pp.ProviderId == erxProvider.SupervisingProviderId &&
                                        pp.PracticeId == erxProvider.PracticeId
                                  join pm in ListCache.Lists.Providers
                                   on pp.ProviderId equals pm.ProviderId
                                  join pe in ListCache.Lists.ErxProviders
                                   on pp.ProviderId equals pe.ProviderId
                                  where
                                            !string.IsNullOrEmpty(pp.DeaNumber) &&
                                            !string.IsNullOrEmpty(pm.NationalProviderId) &&
                                            pe.RequireSupervisorInd == false &&
                                            !string.IsNullOrEmpty(pe.SpiNbr) &&
                                            pm.DeleteInd == false
                                  select pp).DefaultIfEmpty(null).First();

                // A missing qualifying supervisor returns SUPERVISOR_REQUIRED. The response built
                // above is discarded, and nothing has been recorded yet.
                if (supervisor == null)
                {
                    validationErrors.Add(Resources.SUPERVISOR_REQUIRED);
                    refillResult.Succeeded = false;
                    return refillResult;
                }

                ErxProvider erxSupervisor = (from p in ListCache.Lists.ErxProviders
                                             where p.ProviderId == supervisor.ProviderId &&
                                                    p.PracticeId == supervisor.PracticeId
                                             select p).DefaultIfEmpty(null).First();
                if (erxSupervisor == null)
                {
                    validationErrors.Add(Resources.SUPERVISOR_REQUIRED);
                    refillResult.Succeeded = false;
                    return refillResult;
                }
                supervisingProviderId = erxSupervisor.ProviderId;
            }

            // With no supervisor required, the request's supervisor section is echoed. Otherwise
            // it is rebuilt from the cache in the medication's practice.
            if (supervisingProviderId == Guid.Empty)
            {
                response.Supervisor = request.Supervisor;
            }
            else
            {
                ErxProvider erxSupervisor = (from p in ListCache.Lists.ErxProviders
                                             where p.ProviderId == supervisingProviderId
                                             && p.PracticeId == medicationPracticeId
                                             select p).DefaultIfEmpty(null).First();
                ProviderPractice supervisor = (from p in ListCache.Lists.ProviderPractices
                                               where p.ProviderId == supervisingProviderId
                                               && p.PracticeId == medicationPracticeId
                                               select p).DefaultIfEmpty(null).First();
                Provider supervisorProvider = (from p in ListCache.Lists.Providers
                                               where p.ProviderId == supervisingProviderId
                                               select p).DefaultIfEmpty(null).First();
                // All three supervisor lookups are passed to SetSupervisor as found, without the
                // Provider null check that approval performs.
                response.SetSupervisor(erxSupervisor, supervisor, supervisorProvider);
            }

            response.RxReferenceNumber = request.RxReferenceNumber;
            response.OrderId = request.OrderId;
            // The deny reason is cast numerically from the caller's reason to the 4.20 enum. C#
            // enum casts map by underlying value, not by name, so both enums must number their
            // reasons alike.
            response.ApprovalStatus.Response = Engine.Erx.SureScripts._4_20.enumSureScriptsRefillStatus.eDENIED;
            response.ApprovalStatus.Note = deniedRefillRequest.Note;
            response.ApprovalStatus.Approved = false;
            response.ApprovalStatus.DenyReason = (Engine.Erx.SureScripts._4_20.enumSureScriptsDenyReason)deniedRefillRequest.Reason;
            // A denial sends a refill quantity of 0 with the number-of-refills type, and stamps
            // the written date with the local current time.
            response.Medication.Refills.Quantity = "0";
            response.Medication.Refills.RefillType = Engine.Erx.SureScripts._4_20.enumSureScriptRefillType.eNUMBER_OF_REFILLS;
            response.Medication.WrittenDate = DateTime.Now;

            SureScriptsSettings settings = null;
            using (ISureScriptsSettingsDataAccess dataAccess = CreateService<ISureScriptsSettingsDataAccess>())
            {
                settings = dataAccess.GetSettings();
            }
            Engine.Erx.SureScripts._4_20.RefillResponseWriter refillResponseWriter = new Engine.Erx.SureScripts._4_20.RefillResponseWriter();
            refillResponseWriter.Settings = settings;
            // The writer's Xml output is what the history, export and request-link calls below
            // record, keyed by the response header's message id.
            refillResponseWriter.WriteXML(response);

            using (IErxDataAccess dataAccess = CreateService<IErxDataAccess>())
            {
                string preferredEnrollment = response.EnrollmentType.ToString();
                string eventSource = Engine.Erx.SureScripts._4_20.enumSureScriptsMessageType.RefillResponse.ToString();

                dataAccess.UpdateErxHistory(deniedRefillRequest.Request.RequestId,
                                                eventSource,
                                                refillResponseWriter.Xml
                                                );
                dataAccess.AddToErxHistory(preferredEnrollment,
                                                eventSource,
                                                refillResponseWriter.Xml,
                                                response.Header.MessageId,
                                                response.PharmacyId,
                                                response.ProviderId,
                                                response.PersonId,
                                                response.OrderId
                                                );
                dataAccess.AddToSureScriptsMsgExport(refillResponseWriter.Xml, eventSource,
                                                     response.Header.MessageId, "P"
                                                     );
                dataAccess.UpdateErxRefillRequest(deniedRefillRequest.Request.RequestId, response.Header.MessageId);
            }

            using (IErxDataAccess erxDataAccess = CreateService<IErxDataAccess>())
            {
                // As on approval, the workflow task is completed only if it has not already been
                // accepted.
                if (!erxDataAccess.IsWorkflowTaskAccepted(deniedRefillRequest.Request.WorkflowTaskId))
                {
                    erxDataAccess.CompleteErxRefillRequestWorkflowTask(deniedRefillRequest.Request.WorkflowTaskId);
                }
            }

            // The email builder receives approved = false and a refill count of 0. The deny reason
            // is cast again to the 4.20 enum and picks the reason text shown in the email.
            Guid emailId = CreatePatientEmailPerSureScriptsVersion420Format(erxRefillDetails, encounterId,
                false, 0, (Engine.Erx.SureScripts._4_20.enumSureScriptsDenyReason)deniedRefillRequest.Reason, deniedRefillRequest.Note);

            using (IErxDataAccess erxDataAccess = CreateService<IErxDataAccess>())
            {
                erxDataAccess.UpdateErxRefillRequestStatus(deniedRefillRequest.Request.RequestId, emailId, "D");
            }

            return refillResult;
        }

        /// <summary>
        /// Denies an 8.1E refill request with the same steps and the same all-three-identifiers
        /// supervisor rule as the 4.20 denial. Both medication segments are zeroed, and the local
        /// messageId is used for history, export and the request link.
        /// </summary>
        private RefillResult DenyPerSureScriptsVersion81EFormat(DeniedRefillRequest deniedRefillRequest,
            Guid encounterId)
        {
            RefillResult refillResult = new RefillResult();
            refillResult.Succeeded = true;
            List<string> validationErrors = new List<string>();
            refillResult.Errors = validationErrors;

            // load refill details

            ErxRefillDetails erxRefillDetails = null;
            using (IErxDataAccess erxDataAccess = CreateService<IErxDataAccess>())
            {
                erxRefillDetails = erxDataAccess.GetErxRefillDetails(deniedRefillRequest.Request.RequestId);
            }

            RequestMessage requestMessage = null;
            using (IErxDataAccess dataAccess = CreateService<IErxDataAccess>())
            {
                requestMessage = dataAccess.GetRequestMessage(deniedRefillRequest.Request.RequestId);
            }

            // create and send response message
            Engine.Erx.SureScripts._8_1E.RefillRequestReader requestReader =
                new Engine.Erx.SureScripts._8_1E.RefillRequestReader(requestMessage.Type);
            Engine.Erx.SureScripts._8_1E.RefillRequest request =
                requestReader.GetRxRefillRequest(requestMessage.Message);

            Engine.Erx.SureScripts._8_1E.RefillResponse response = new Engine.Erx.SureScripts._8_1E.RefillResponse();
            response.SetIds(Session.EnterpriseId, Session.PracticeId, Session.UserId.ToString());
            response.PersonId = erxRefillDetails.PersonId;
            response.ProviderId = erxRefillDetails.ProviderId;
            response.PharmacyId = erxRefillDetails.PharmacyId;
            string from = Engine.Erx.SureScripts._8_1E.Utility.GetIDFromEMail(request.Header.From);
            string to = Engine.Erx.SureScripts._8_1E.Utility.GetIDFromEMail(request.Header.To);
            Guid messageId = Guid.NewGuid();
            string relatesToMessageId = Engine.Erx.SureScripts._8_1E.Utility.ToSSGuid(request.Header.MessageId);
            // The new id is passed as text to SetTransactionData, matching the 8.1E approval.
            response.SetTransactionData(from, to, messageId.ToString(), relatesToMessageId);
            response.Header.TestMessageInd = request.Header.TestMessageInd;
            response.Pharmacy = request.Pharmacy;
            response.Prescriber = request.Prescriber;
            response.Patient = request.Patient;
            response.MedicationPrescribed = request.MedicationPrescribed;
            response.MedicationDispensed = request.MedicationDispensed;

            Guid uniqueId = Guid.Empty;
            using (IErxDataAccess dataAccess = CreateService<IErxDataAccess>())
            {
                uniqueId = dataAccess.GetRefillMedicationUniqueId(erxRefillDetails.PersonId,
                    erxRefillDetails.NdcId, erxRefillDetails.PracticeId);
            }

            // get medication from med history
            PatientMedication patientMedicationToRenew = null;
            // Absence of the medication is tolerated here: the following line falls back to the
            // request's practice instead of throwing as approval does.
            using (IXE_RefillDataAccess medicationDataAccess = CreateService<IXE_RefillDataAccess>())
            {
                patientMedicationToRenew = medicationDataAccess.GetByUniqueId(uniqueId, Guid.Empty);
            }
            // A medication missing from history falls back to the request's practice.
            var medicationPracticeId = patientMedicationToRenew != null ? patientMedicationToRenew.PracticeId : erxRefillDetails.PracticeId;

            // get provider associated with refill request
            ErxProvider erxProvider = null;
            erxProvider = (from p in ListCache.Lists.ErxProviders
                           where p.ProviderId == erxRefillDetails.ProviderId && p.PracticeId == medicationPracticeId
                           select p).DefaultIfEmpty(null).First();

            // using provider get supervising provider; if provider required supervisor but supervisor not present or associated with invalid contact ERROR
            Guid supervisingProviderId = Guid.Empty;
            if (erxProvider.RequireSupervisorInd == true)
            {
                var supervisor = (from pp in ListCache.Lists.ProviderPractices
                                  where
                                        pp.ProviderId == erxProvider.SupervisingProviderId &&
                                        pp.PracticeId == erxProvider.PracticeId
                                  join pm in ListCache.Lists.Providers
                                   on pp.ProviderId equals pm.ProviderId
                                  join pe in ListCache.Lists.ErxProviders
                                   on pp.ProviderId equals pe.ProviderId
                                  where
                                            !string.IsNullOrEmpty(pp.DeaNumber) &&
                                            !string.IsNullOrEmpty(pm.NationalProviderId) &&
                                            pe.RequireSupervisorInd == false &&
                                            !string.IsNullOrEmpty(pe.SpiNbr) &&
                                            pm.DeleteInd == false
                                  select pp).DefaultIfEmpty(null).First();

                if (supervisor == null)
                {
                    validationErrors.Add(Resources.SUPERVISOR_REQUIRED);
                    refillResult.Succeeded = false;
                    return refillResult;
                }

                ErxProvider erxSupervisor = (from p in ListCache.Lists.ErxProviders
                                             where p.ProviderId == supervisor.ProviderId &&
                                                    p.PracticeId == supervisor.PracticeId
                                             select p).DefaultIfEmpty(null).First();
                if (erxSupervisor == null)
                {
                    validationErrors.Add(Resources.SUPERVISOR_REQUIRED);
                    refillResult.Succeeded = false;
                    return refillResult;
                }
                supervisingProviderId = erxSupervisor.ProviderId;
            }

            if (supervisingProviderId == Guid.Empty)
            {
                response.Supervisor = request.Supervisor;
            }
            else
            {
                ErxProvider erxSupervisor = (from p in ListCache.Lists.ErxProviders
                                             where p.ProviderId == supervisingProviderId
                                             && p.PracticeId == medicationPracticeId
                                             select p).DefaultIfEmpty(null).First();
                ProviderPractice supervisor = (from p in ListCache.Lists.ProviderPractices
                                               where p.ProviderId == supervisingProviderId
                                               && p.PracticeId == medicationPracticeId
                                               select p).DefaultIfEmpty(null).First();
                Provider supervisorProvider = (from p in ListCache.Lists.Providers
                                               where p.ProviderId == supervisingProviderId
                                               select p).DefaultIfEmpty(null).First();
                response.SetSupervisor(erxSupervisor, supervisor, supervisorProvider);
            }

            response.RxReferenceNumber = request.RxReferenceNumber;
            response.OrderId = request.OrderId;
            response.ApprovalStatus.Response = Engine.Erx.SureScripts._8_1E.enumSureScriptsRefillStatus.eDENIED;
            response.ApprovalStatus.Note = deniedRefillRequest.Note;
            response.ApprovalStatus.Approved = false;
            // The reason is cast by numeric value to the 8.1E enum, so its numbering must match
            // the caller's reason values.
            response.ApprovalStatus.DenyReason = (Engine.Erx.SureScripts._8_1E.enumSureScriptsDenyReason)deniedRefillRequest.Reason;
            // Both prescribed and dispensed segments get a quantity of 0. The refill type is still
            // additional refills authorized, as in the 8.1E approval.
            response.MedicationPrescribed.Refills.Quantity = "0";
            response.MedicationDispensed.Refills.Quantity = "0";
            response.MedicationPrescribed.Refills.RefillType = Engine.Erx.SureScripts._8_1E.enumSureScriptRefillType.eADDITIONAL_REFILLS_AUTHORIZED;
            response.MedicationDispensed.Refills.RefillType = Engine.Erx.SureScripts._8_1E.enumSureScriptRefillType.eADDITIONAL_REFILLS_AUTHORIZED;
            response.MedicationPrescribed.WrittenDate = DateTime.Now;
            response.MedicationDispensed.WrittenDate = DateTime.Now;

            SureScriptsSettings settings = null;
            using (ISureScriptsSettingsDataAccess dataAccess = CreateService<ISureScriptsSettingsDataAccess>())
            {
                settings = dataAccess.GetSettings();
            }
            Engine.Erx.SureScripts._8_1E.RefillResponseWriter refillResponseWriter = new Engine.Erx.SureScripts._8_1E.RefillResponseWriter();
            refillResponseWriter.Settings = settings;
            refillResponseWriter.WriteXML(response);

            using (IErxDataAccess dataAccess = CreateService<IErxDataAccess>())
            {
                string preferredEnrollment = response.EnrollmentType.ToString();
                string eventSource = Engine.Erx.SureScripts._8_1E.enumSureScriptsMessageType.RefillResponse.ToString();

                dataAccess.UpdateErxHistory(deniedRefillRequest.Request.RequestId,
                                                eventSource,
                                                refillResponseWriter.Xml
                                                );
                // History and export are keyed by the local messageId rather than a value read
                // back from the response header.
                dataAccess.AddToErxHistory(preferredEnrollment,
                                                eventSource,
                                                refillResponseWriter.Xml,
                                                messageId,
                                                response.PharmacyId,
                                                response.ProviderId,
                                                response.PersonId,
                                                response.OrderId
                                                );
                dataAccess.AddToSureScriptsMsgExport(refillResponseWriter.Xml, eventSource,
                                                     messageId, "P"
                                                     );
                dataAccess.UpdateErxRefillRequest(deniedRefillRequest.Request.RequestId, messageId);
            }

            using (IErxDataAccess erxDataAccess = CreateService<IErxDataAccess>())
            {
                if (!erxDataAccess.IsWorkflowTaskAccepted(deniedRefillRequest.Request.WorkflowTaskId))
                {
                    erxDataAccess.CompleteErxRefillRequestWorkflowTask(deniedRefillRequest.Request.WorkflowTaskId);
                }
            }

            // The denial email is built with the 8.1E enum form of the reason so the switch in
            // that builder can pick its text.
            Guid emailId = CreatePatientEmailPerSureScriptsVersion81EFormat(erxRefillDetails, encounterId,
                false, 0, (Engine.Erx.SureScripts._8_1E.enumSureScriptsDenyReason)deniedRefillRequest.Reason, deniedRefillRequest.Note);

            using (IErxDataAccess erxDataAccess = CreateService<IErxDataAccess>())
            {
                erxDataAccess.UpdateErxRefillRequestStatus(deniedRefillRequest.Request.RequestId, emailId, "D");
            }

            return refillResult;
        }

        /// <summary>
        /// Denies a 10.6 refill request without any supervisor or provider check. It supports
        /// requests with no encounter: then no email is written, and the unmatched status update is
        /// used. The prescription id recorded in history depends on whether an encounter is given
        /// and on the request's UniqID.
        /// </summary>
        private RefillResult DenyPerSureScriptsVersion106Format(DeniedRefillRequest deniedRefillRequest,
            Guid encounterId)
        {
            RefillResult refillResult = new RefillResult();
            refillResult.Succeeded = true;
            List<string> validationErrors = new List<string>();
            refillResult.Errors = validationErrors;

            // load refill details
            ErxRefillDetails erxRefillDetails = null;
            RequestMessage requestMessage = null;
            // Refill details and the request message are both read through a single data-access
            // service, unlike the older denials.
            using (IErxDataAccess dataAccess = CreateService<IErxDataAccess>())
            {
                erxRefillDetails = dataAccess.GetErxRefillDetails(deniedRefillRequest.Request.RequestId);
                requestMessage = dataAccess.GetRequestMessage(deniedRefillRequest.Request.RequestId);
            }

            // create and send response message
            RxRefillRequestReader requestReader = new RxRefillRequestReader(enumMessageSchema.Surescripts_V10_6);
            RxRefillRequest request = requestReader.GetRxRefillRequestReader(requestMessage.Message);

            // The response starts as a copy of the parsed request's sections through the
            // RxRefillResponse constructor. Fields set below override that copy.
            RxRefillResponse response = new RxRefillResponse(request);
            Guid messageId = Guid.NewGuid();
            // The N format writes the GUID as 32 digits without hyphens. The history and export
            // calls still receive the Guid value itself.
            response.Header.MessageID = messageId.ToString("N");

            response.Header.ToMailType = enumERxMailType.Doctor;
            response.Header.FromMailType = enumERxMailType.Pharmacy;
            response.Header.TestMessageInd = false;
            response.Header.AuthenticateInd = false;
            // Approved is false with status Denied. The reason is cast numerically to the 10.6
            // enum, and the note is passed through to the pharmacy.
            response.ApprovalStatus.Approved = false;
            response.ApprovalStatus.Response = enumSureScriptsRefillStatus.Denied;
            response.ApprovalStatus.DenyReason = (enumSureScriptsDenyReason)deniedRefillRequest.Reason;
            response.ApprovalStatus.Note = deniedRefillRequest.Note;

            // Update Prescribed segment
            response.MedicationPrescribed.Refills.Quantity = "0";
            // Denial uses the number-of-refills type with a quantity of 0, where 10.6 approval
            // uses additional refills authorized.
            response.MedicationPrescribed.Refills.RefillType = enumSureScriptRefillType.NumberOfRefills;
            response.MedicationPrescribed.WrittenDate = DateTime.Now;
            response.MedicationPrescribed.Quantity.PotencyUnitCode = request.MedicationPrescribed.Quantity.PotencyUnitCode;

            // Update Dispensed segment
            response.MedicationDispensed.Refills.Quantity = "0";
            response.MedicationDispensed.Refills.RefillType = enumSureScriptRefillType.NumberOfRefills;
            response.MedicationDispensed.WrittenDate = DateTime.Now;
            response.MedicationDispensed.Quantity.PotencyUnitCode = request.MedicationDispensed.Quantity.PotencyUnitCode;
            // As on approval, a dispensed segment without a drug description is replaced by the
            // prescribed segment before writing.
            if (string.IsNullOrEmpty(response.MedicationDispensed.DrugDescription))
            {
                response.MedicationDispensed = response.MedicationPrescribed;
            }

            RxRefillResponseWriter tempRefillWriter = new RxRefillResponseWriter(enumMessageSchema.Surescripts_V10_6);
            string responseMessageXml = tempRefillWriter.WriteXML(response);

            using (IErxDataAccess dataAccess = CreateService<IErxDataAccess>())
            {
                string responseMessageType = "RefillResponse";
                string eventSource = "SURESCRIPTS";
                Guid prescriptionId = Guid.Empty;

                // The && short-circuits: with no encounter, prescriptionId stays Guid.Empty. With
                // an encounter, a GUID in UniqID is used as is. Otherwise the id comes from the
                // person, NDC and practice lookup; for example, a non-GUID UniqID with an
                // encounter triggers that lookup.
                if (encounterId != Guid.Empty && !Guid.TryParse(request.MedicationPrescribed.UniqID, out prescriptionId))
                {
                    prescriptionId = dataAccess.GetRefillMedicationUniqueId(
                        erxRefillDetails.PersonId,
                        erxRefillDetails.NdcId,
                        erxRefillDetails.PracticeId
                        );
                }

                dataAccess.UpdateErxHistory(
                    deniedRefillRequest.Request.RequestId,
                    responseMessageType,
                    responseMessageXml
                    );

                // History gets the fixed SURESCRIPTS event source and the prescriptionId worked
                // out above as its last argument.
                dataAccess.AddToErxHistory(
                    eventSource,
                    responseMessageType,
                    responseMessageXml,
                    messageId,
                    erxRefillDetails.PharmacyId,
                    erxRefillDetails.ProviderId,
                    erxRefillDetails.PersonId,
                    prescriptionId
                    );

                dataAccess.AddToSureScriptsMsgExport(
                    responseMessageXml,
                    responseMessageType,
                    messageId,
                    "P"
                    );
                dataAccess.UpdateErxRefillRequest(deniedRefillRequest.Request.RequestId, messageId);
            }

            using (IErxDataAccess erxDataAccess = CreateService<IErxDataAccess>())
            {
                if (!erxDataAccess.IsWorkflowTaskAccepted(deniedRefillRequest.Request.WorkflowTaskId))
                {
                    erxDataAccess.CompleteErxRefillRequestWorkflowTask(deniedRefillRequest.Request.WorkflowTaskId);
                }
            }

            Guid emailId = Guid.Empty;
            // An email is created only when an encounter is given; otherwise emailId stays
            // Guid.Empty for the status update below.
            if (encounterId != Guid.Empty)
            {
                emailId = CreatePatientEmailPerSureScriptsVersion106Format(
                               erxRefillDetails,
                               encounterId,
                               false,
                               0,
                               (enumSureScriptsDenyReason)deniedRefillRequest.Reason,
                               deniedRefillRequest.Note
                           );
            }

            using (IErxDataAccess erxDataAccess = CreateService<IErxDataAccess>())
            {
                // With an encounter, the regular status update is used; without one, the unmatched
                // status update is used. Both receive "D" and the email id, which is empty in the
                // unmatched case.
                if (encounterId != Guid.Empty)
                {
                    erxDataAccess.UpdateErxRefillRequestStatus(deniedRefillRequest.Request.RequestId,
                        emailId, "D");
                }
                else
                {
                    erxDataAccess.UpdateErxUnMatchedRefillRequestStatus(deniedRefillRequest.Request.RequestId,
                        emailId, "D");
                }
            }

            return refillResult;
        }

        /// <summary>
        /// Writes the 4.20 approval or denial summary as a text file named by a new GUID and
        /// records it through AddPatientEmail. The returned id links the email to the refill
        /// request's status. The folder, the blob flag and the blob DSN come from preference
        /// caches, and the user name shown comes from the cached user list for Session.UserId.
        /// </summary>
        private Guid CreatePatientEmailPerSureScriptsVersion420Format(ErxRefillDetails erxRefillDetails,
            Guid encounterId, bool approved, int refills, Engine.Erx.SureScripts._4_20.enumSureScriptsDenyReason denyReason, string note)
        {
            // Twenty placeholders: {0} time, {1}-{2} user last and first name, {3}-{8} pharmacy
            // name, address, city, state, zip and phone, {9}-{17} request details and both notes,
            // and {18} ({19}) the outcome and its detail.
            string emailTemplate = "Medication Renewal Request\r\nTime: {0}\r\nUser: {1}, {2}\r\n\r\nPharmacy\r\n{3}\r\n{4}\r\n{5}, {6} {7}\r\n{8}\r\n\r\nPrescription\r\nRequest Date: {9}\r\nPrescription: {10}\r\nSIG: {11}\r\nQuantiy: {12}\r\nDays supply: {13}\r\nRefills: {14}\r\nLast filled: {15}\r\nNotes from Pharmacy: {16}\r\nNotes to Pharmacy: {17}\r\n{18} ({19})\r\n";
            // The last name and the first name come from two separate lookups of the same cached
            // user. The email shows them as Last, First.
            string localUser = (from p in ListCache.Lists.Users
                                where p.UserId == Session.UserId
                                select p).DefaultIfEmpty(null).First().LastName;

            string localUserFirstName = (from p in ListCache.Lists.Users
                                         where p.UserId == Session.UserId
                                         select p).DefaultIfEmpty(null).First().FirstName;

            string replyText = "";
            if (approved == true)
            {
                replyText = "APPROVED";
                // Converts the approved count to refills beyond the first fill. For example, 1
                // gives 0 (no refills), 2 gives 1 and 4 gives 3.
                int fillCount = refills - 1;
                if (fillCount == 0)
                {
                    // With no extra fills, the outcome line reads APPROVED (1 fill with no
                    // refills).
                    replyText = String.Format(emailTemplate,
                               System.DateTime.Now.ToString("MM/dd/yyyy hh:mm tt"),
                               localUser,
                               localUserFirstName,
                               erxRefillDetails.PharmacyName,
                               erxRefillDetails.PharmacyAddressLine1,
                               erxRefillDetails.PharmacyCity,
                               erxRefillDetails.PharmacyState,
                               erxRefillDetails.PharmacyZip,
                               FormatPhoneNumber(erxRefillDetails.PharmacyPhone),
                               erxRefillDetails.CreateTimestamp.ToString(),
                               erxRefillDetails.RequestedMed,
                               erxRefillDetails.Sig,
                               erxRefillDetails.RequestedAmount,
                               erxRefillDetails.DaysSupply,
                               erxRefillDetails.RequestedRefillQuantity,
                               FormatDate(erxRefillDetails.LastFillDate),
                               erxRefillDetails.Notes,
                               note,
                               replyText,
                               "1 fill with no refills"
                               );
                }
                else
                {
                    string refillText;
                    // Picks singular or plural wording. For example, fillCount 1 gives 1 fill with
                    // 1 refill, and fillCount 3 gives 1 fill with 3 refills.
                    if (fillCount > 1)
                    {
                        refillText = String.Format("1 fill with {0} refills", fillCount);
                    }
                    else
                    {
                        refillText = String.Format("1 fill with {0} refill", fillCount);
                    }
                    replyText = String.Format(emailTemplate,
                               System.DateTime.Now.ToString("MM/dd/yyyy hh:mm tt"),
                               localUser,
                               localUserFirstName,
                               erxRefillDetails.PharmacyName,
                               erxRefillDetails.PharmacyAddressLine1,
                               erxRefillDetails.PharmacyCity,
                               erxRefillDetails.PharmacyState,
                               erxRefillDetails.PharmacyZip,
                               FormatPhoneNumber(erxRefillDetails.PharmacyPhone),
                               erxRefillDetails.CreateTimestamp.ToString(),
                               erxRefillDetails.RequestedMed,
                               erxRefillDetails.Sig,
                               erxRefillDetails.RequestedAmount,
                               erxRefillDetails.DaysSupply,
                               erxRefillDetails.RequestedRefillQuantity,
                               FormatDate(erxRefillDetails.LastFillDate),
                               erxRefillDetails.Notes,
                               note,
                               replyText,
                               refillText
                               );
                }
            }
            else
            {
                replyText = "DENIED";
                string denyReasonText = "";
                // Maps each known 4.20 reason to readable text. Any other value, including eNONE,
                // shows as Other.
                switch ((Engine.Erx.SureScripts._4_20.enumSureScriptsDenyReason)denyReason)
                {
                    case Engine.Erx.SureScripts._4_20.enumSureScriptsDenyReason.ePERSON_UNKNOWN: { denyReasonText = "Person unknown to prescriber"; break; }
                    case Engine.Erx.SureScripts._4_20.enumSureScriptsDenyReason.ePERSON_NOT_PATIENT: { denyReasonText = "Person never a patient"; break; }
                    case Engine.Erx.SureScripts._4_20.enumSureScriptsDenyReason.ePERSON_NO_LONGER_PATIENT: { denyReasonText = "Person no longer a patient"; break; }
                    case Engine.Erx.SureScripts._4_20.enumSureScriptsDenyReason.eREFILL_TOO_SOON: { denyReasonText = "Refill requested too soon"; break; }
                    case Engine.Erx.SureScripts._4_20.enumSureScriptsDenyReason.eMED_NOT_PRESCRIBED: { denyReasonText = "Medication never prescribed"; break; }
                    case Engine.Erx.SureScripts._4_20.enumSureScriptsDenyReason.ePATIENT_CONTACT_PRESCRIBER: { denyReasonText = "Patient must contact provider first"; break; }
                    case Engine.Erx.SureScripts._4_20.enumSureScriptsDenyReason.eREFILL_NOT_APPROPRIATE: { denyReasonText = "Refill not appropriate"; break; }
                    case Engine.Erx.SureScripts._4_20.enumSureScriptsDenyReason.eDENY_NEWRX_TO_FOLLOW: { denyReasonText = "Denial - New prescription to follow"; break; }
                    default: { denyReasonText = "Other"; break; }
                }

                // The denial reuses the template with DENIED and the reason text, for example
                // DENIED (Refill requested too soon).
                replyText = String.Format(emailTemplate,
                               System.DateTime.Now.ToString("MM/dd/yyyy hh:mm tt"),
                               localUser,
                               localUserFirstName,
                               erxRefillDetails.PharmacyName,
                               erxRefillDetails.PharmacyAddressLine1,
                               erxRefillDetails.PharmacyCity,
                               erxRefillDetails.PharmacyState,
                               erxRefillDetails.PharmacyZip,
                               FormatPhoneNumber(erxRefillDetails.PharmacyPhone),
                               erxRefillDetails.CreateTimestamp.ToString(),
                               erxRefillDetails.RequestedMed,
                               erxRefillDetails.Sig,
                               erxRefillDetails.RequestedAmount,
                               erxRefillDetails.DaysSupply,
                               erxRefillDetails.RequestedRefillQuantity,
                               FormatDate(erxRefillDetails.LastFillDate),
                               erxRefillDetails.Notes,
                               note,
                               replyText,
                               denyReasonText
                               );
            }

            // One new GUID serves as both the file name and the email record id. Each call
            // therefore writes a fresh file.
            Guid emailId = Guid.NewGuid();

            // write email to file
            string emailFolderPath = String.Empty;

            // The folder comes from the universal patient-email folder preference. FirstOrDefault
            // after DefaultIfEmpty(null) yields null when it is not set, and the folder then stays
            // empty.
            var preferenceDal =
                        from p in PreferenceCache.Groups.Universal
                        where p.UniversalPreferenceKey == UniversalPreferenceKey.ErxPatientEmailFolderPath
                        select p;
            UniversalPreference universalPreference = preferenceDal.DefaultIfEmpty(null).FirstOrDefault();

            if (universalPreference != null)
            {
                emailFolderPath = universalPreference.UserPreferenceValue.GetString();
            }

            // The blob flag is read from the first System preference group. First throws
            // InvalidOperationException if that group list is empty.
            bool storeAsBlob = PreferenceCache.Groups.System.First().Preference<bool>(SystemInformationKey.EnterpriseStoreEmailAsBlob);
            string blobDSN = String.Empty;
            if (storeAsBlob == true)
            {
                // The blob DSN is looked up only when blob storage is on. Otherwise the record
                // carries an empty DSN.
                var preferenceData =
                        from p in PreferenceCache.Groups.Universal
                        where p.UniversalPreferenceKey == UniversalPreferenceKey.ErxPatientEmailBlobDSN
                        select p;
                universalPreference = preferenceData.DefaultIfEmpty(null).FirstOrDefault();

                if (universalPreference != null)
                {
                    blobDSN = universalPreference.UserPreferenceValue.GetString();
                }
            }

            string emailFilePath = String.Empty;
            try
            {
                // Path.Combine with an empty folder returns just the file name, so the file lands
                // relative to the process's current directory. ChangeExtension then appends .txt
                // to the GUID name.
                emailFilePath = Path.ChangeExtension(Path.Combine(emailFolderPath, emailId.ToString()), "txt");
            }
            catch (ArgumentException aex)
            {
                Logger.Error("unable to format file path for patient email");
                throw new Exception("approve refill failed, see inner exception", aex);
            }

            // The file is written and closed before the database record is added. A write failure
            // therefore stops the method before any record points to the file.
            using (StreamWriter writer = new StreamWriter(emailFilePath))
            {
                writer.WriteLine(replyText);
            }

            // save email in db
            ErxPatientEmail patientEmail = new ErxPatientEmail();
            // The record stores the path, the blob settings, the encounter and the person from the
            // refill details. Enterprise, practice and user come from Session.
            patientEmail.BlobDSN = blobDSN;
            patientEmail.EmailFilePath = emailFilePath;
            patientEmail.EmailId = emailId;
            patientEmail.EncounterId = encounterId;
            patientEmail.Enterprise = Session.EnterpriseId;
            patientEmail.PersonId = erxRefillDetails.PersonId;
            patientEmail.Practice = Session.PracticeId;
            patientEmail.StoreAsBlob = storeAsBlob;
            patientEmail.UserId = Session.UserId;

            using (IErxDataAccess dataAccess = CreateService<IErxDataAccess>())
            {
                dataAccess.AddPatientEmail(patientEmail);
            }

            return emailId;
        }

        /// <summary>
        /// Same behaviour as the 4.20 email builder, differing only in the 8.1E deny-reason enum it
        /// switches on. Template text, file naming and record fields are identical.
        /// </summary>
        private Guid CreatePatientEmailPerSureScriptsVersion81EFormat(ErxRefillDetails erxRefillDetails,
            Guid encounterId, bool approved, int refills, Engine.Erx.SureScripts._8_1E.enumSureScriptsDenyReason denyReason, string note)
        {
            string emailTemplate = "Medication Renewal Request\r\nTime: {0}\r\nUser: {1}, {2}\r\n\r\nPharmacy\r\n{3}\r\n{4}\r\n{5}, {6} {7}\r\n{8}\r\n\r\nPrescription\r\nRequest Date: {9}\r\nPrescription: {10}\r\nSIG: {11}\r\nQuantiy: {12}\r\nDays supply: {13}\r\nRefills: {14}\r\nLast filled: {15}\r\nNotes from Pharmacy: {16}\r\nNotes to Pharmacy: {17}\r\n{18} ({19})\r\n";
            string localUser = (from p in ListCache.Lists.Users
                                where p.UserId == Session.UserId
                                select p).DefaultIfEmpty(null).First().LastName;

            string localUserFirstName = (from p in ListCache.Lists.Users
                                         where p.UserId == Session.UserId
                                         select p).DefaultIfEmpty(null).First().FirstName;

            string replyText = "";
            if (approved == true)
            {
                replyText = "APPROVED";
                // For example, approving 3 gives fillCount 2 and the outcome text APPROVED (1 fill
                // with 2 refills).
                int fillCount = refills - 1;
                if (fillCount == 0)
                {
                    replyText = String.Format(emailTemplate,
                               System.DateTime.Now.ToString("MM/dd/yyyy hh:mm tt"),
                               localUser,
                               localUserFirstName,
                               erxRefillDetails.PharmacyName,
                               erxRefillDetails.PharmacyAddressLine1,
                               erxRefillDetails.PharmacyCity,
                               erxRefillDetails.PharmacyState,
                               erxRefillDetails.PharmacyZip,
                               FormatPhoneNumber(erxRefillDetails.PharmacyPhone),
                               erxRefillDetails.CreateTimestamp.ToString(),
                               erxRefillDetails.RequestedMed,
                               erxRefillDetails.Sig,
                               erxRefillDetails.RequestedAmount,
                               erxRefillDetails.DaysSupply,
                               erxRefillDetails.RequestedRefillQuantity,
                               FormatDate(erxRefillDetails.LastFillDate),
                               erxRefillDetails.Notes,
                               note,
                               replyText,
                               "1 fill with no refills"
                               );
                }
                else
                {
                    string refillText;
                    if (fillCount > 1)
                    {
                        refillText = String.Format("1 fill with {0} refills", fillCount);
                    }
                    else
                    {
                        refillText = String.Format("1 fill with {0} refill", fillCount);
                    }
                    replyText = String.Format(emailTemplate,
                               System.DateTime.Now.ToString("MM/dd/yyyy hh:mm tt"),
                               localUser,
                               localUserFirstName,
                               erxRefillDetails.PharmacyName,
                               erxRefillDetails.PharmacyAddressLine1,
                               erxRefillDetails.PharmacyCity,
                               erxRefillDetails.PharmacyState,
                               erxRefillDetails.PharmacyZip,
                               FormatPhoneNumber(erxRefillDetails.PharmacyPhone),
                               erxRefillDetails.CreateTimestamp.ToString(),
                               erxRefillDetails.RequestedMed,
                               erxRefillDetails.Sig,
                               erxRefillDetails.RequestedAmount,
                               erxRefillDetails.DaysSupply,
                               erxRefillDetails.RequestedRefillQuantity,
                               FormatDate(erxRefillDetails.LastFillDate),
                               erxRefillDetails.Notes,
                               note,
                               replyText,
                               refillText
                               );
                }
            }
            else
            {
                replyText = "DENIED";
                string denyReasonText = "";
                // Known 8.1E reasons get fixed wording. eNONE and any unlisted value fall to
                // Other.
                switch ((Engine.Erx.SureScripts._8_1E.enumSureScriptsDenyReason)denyReason)
                {
                    case Engine.Erx.SureScripts._8_1E.enumSureScriptsDenyReason.ePERSON_UNKNOWN: { denyReasonText = "Person unknown to prescriber"; break; }
                    case Engine.Erx.SureScripts._8_1E.enumSureScriptsDenyReason.ePERSON_NOT_PATIENT: { denyReasonText = "Person never a patient"; break; }
                    case Engine.Erx.SureScripts._8_1E.enumSureScriptsDenyReason.ePERSON_NO_LONGER_PATIENT: { denyReasonText = "Person no longer a patient"; break; }
                    case Engine.Erx.SureScripts._8_1E.enumSureScriptsDenyReason.eREFILL_TOO_SOON: { denyReasonText = "Refill requested too soon"; break; }
                    case Engine.Erx.SureScripts._8_1E.enumSureScriptsDenyReason.eMED_NOT_PRESCRIBED: { denyReasonText = "Medication never prescribed"; break; }
                    case Engine.Erx.SureScripts._8_1E.enumSureScriptsDenyReason.ePATIENT_CONTACT_PRESCRIBER: { denyReasonText = "Patient must contact provider first"; break; }
                    case Engine.Erx.SureScripts._8_1E.enumSureScriptsDenyReason.eREFILL_NOT_APPROPRIATE: { denyReasonText = "Refill not appropriate"; break; }
                    case Engine.Erx.SureScripts._8_1E.enumSureScriptsDenyReason.eDENY_NEWRX_TO_FOLLOW: { denyReasonText = "Denial - New prescription to follow"; break; }
                    default: { denyReasonText = "Other"; break; }
                }

                replyText = String.Format(emailTemplate,
                               System.DateTime.Now.ToString("MM/dd/yyyy hh:mm tt"),
                               localUser,
                               localUserFirstName,
                               erxRefillDetails.PharmacyName,
                               erxRefillDetails.PharmacyAddressLine1,
                               erxRefillDetails.PharmacyCity,
                               erxRefillDetails.PharmacyState,
                               erxRefillDetails.PharmacyZip,
                               FormatPhoneNumber(erxRefillDetails.PharmacyPhone),
                               erxRefillDetails.CreateTimestamp.ToString(),
                               erxRefillDetails.RequestedMed,
                               erxRefillDetails.Sig,
                               erxRefillDetails.RequestedAmount,
                               erxRefillDetails.DaysSupply,
                               erxRefillDetails.RequestedRefillQuantity,
                               FormatDate(erxRefillDetails.LastFillDate),
                               erxRefillDetails.Notes,
                               note,
                               replyText,
                               denyReasonText
                               );
            }

            Guid emailId = Guid.NewGuid();

            // write email to file
            string emailFolderPath = String.Empty;

            var preferenceDal =
                        from p in PreferenceCache.Groups.Universal
                        where p.UniversalPreferenceKey == UniversalPreferenceKey.ErxPatientEmailFolderPath
                        select p;
            UniversalPreference universalPreference = preferenceDal.DefaultIfEmpty(null).FirstOrDefault();

            if (universalPreference != null)
            {
                emailFolderPath = universalPreference.UserPreferenceValue.GetString();
            }

            // As in the 4.20 builder, the blob flag comes from the first System preference group,
            // and the DSN is read only when the flag is true.
            bool storeAsBlob = PreferenceCache.Groups.System.First().Preference<bool>(SystemInformationKey.EnterpriseStoreEmailAsBlob);
            string blobDSN = String.Empty;
            if (storeAsBlob == true)
            {
                var preferenceData =
                        from p in PreferenceCache.Groups.Universal
                        where p.UniversalPreferenceKey == UniversalPreferenceKey.ErxPatientEmailBlobDSN
                        select p;
                universalPreference = preferenceData.DefaultIfEmpty(null).FirstOrDefault();

                if (universalPreference != null)
                {
                    blobDSN = universalPreference.UserPreferenceValue.GetString();
                }
            }
            string emailFilePath = String.Empty;
            try
            {
                // The folder preference, when set, is combined with the GUID file name and given a
                // .txt extension. Invalid paths are rethrown wrapped after logging.
                emailFilePath = Path.ChangeExtension(Path.Combine(emailFolderPath, emailId.ToString()), "txt");
            }
            catch (ArgumentException aex)
            {
                Logger.Error("unable to format file path for patient email");
                throw new Exception("approve refill failed, see inner exception", aex);
            }

            // The text is written before the record is saved, so a failed write leaves no email
            // record behind.
            using (StreamWriter writer = new StreamWriter(emailFilePath))
            {
                writer.WriteLine(replyText);
            }

            // save email in db
            ErxPatientEmail patientEmail = new ErxPatientEmail();
            patientEmail.BlobDSN = blobDSN;
            patientEmail.EmailFilePath = emailFilePath;
            patientEmail.EmailId = emailId;
            patientEmail.EncounterId = encounterId;
            patientEmail.Enterprise = Session.EnterpriseId;
            patientEmail.PersonId = erxRefillDetails.PersonId;
            patientEmail.Practice = Session.PracticeId;
            patientEmail.StoreAsBlob = storeAsBlob;
            patientEmail.UserId = Session.UserId;

            using (IErxDataAccess dataAccess = CreateService<IErxDataAccess>())
            {
                dataAccess.AddPatientEmail(patientEmail);
            }

            return emailId;
        }

        /// <summary>
        /// The 10.6 email builder matches the others except for its enum, whose member names differ
        /// from the e-prefixed 4.20 and 8.1E names. The text each reason maps to is the same.
        /// </summary>
        private Guid CreatePatientEmailPerSureScriptsVersion106Format(ErxRefillDetails erxRefillDetails,
            Guid encounterId, bool approved, int refills, enumSureScriptsDenyReason denyReason, string note)
        {
            string emailTemplate = "Medication Renewal Request\r\nTime: {0}\r\nUser: {1}, {2}\r\n\r\nPharmacy\r\n{3}\r\n{4}\r\n{5}, {6} {7}\r\n{8}\r\n\r\nPrescription\r\nRequest Date: {9}\r\nPrescription: {10}\r\nSIG: {11}\r\nQuantiy: {12}\r\nDays supply: {13}\r\nRefills: {14}\r\nLast filled: {15}\r\nNotes from Pharmacy: {16}\r\nNotes to Pharmacy: {17}\r\n{18} ({19})\r\n";

            string localUser = (from p in ListCache.Lists.Users
                                where p.UserId == Session.UserId
                                select p).DefaultIfEmpty(null).First().LastName;

            string localUserFirstName = (from p in ListCache.Lists.Users
                                         where p.UserId == Session.UserId
                                         select p).DefaultIfEmpty(null).First().FirstName;

            string replyText = "";
            if (approved == true)
            {
                replyText = "APPROVED";
                // For example, Refills 1 gives fillCount 0 and the no-refills wording. Callers
                // never pass fewer than one approved fill.
                int fillCount = refills - 1;
                if (fillCount == 0)
                {
                    replyText = String.Format(emailTemplate,
                               System.DateTime.Now.ToString("MM/dd/yyyy hh:mm tt"),
                               localUser,
                               localUserFirstName,
                               erxRefillDetails.PharmacyName,
                               erxRefillDetails.PharmacyAddressLine1,
                               erxRefillDetails.PharmacyCity,
                               erxRefillDetails.PharmacyState,
                               erxRefillDetails.PharmacyZip,
                               FormatPhoneNumber(erxRefillDetails.PharmacyPhone),
                               erxRefillDetails.CreateTimestamp.ToString(),
                               erxRefillDetails.RequestedMed,
                               erxRefillDetails.Sig,
                               erxRefillDetails.RequestedAmount,
                               erxRefillDetails.DaysSupply,
                               erxRefillDetails.RequestedRefillQuantity,
                               FormatDate(erxRefillDetails.LastFillDate),
                               erxRefillDetails.Notes,
                               note,
                               replyText,
                               "1 fill with no refills"
                               );
                }
                else
                {
                    string refillText;
                    if (fillCount > 1)
                    {
                        refillText = String.Format("1 fill with {0} refills", fillCount);
                    }
                    else
                    {
                        refillText = String.Format("1 fill with {0} refill", fillCount);
                    }
                    replyText = String.Format(emailTemplate,
                               System.DateTime.Now.ToString("MM/dd/yyyy hh:mm tt"),
                               localUser,
                               localUserFirstName,
                               erxRefillDetails.PharmacyName,
                               erxRefillDetails.PharmacyAddressLine1,
                               erxRefillDetails.PharmacyCity,
                               erxRefillDetails.PharmacyState,
                               erxRefillDetails.PharmacyZip,
                               FormatPhoneNumber(erxRefillDetails.PharmacyPhone),
                               erxRefillDetails.CreateTimestamp.ToString(),
                               erxRefillDetails.RequestedMed,
                               erxRefillDetails.Sig,
                               erxRefillDetails.RequestedAmount,
                               erxRefillDetails.DaysSupply,
                               erxRefillDetails.RequestedRefillQuantity,
                               FormatDate(erxRefillDetails.LastFillDate),
                               erxRefillDetails.Notes,
                               note,
                               replyText,
                               refillText
                               );
                }
            }
            else
            {
                replyText = "DENIED";
                string denyReasonText = "";
                // Each named 10.6 reason maps to the same text as the older builders. Other and
                // any unlisted value show as Other.
                switch ((enumSureScriptsDenyReason)denyReason)
                {
                    case enumSureScriptsDenyReason.PersonUnknown: { denyReasonText = "Person unknown to prescriber"; break; }
                    case enumSureScriptsDenyReason.PersonNeverAPatient: { denyReasonText = "Person never a patient"; break; }
                    case enumSureScriptsDenyReason.PersonNoLongerAPatient: { denyReasonText = "Person no longer a patient"; break; }
                    case enumSureScriptsDenyReason.RefillRequestedTooSoon: { denyReasonText = "Refill requested too soon"; break; }
                    case enumSureScriptsDenyReason.MedicationNeverPrescribed: { denyReasonText = "Medication never prescribed"; break; }
                    case enumSureScriptsDenyReason.PatientMustContactProviderFirst: { denyReasonText = "Patient must contact provider first"; break; }
                    case enumSureScriptsDenyReason.RefillNotAppropriate: { denyReasonText = "Refill not appropriate"; break; }
                    case enumSureScriptsDenyReason.DenyNewRxToFollow: { denyReasonText = "Denial - New prescription to follow"; break; }
                    default: { denyReasonText = "Other"; break; }
                }

                replyText = String.Format(emailTemplate,
                               System.DateTime.Now.ToString("MM/dd/yyyy hh:mm tt"),
                               localUser,
                               localUserFirstName,
                               erxRefillDetails.PharmacyName,
                               erxRefillDetails.PharmacyAddressLine1,
                               erxRefillDetails.PharmacyCity,
                               erxRefillDetails.PharmacyState,
                               erxRefillDetails.PharmacyZip,
                               FormatPhoneNumber(erxRefillDetails.PharmacyPhone),
                               erxRefillDetails.CreateTimestamp.ToString(),
                               erxRefillDetails.RequestedMed,
                               erxRefillDetails.Sig,
                               erxRefillDetails.RequestedAmount,
                               erxRefillDetails.DaysSupply,
                               erxRefillDetails.RequestedRefillQuantity,
                               FormatDate(erxRefillDetails.LastFillDate),
                               erxRefillDetails.Notes,
                               note,
                               replyText,
                               denyReasonText
                               );
            }

            // The new GUID names the file and becomes the record's EmailId. The 10.6 denial leaves
            // the status email id empty when this builder is skipped.
            Guid emailId = Guid.NewGuid();

            // write email to file
            string emailFolderPath = String.Empty;

            var preferenceDal =
                        from p in PreferenceCache.Groups.Universal
                        where p.UniversalPreferenceKey == UniversalPreferenceKey.ErxPatientEmailFolderPath
                        select p;
            UniversalPreference universalPreference = preferenceDal.DefaultIfEmpty(null).FirstOrDefault();

            if (universalPreference != null)
            {
                emailFolderPath = universalPreference.UserPreferenceValue.GetString();
            }

            bool storeAsBlob = PreferenceCache.Groups.System.First().Preference<bool>(SystemInformationKey.EnterpriseStoreEmailAsBlob);
            string blobDSN = String.Empty;
            if (storeAsBlob == true)
            {
                var preferenceData =
                        from p in PreferenceCache.Groups.Universal
                        where p.UniversalPreferenceKey == UniversalPreferenceKey.ErxPatientEmailBlobDSN
                        select p;
                universalPreference = preferenceData.DefaultIfEmpty(null).FirstOrDefault();

                if (universalPreference != null)
                {
                    blobDSN = universalPreference.UserPreferenceValue.GetString();
                }
            }

            string emailFilePath = String.Empty;
            try
            {
                emailFilePath = Path.ChangeExtension(Path.Combine(emailFolderPath, emailId.ToString()), "txt");
            }
            catch (ArgumentException aex)
            {
                Logger.Error("unable to format file path for patient email");
                throw new Exception("approve refill failed, see inner exception", aex);
            }

            // StreamWriter creates the file, or overwrites one with the same name, and the using
            // block flushes and closes it before the record is saved.
            using (StreamWriter writer = new StreamWriter(emailFilePath))
            {
                writer.WriteLine(replyText);
            }

            // save email in db
            ErxPatientEmail patientEmail = new ErxPatientEmail();
            patientEmail.BlobDSN = blobDSN;
            patientEmail.EmailFilePath = emailFilePath;
            patientEmail.EmailId = emailId;
            patientEmail.EncounterId = encounterId;
            patientEmail.Enterprise = Session.EnterpriseId;
            patientEmail.PersonId = erxRefillDetails.PersonId;
            patientEmail.Practice = Session.PracticeId;
            patientEmail.StoreAsBlob = storeAsBlob;
            patientEmail.UserId = Session.UserId;

            using (IErxDataAccess dataAccess = CreateService<IErxDataAccess>())
            {
                dataAccess.AddPatientEmail(patientEmail);
            }

            return emailId;
        }

        /// <summary>
        /// Formats a trimmed digit string for the email. Ten characters become (XXX) XXX-XXXX, so
        /// 5551234567 gives (555) 123-4567; seven become XXX-XXXX, so 1234567 gives 123-4567. Any
        /// other length is returned trimmed but otherwise unchanged. A null value throws on Trim.
        /// </summary>
        private static string FormatPhoneNumber(string value)
        {
            value = value.Trim();
            string formattedValue = value;
            if (value.Length == 10)
            {
                formattedValue = String.Format("({0}) {1}-{2}",
                    value.Substring(0, 3),
                    value.Substring(3, 3),
                    value.Substring(6, 4)
                    );
            }
            else if (value.Length == 7)
            {
                formattedValue = String.Format("{0}-{1}",
                    value.Substring(0, 3),
                    value.Substring(3, 4)
                    );
            }
            return formattedValue;
        }

        /// <summary>
        /// Rearranges a trimmed eight-character year-month-day string into month/day/year. For
        /// example, 12345678 becomes 56/78/1234. Any other length returns an empty string, so a
        /// missing last-fill date prints as blank. A null value throws on Trim.
        /// </summary>
        private static string FormatDate(string value)
        {
            value = value.Trim();
            if (value.Length != 8)
            {
                return "";
            }
            // Placeholder {0} is the slash used twice, and {1}, {2} and {3} are the month, day and
            // year slices taken from positions 4, 6 and 0.
            string formattedValue = String.Format("{1}{0}{2}{0}{3}",
                "/",
                value.Substring(4, 2),
                value.Substring(6, 2),
                value.Substring(0, 4)
                );
            return formattedValue;
        }

        /// <summary>
        /// Reads the version string stored in the application database and converts it with
        /// VersionHelper. Every public dispatcher calls this once, and its result selects the 4.20,
        /// 8.1E or 10.6 implementation.
        /// </summary>
        private Version GetSureScriptsFormatVersion()
        {
            Version sureScriptsFormat;

            using (var applicationInfoDataAccess = CreateService<IApplicationInfoDataAccess>())
            {
                string sureScriptsVersion = applicationInfoDataAccess.GetDbVersion();
                sureScriptsFormat = VersionHelper.ConvertToVersion(sureScriptsVersion);
            }
            return sureScriptsFormat;
        }
        #endregion
    }
}
