/*
 * Gathers the data for an outgoing new prescription message. The constructor creates every nested
 * part with empty defaults, and the Set methods copy values from the patient, pharmacy, provider
 * and medication records into those parts. The Set methods append to contact and ID collections
 * without clearing them, so calling one twice adds duplicates. InternalPharmacy must be set before
 * SetPatient and SetMedication, and SubstituteGenericForBrand before SetMedication, because those
 * methods read the flags at call time. NewRxRequestWriter turns the filled object into XML.
 */
using System;
using GalraNo.Engine.Erx.Constants;
using GalraNo.Contract.Erx;
using Erx = GalraNo.Engine.Erx.SureScripts._8_1E;
using CCModel = GalraNo.Contract.ClinicalChart;
using CtxErx = GalraNo.Contract.Erx;
using CtxPharmacies = GalraNo.Contract.Pharmacies;
using CtxPerson = GalraNo.Contract.Persons;
using DADA = GalraNo.DataAccess.ApplicationInfo;
using EXP = GalraNo.Engine.Erx;
using MMModel = GalraNo.Contract.MedicationMaster;
using PharmaciesModel = GalraNo.Contract.Pharmacies;

namespace GalraNo.Engine.Erx.SureScripts._8_1E
{
    public class NewRxRequest
    {
        /// <summary>
        /// Every nested object is built here so the Set methods can assign into Pharmacy.Address,
        /// Patient.Name and the rest without null checks. Supervisor is a second Prescriber
        /// instance.
        /// </summary>
        public NewRxRequest()
        {
            Header = new RoutingInfo();
            RxReferenceNumber = string.Empty;
            Pharmacy = new Pharmacy();
            BenefitsCoordination = new BenefitsCoordination();
            Prescriber = new Prescriber();
            Supervisor = new Prescriber();
            Patient = new erxPatient();
            MedicationPrescribed = new Medication();
            PersonId = Guid.Empty;
            PharmacyId = Guid.Empty;
            ProviderId = Guid.Empty;
            SupervisingProviderId = string.Empty;
            EnterpriseId = string.Empty;
            PracticeId = string.Empty;
            RequireSupervisor = false;
            OrderId = Guid.Empty;
            Gender = enumSureScriptsGender.eUNKNOWN;
            EnrollmentType = enumEnrollmentType.NEWCROP;
            UserId = "0";
            SubstituteGenericForBrand = false;
            this.InternalPharmacy = false;
            this.Stat = false;
            this.DeliveredId = string.Empty;
            // Routes to a pharmacy (ncpdp) from a prescriber (spi). This repeats RoutingInfo's own
            // defaults, and RefillRequest reverses it in its constructor.
            Header.ToMailType = enumERxMailType.ncpdp;
            Header.FromMainType = enumERxMailType.spi;
            this.AcknowledgementId = string.Empty;
        }

        #region Properties
        /// <summary>
        /// Not set by the constructor, so it stays Guid.Empty until assigned.
        /// </summary>
        public Guid RxId { get; set; }
        /// <summary>
        /// SetMedication overwrites this with the medication's UniqueId. The writer sends it as the
        /// order number.
        /// </summary>
        public Guid OrderId { get; set; }
        public enumSureScriptsGender Gender { get; set; }
        public enumEnrollmentType EnrollmentType { get; set; }
        public string UserId { get; set; }
        public Pharmacy Pharmacy { get; set; }
        public Medication MedicationPrescribed { get; set; }
        public Guid PersonId { get; set; }
        public Guid PharmacyId { get; set; }
        public Guid ProviderId { get; set; }
        public string SupervisingProviderId { get; set; }
        public string EnterpriseId { get; set; }
        public string PracticeId { get; set; }
        public bool RequireSupervisor { get; set; }
        public erxPatient Patient { get; set; }
        public Prescriber Prescriber { get; set; }
        public Prescriber Supervisor { get; set; }
        public RoutingInfo Header { get; set; }
        public string RxReferenceNumber { get; set; }
        public BenefitsCoordination BenefitsCoordination { get; set; }
        /// <summary>
        /// Read only by SetMedication, to decide whether the generic name replaces a brand name.
        /// </summary>
        public bool SubstituteGenericForBrand { get; set; }
        /// <summary>
        /// SetPatient reads this to decide whether to add the SSN. SetMedication reads it to choose
        /// the directions order and to apply the STAT note.
        /// </summary>
        public bool InternalPharmacy { get; set; }
        /// <summary>
        /// Has effect only when InternalPharmacy is also true.
        /// </summary>
        public bool Stat { get; set; }
        public string AcknowledgementId { get; set; }
        public string DeliveredId { get; set; }
        #endregion Properties

        #region Methods

        /// <summary>
        /// The chief pharmacist's whole name goes into LastName, and the other name parts are
        /// cleared. It adds a phone and a fax number, plus two IDs: the NCPDP ID and the pharmacy's
        /// GUID as a file ID.
        /// </summary>
        public void SetPharmacy(PharmaciesModel.Pharmacy pharmacy)
        {
            this.Pharmacy.Pharmacist.FirstName = string.Empty;
            this.Pharmacy.Pharmacist.LastName = pharmacy.ChiefPharmName;
            this.Pharmacy.Pharmacist.MiddleName = string.Empty;
            this.Pharmacy.Pharmacist.SuffixName = string.Empty;
            this.Pharmacy.Pharmacist.PrefixName = string.Empty;
            this.Pharmacy.Address.AddressLine1 = pharmacy.AddressLine1;
            this.Pharmacy.Address.AddressLine2 = pharmacy.AddressLine2;
            this.Pharmacy.Address.City = pharmacy.City;
            this.Pharmacy.Address.State = pharmacy.State;
            this.Pharmacy.Address.Zip = pharmacy.Zip;
            this.Pharmacy.ContactNumbers.Add(new ContactNumber(pharmacy.PhoneNumber, enumSureScriptsCNType.eTELEPHONE));
            this.Pharmacy.ContactNumbers.Add(new ContactNumber(pharmacy.Fax, enumSureScriptsCNType.eFAX));

            this.Pharmacy.StoreName = pharmacy.Name;
            this.Pharmacy.PharmacyIDs.Add(new Identification(pharmacy.NcpdpId, enumSureScriptsIDType.eNCPDP));
            this.Pharmacy.PharmacyIDs.Add(new Identification(pharmacy.PharmacyId.ToString(),
                                                 enumSureScriptsIDType.eFILE_ID));
         }

        public void SetPatient(CtxPerson.Person patient)
        {
            Patient.Address.AddressLine1 = patient.AddressLine1;
            Patient.Address.AddressLine2 = patient.AddressLine2;
            Patient.Address.City = patient.City;
            Patient.Address.State = patient.State;
            Patient.Address.Zip = patient.Zip;
            // Only the home phone is carried over.
            Patient.ContactNumbers.Add(new ContactNumber(patient.HomePhone, enumSureScriptsCNType.eHOME_PHONE));
            Patient.PatientIds.Add(new Identification(patient.PersonId.ToString(), enumSureScriptsIDType.eFILE_ID));

            // The SSN is added only for an internal pharmacy.
            if (InternalPharmacy)
                Patient.PatientIds.Add(new Identification(patient.Ssn, enumSureScriptsIDType.eSOCIAL_SECURITY));

            Patient.Name.FirstName = patient.FirstName;
            Patient.Name.LastName = patient.LastName;
            Patient.Name.MiddleName = patient.MiddleName;
            Patient.Name.SuffixName = patient.Suffix;
            Patient.Name.PrefixName = patient.Prefix;
            Patient.DateOfBirth = patient.DateOfBirth;

            // Sex must be non-null, since ToUpper is called on it. "m"/"M" and "f"/"F" map to male
            // and female. Any other value leaves Patient.Gender as it was (eUNKNOWN by default).
            // This sets Patient.Gender, not the request's own Gender property.
            if (patient.Sex.ToUpper().Equals("M")) Patient.Gender = enumSureScriptsGender.eMALE;
            else if (patient.Sex.ToUpper().Equals("F")) Patient.Gender = enumSureScriptsGender.eFEMALE;
        }

        /// <summary>
        /// Address, phone and fax come from the Erx provider record. Email, name and NPI come from
        /// the provider, and the DEA number from the provider-practice record. All three arguments
        /// must be non-null.
        /// </summary>
        public void SetPrescriber(GalraNo.iFX.Cache.ErxProvider prescriber,
                                  GalraNo.iFX.Cache.ProviderPractice providerPractice,
                                  GalraNo.iFX.Cache.Provider provider)
        {
            this.Prescriber.Address.AddressLine1 = prescriber.AddressLine1;
            this.Prescriber.Address.AddressLine2 = prescriber.AddressLine2;
            this.Prescriber.Address.City = prescriber.City;
            this.Prescriber.Address.State = prescriber.State;
            this.Prescriber.Address.Zip = prescriber.Zip;
            this.Prescriber.ContactNumbers.Add(new ContactNumber(prescriber.Phone, enumSureScriptsCNType.ePRIMARY_CONTACT));
            this.Prescriber.ContactNumbers.Add(new ContactNumber(prescriber.Fax, enumSureScriptsCNType.eFAX));
            this.Prescriber.EmailAddress = provider.Email;
            this.Prescriber.PrescriberIDs.Add(new Identification(providerPractice.DeaNumber,
                                                        enumSureScriptsIDType.eDEA_NUMBER));
            this.Prescriber.PrescriberIDs.Add(new Identification(provider.NationalProviderId,
                                                                 enumSureScriptsIDType.eNPI));
            this.Prescriber.Name.FirstName = provider.FirstName;
            this.Prescriber.Name.LastName = provider.LastName;
            this.Prescriber.Name.MiddleName = provider.MiddleName;

            // check if we need to include the degree in the suffix
            bool IncludeDegreeInSuffixOfPrescriber = GalraNo.iFX.Cache.PreferenceHelper.GetUniversalPreference<bool>(false,GalraNo.iFX.Cache.UniversalPreferenceKey.Erx_Incl_Degree_In_Suffix_Of_Prescriber);
            // The preference defaults to false when unset. When it is off, SuffixName keeps its
            // earlier value and no state license is added. When it is on, OtherLicDescription must
            // be non-null; a value equal to "CTP" in any case adds OtherLicId as a state license
            // number.
            if (IncludeDegreeInSuffixOfPrescriber)
            {
                this.Prescriber.Name.SuffixName = provider.Degree;
                if (provider.OtherLicDescription.ToUpper().Equals("CTP"))
                    this.Prescriber.PrescriberIDs.Add(new Identification(provider.OtherLicId, enumSureScriptsIDType.eSTATE_LICENSE_NUMBER));
            }
        }

        /// <summary>
        /// Only first, last and middle are set. The agent's middle initial goes into MiddleName.
        /// </summary>
        public void SetPrescriberAgent(GalraNo.iFX.Cache.User prescriberAgent)
        {
            this.Prescriber.AgentName.FirstName = prescriberAgent.FirstName;
            this.Prescriber.AgentName.LastName = prescriberAgent.LastName;
            this.Prescriber.AgentName.MiddleName = prescriberAgent.MiddleInitial;
        }

        /// <summary>
        /// Unlike SetPrescriber, the address and phone here come from supervisorProvider, which
        /// must be non-null. The Erx and practice records are optional.
        /// </summary>
        public void SetSupervisor(GalraNo.iFX.Cache.ErxProvider supervisorErx, GalraNo.iFX.Cache.ProviderPractice supervisorPractice, GalraNo.iFX.Cache.Provider supervisorProvider)
        {
            Supervisor.Address.AddressLine1 = supervisorProvider.AddressLine1;
            Supervisor.Address.AddressLine2 = supervisorProvider.AddressLine2;
            Supervisor.Address.City = supervisorProvider.City;
            Supervisor.Address.State = supervisorProvider.State;
            Supervisor.Address.Zip = supervisorProvider.ZipCode;
            Supervisor.ContactNumbers.Add(new ContactNumber(supervisorProvider.PhoneNumber, enumSureScriptsCNType.eTELEPHONE));
            Supervisor.EmailAddress = supervisorProvider.Email;
            Supervisor.PrescriberIDs.Add(new Identification(supervisorProvider.NationalProviderId, enumSureScriptsIDType.eNPI));
            Supervisor.Name.FirstName = supervisorProvider.FirstName;
            Supervisor.Name.MiddleName = supervisorProvider.MiddleName;
            Supervisor.Name.LastName = supervisorProvider.LastName;

            //check for supervising provider IDs, not necessary to have to be able to submit an erx transaction
            if (supervisorErx != null)
                Supervisor.PrescriberIDs.Add(new Identification(supervisorErx.SpiNbr, enumSureScriptsIDType.eSPI));
            if (supervisorPractice != null)
                Supervisor.PrescriberIDs.Add(new Identification(supervisorPractice.DeaNumber, enumSureScriptsIDType.eDEA_NUMBER));

        }

        public void SetMedication(CCModel.PatientMedication patientMedication, MMModel.MedicationMaster medicationMaster)
        {
            // check for empty RxRefill value
            if (string.IsNullOrEmpty(patientMedication.RXRefills))
                patientMedication.RXRefills = "0";

            string MedicationName = patientMedication.MedicationName;
            bool UseGenericMedName = false;

            // when generics are preferred and the brand was chosen without dispense as written, send the generic name
            if (this.SubstituteGenericForBrand && !patientMedication.IsGenericSelected && patientMedication.DispenseAsWritten == false)
            {
                MedicationName = patientMedication.GenericName;
                UseGenericMedName = true;
            }

            // Form text stays empty unless the generic name is being sent.
            string formText = string.Empty;

            if (UseGenericMedName)
                formText = medicationMaster.Form;

            string DrugDescription = MedicationName;

            // For example, a generic name "amoxicillin", dose "500 mg" and form "capsule" give
            // "amoxicillin 500 mg capsule". Otherwise the description is just the medication name.
            if (UseGenericMedName)
                DrugDescription = string.Format("{0} {1} {2}", MedicationName, medicationMaster.Dose, medicationMaster.Form);

            MedicationPrescribed.DrugCoded.ProductCode = patientMedication.NDC_ID;
            MedicationPrescribed.DrugCoded.ProductCodeQualifier = "ND";

            MedicationPrescribed.MedName = MedicationName;
            MedicationPrescribed.FormText = formText;
            MedicationPrescribed.Quantity = patientMedication.RXQuantity;
            MedicationPrescribed.QuantityQualifier = patientMedication.RxUnitCode;
            MedicationPrescribed.DrugDescription = DrugDescription;

            string directionsText = string.Empty;
            if (InternalPharmacy)
            {
                // internal pharmacy: sig codes, falling back to the sig description
                if (!string.IsNullOrEmpty(patientMedication.SigCodes))
                    directionsText = patientMedication.SigCodes;
                else
                    directionsText = patientMedication.SigDescription;
            }
            else
            {
                // other pharmacies: sig description, falling back to the sig codes
                if (!string.IsNullOrEmpty(patientMedication.SigDescription))
                    directionsText = patientMedication.SigDescription;
                else
                    directionsText = patientMedication.SigCodes;
            }

            // Days supplied stays 0 when either date is DateTime.MinValue.
            int days = 0;
            if (patientMedication.StopDate != DateTime.MinValue && patientMedication.StartDate != DateTime.MinValue)
            {
                DateTime StopDate = new DateTime(patientMedication.StopDate.Date.Year,
                                                 patientMedication.StopDate.Month,
                                                 patientMedication.StopDate.Day);

                DateTime StartDate = new DateTime(patientMedication.StartDate.Date.Year,
                                                  patientMedication.StartDate.Month,
                                                  patientMedication.StartDate.Day);

                // Times are stripped first and both end days are counted. A start at 20:00 on the
                // 1st and a stop at 08:00 on the 10th give 9 + 1 = 10. Subtracting the raw times
                // would give 8 days 12 hours, so 8 + 1 = 9.
                days = (StopDate - StartDate).Days + 1;
            }

            var note = patientMedication.RxSpecialInstruction;
            // The STAT check upper-cases the note, so an existing "stat:" prefix is not doubled.
            // An empty note becomes "STAT:". "Call when ready" becomes "STAT:Call when ready",
            // with no space.
            if (this.InternalPharmacy && this.Stat)
            {
                if (string.IsNullOrEmpty(note))
                    note = "STAT:";
                else if (!note.ToUpper().StartsWith("STAT:", StringComparison.Ordinal))
                    note = "STAT:" + note;
            }

            MedicationPrescribed.Directions = directionsText;
            // Substitution is allowed exactly when dispense-as-written is off.
            MedicationPrescribed.SubstitutionAllowed = !patientMedication.DispenseAsWritten;
            // Only the date part of the created and last-filled times is kept. A MinValue
            // last-filled date stays MinValue.
            MedicationPrescribed.WrittenDate = new DateTime(patientMedication.CreatedWhen.Year, patientMedication.CreatedWhen.Month, patientMedication.CreatedWhen.Day);
            MedicationPrescribed.LastFillDate = new DateTime(patientMedication.LastFilledDate.Year, patientMedication.LastFilledDate.Month, patientMedication.LastFilledDate.Day);
            MedicationPrescribed.DaysSupplied = days.ToString();
            MedicationPrescribed.Note = note;

            MedicationPrescribed.Refills.Quantity = patientMedication.RXRefills;
            MedicationPrescribed.Refills.RefillType = enumSureScriptRefillType.eNUMBER_OF_REFILLS;
            MedicationPrescribed.MedType = enumSureScriptsMedType.ePRESCRIBED;

            // Ties the request's order number to the medication record, replacing any earlier
            // OrderId.
            this.OrderId = patientMedication.UniqueId;
            MedicationPrescribed.UniqID = patientMedication.UniqueId.ToString();
        }

        /// <summary>
        /// The test and authenticate flags are always cleared here.
        /// </summary>
        public void SetTransactionData(string To, string From, string MessageID, string RelatedMessageID)
        {
            Header.To = To;
            Header.From = From;
            Header.MessageId = MessageID;
            Header.RelatesToMessageId = RelatedMessageID;
            Header.TestMessageInd = false;
            Header.AuthenticateInd = false;
        }

        public void SetIds(string EntepriseID, string PracticeID, string UserID)
        {
            EnterpriseId = EntepriseID;
            PracticeId = PracticeID;
            UserId = UserID;
        }

        #endregion
    }
}
