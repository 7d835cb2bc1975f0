/*
 * Collects everything a new prescription message needs: routing header, pharmacy, patient,
 * prescriber, optional supervisor and the prescribed medication. Callers create an empty request
 * and then fill it through the Set methods, which copy fields from contract and cache objects into
 * the message-side types; a writer later serializes the result. SetPatient and SetMedication read
 * the InternalPharmacy, Stat and SubstituteGenericForBrand flags, so those flags must be set
 * before those calls. The Set methods write into child objects created by the constructor, and the
 * ones that fill collections append, so calling such a method twice adds a second set of numbers
 * and IDs.
 */
namespace GalraNo.Engine.Erx.SureScripts._10_6
{
    using System;
    using GalraNo.iFX.Cache;
    
    /// <summary>
    /// RefillRequest and RefillResponse derive from this class. They reuse its fields and Set
    /// methods, change the header mail types and add their own members.
    /// </summary>
    public class NewRxRequest
    {
        /// <summary>
        /// Every reference member gets a fresh empty object, so the Set methods can write into
        /// nested properties without null checks. Guids start empty and UserId starts as the text
        /// "0".
        /// </summary>
        public NewRxRequest()
        {
            RxId = System.Guid.Empty;
            OrderId = System.Guid.Empty;
            Gender = enumSureScriptsGender.eUNKNOWN;
            EnrollmentType = GalraNo.Contract.Erx.enumEnrollmentType.Veradigm;
            UserId = "0";
            Pharmacy = new Pharmacy();
            MedicationPrescribed = new Medication();
            PersonId = System.Guid.Empty;
            PharmacyId = System.Guid.Empty;
            ProviderId = System.Guid.Empty;
            SupervisingProviderId = string.Empty;
            EnterpriseId = string.Empty;
            PracticeId = string.Empty;
            RequireSupervisor = false;
            Patient = new erxPatient();
            Prescriber = new Prescriber();
            Supervisor = new Prescriber();
            Header = new RoutingInfo();
            RxReferenceNumber = string.Empty;
            BenefitsCoordination = new BenefitsCoordination();
            SubstituteGenericForBrand = false;
            InternalPharmacy = false;
            Stat = false;
            DeliveredId = string.Empty;
            AcknowledgementId = string.Empty;
            // These header mail types repeat the RoutingInfo defaults. Derived constructors run
            // after this one and may overwrite them for their own direction.
            Header.ToMailType = enumERxMailType.ncpdp;
            Header.FromMainType = enumERxMailType.spi;
        }
        public System.Guid RxId {get;set;}
        public System.Guid OrderId { get;set;}
        public enumSureScriptsGender Gender {get;set;}
        public GalraNo.Contract.Erx.enumEnrollmentType EnrollmentType {get;set;}
        public string UserId {get;set;}
        public Pharmacy Pharmacy {get;set;}
        public Medication MedicationPrescribed {get;set;}
        public System.Guid PersonId {get;set;}
        public System.Guid PharmacyId {get;set;}
        public System.Guid ProviderId {get;set;}
        public string SupervisingProviderId {get;set;}
        public string EnterpriseId {get;set;}
        public string PracticeId {get;set;}
        public bool RequireSupervisor {get;set;}
        public erxPatient Patient {get;set;}
        public Prescriber Prescriber {get;set;}
        public Prescriber Supervisor {get;set;}
        public RoutingInfo Header {get;set;}
        public string RxReferenceNumber {get;set;}
        public BenefitsCoordination BenefitsCoordination {get;set;}
        public bool SubstituteGenericForBrand {get;set;}
        /// <summary>
        /// InternalPharmacy changes two Set methods: SetPatient adds the SSN identifier, and
        /// SetMedication prefers sig codes and enables the STAT note.
        /// </summary>
        public bool InternalPharmacy {get;set;}
        public bool Stat {get;set;}
        public string AcknowledgementId {get;set;}
        public string DeliveredId {get;set;}

        /// <summary>
        /// Maps a pharmacy contract onto the message pharmacy. The chief pharmacist's name goes
        /// wholly into LastName and the other name parts are blanked. Two contact numbers (phone,
        /// then fax) and two identifiers (NcpdpId, then the pharmacy Guid as a file ID) are
        /// appended.
        /// </summary>
        public void SetPharmacy(GalraNo.Contract.Pharmacies.Pharmacy pharmacy)
        {
            Pharmacy.Pharmacist.FirstName = string.Empty;
            Pharmacy.Pharmacist.LastName = pharmacy.ChiefPharmName;
            Pharmacy.Pharmacist.MiddleName = string.Empty;
            Pharmacy.Pharmacist.SuffixName = string.Empty;
            Pharmacy.Pharmacist.PrefixName = string.Empty;
            Pharmacy.Address.AddressLine1 = pharmacy.AddressLine1;
            Pharmacy.Address.AddressLine2 = pharmacy.AddressLine2;
            Pharmacy.Address.City = pharmacy.City;
            Pharmacy.Address.State = pharmacy.State;
            Pharmacy.Address.Zip = pharmacy.Zip;
            Pharmacy.ContactNumbers.Add(new ContactNumber(pharmacy.PhoneNumber, enumSureScriptsCNType.eTELEPHONE));
            Pharmacy.ContactNumbers.Add(new ContactNumber(pharmacy.Fax, enumSureScriptsCNType.eFAX));
            Pharmacy.StoreName = pharmacy.Name;
            Pharmacy.PharmacyIDs.Add(new Identification(pharmacy.NcpdpId, enumSureScriptsIDType.eNCPDP));
            Pharmacy.PharmacyIDs.Add(new Identification(pharmacy.PharmacyId.ToString(), enumSureScriptsIDType.eFILE_ID));
        }
        /// <summary>
        /// Copies address, home phone, name, birth date and sex from a person contract. The person
        /// Guid always becomes a file ID, and the SSN is added as a second ID only if
        /// InternalPharmacy is already true.
        /// </summary>
        public void SetPatient(GalraNo.Contract.Persons.Person patient)
        {
            Patient.Address.AddressLine1 = patient.AddressLine1;
            Patient.Address.AddressLine2 = patient.AddressLine2;
            Patient.Address.City = patient.City;
            Patient.Address.State = patient.State;
            Patient.Address.Zip = patient.Zip;
            Patient.ContactNumbers.Add(new ContactNumber(patient.HomePhone, enumSureScriptsCNType.eHOME_PHONE));
            Patient.PatientIds.Add(new Identification(patient.PersonId.ToString(), enumSureScriptsIDType.eFILE_ID));
            if (InternalPharmacy)
            {
                Patient.PatientIds.Add(new Identification(patient.Ssn, enumSureScriptsIDType.eSOCIAL_SECURITY));
            }
            Patient.Name.FirstName = patient.FirstName;
            Patient.Name.LastName = patient.LastName;
            Patient.Name.MiddleName = patient.MiddleName;
            Patient.Name.SuffixName = patient.Suffix;
            Patient.Name.PrefixName = patient.Prefix;
            Patient.DateOfBirth = patient.DateOfBirth;
            // Sex is compared upper-cased, so "m" and "f" also match. Any other value leaves
            // Patient.Gender as it was, which is eUNKNOWN for a new request. Sex must be non-null
            // here because ToUpper is called on it.
            if (patient.Sex.ToUpper().Equals("M"))
            {
                Patient.Gender = enumSureScriptsGender.eMALE;
            }
            else if (patient.Sex.ToUpper().Equals("F"))
            {
                Patient.Gender = enumSureScriptsGender.eFEMALE;
            }

        }
        /// <summary>
        /// Builds the prescriber from three sources. Address, phone and fax come from the eRx
        /// provider record; email, NPI and name come from the provider; the DEA number comes from
        /// the provider-practice link.
        /// </summary>
        public void SetPrescriber(GalraNo.iFX.Cache.ErxProvider prescriber, GalraNo.iFX.Cache.ProviderPractice providerPractice, GalraNo.iFX.Cache.Provider provider)
        {
            Prescriber.Address.AddressLine1 = prescriber.AddressLine1;
            Prescriber.Address.AddressLine2 = prescriber.AddressLine2;
            Prescriber.Address.City = prescriber.City;
            Prescriber.Address.State = prescriber.State;
            Prescriber.Address.Zip = prescriber.Zip;
            Prescriber.ContactNumbers.Add(new ContactNumber(prescriber.Phone, enumSureScriptsCNType.ePRIMARY_CONTACT));
            Prescriber.ContactNumbers.Add(new ContactNumber(prescriber.Fax, enumSureScriptsCNType.eFAX));
            Prescriber.EmailAddress = provider.Email;
            Prescriber.PrescriberIDs.Add(new Identification(providerPractice.DeaNumber, enumSureScriptsIDType.eDEA_NUMBER));
            Prescriber.PrescriberIDs.Add(new Identification(provider.NationalProviderId, enumSureScriptsIDType.eNPI));
            Prescriber.Name.FirstName = provider.FirstName;
            Prescriber.Name.LastName = provider.LastName;
            Prescriber.Name.MiddleName = provider.MiddleName;
            // The universal preference defaults to false. Unless it is turned on, the prescriber
            // is sent with no suffix and no state license ID.
            bool bSetProfSuffix = GalraNo.iFX.Cache.PreferenceHelper.GetUniversalPreference<bool>(false, UniversalPreferenceKey.SEND_PROVIDER_SUFFIX_VIA_ERX);
            if (bSetProfSuffix)
            {
                Prescriber.Name.SuffixName = provider.Degree;
                // The license is added only when the other-license description equals "CTP",
                // ignoring case. OtherLicDescription must be non-null once the preference is on.
                if (provider.OtherLicDescription.ToUpper().Equals("CTP"))
                {
                    Prescriber.PrescriberIDs.Add(new Identification(provider.OtherLicId, enumSureScriptsIDType.eSTATE_LICENSE_NUMBER));
                }
            }

        }
        /// <summary>
        /// Copies only the agent's first name, last name and middle initial; the agent's suffix and
        /// prefix stay empty.
        /// </summary>
        public void SetPrescriberAgent(GalraNo.iFX.Cache.User prescriberAgent)
        {
            Prescriber.AgentName.FirstName = prescriberAgent.FirstName;
            Prescriber.AgentName.LastName = prescriberAgent.LastName;
            Prescriber.AgentName.MiddleName = prescriberAgent.MiddleInitial;
        }
        /// <summary>
        /// Unlike SetPrescriber, this takes the supervisor's address and phone from the provider
        /// record, not the eRx record. supervisorProvider is required, while the eRx and practice
        /// records may be null.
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
            Supervisor.PrescriberIDs.Add(new Identification(supervisorProvider.NationalProviderId, enumSureScriptsIDType.eNPI)); ;
            Supervisor.Name.FirstName = supervisorProvider.FirstName;
            Supervisor.Name.MiddleName = supervisorProvider.MiddleName;
            Supervisor.Name.LastName = supervisorProvider.LastName;
            // The SPI and DEA identifiers are appended only when their source record exists, so a
            // supervisor may carry just the NPI.
            if (supervisorErx != null)
            {
                Supervisor.PrescriberIDs.Add(new Identification(supervisorErx.SpiNbr, enumSureScriptsIDType.eSPI)); ;
            }
            if (supervisorPractice != null)
            {
                Supervisor.PrescriberIDs.Add(new Identification(supervisorPractice.DeaNumber, enumSureScriptsIDType.eDEA_NUMBER)); ;
            }
        }
        /// <summary>
        /// Fills MedicationPrescribed and OrderId from a charted medication. Generic substitution,
        /// the choice of sig, days supplied and the STAT note are all decided here from the request
        /// flags, so set SubstituteGenericForBrand, InternalPharmacy and Stat first.
        /// </summary>
        public void SetMedication(GalraNo.Contract.ClinicalChart.PatientMedication patientMedication, GalraNo.Contract.MedicationMaster.MedicationMaster medicationMaster)
        {
            // An empty refill count is written back into the caller's PatientMedication as "0", so
            // the source object changes too.
            if (string.IsNullOrEmpty(patientMedication.RXRefills))
            {
                patientMedication.RXRefills = "0";
            }

            string medName = patientMedication.MedicationName;
            bool usingGeneric = false;
            // The generic name is used only when three things hold: substitution is enabled for
            // the request, the generic was not already chosen, and the order is not
            // dispense-as-written.
            if (this.SubstituteGenericForBrand && !patientMedication.IsGenericSelected && !patientMedication.DispenseAsWritten)
            {
                medName = patientMedication.GenericName;
                usingGeneric = true;
            }

            string formText = string.Empty;

            if (usingGeneric)
            {
                formText = medicationMaster.Form;
            }
            string drugDescription = medName;
            if (usingGeneric)
            {
                // Example: a generic name "name", Dose "10 mg" and Form "tablet" give "name 10 mg
                // tablet". Without substitution, the description is just the medication name and
                // FormText stays empty.
                drugDescription = string.Format("{0} {1} {2}", medName, medicationMaster.Dose, medicationMaster.Form);
            }

            MedicationPrescribed.DrugCoded.ProductCode = patientMedication.NDC_ID;
            MedicationPrescribed.DrugCoded.ProductCodeQualifier = "ND";
            MedicationPrescribed.MedName = medName;
            MedicationPrescribed.FormText = formText;
            MedicationPrescribed.Quantity = patientMedication.RXQuantity;
            MedicationPrescribed.QuantityQualifier = patientMedication.RxUnitCode;
            MedicationPrescribed.DrugDescription = drugDescription;

            string sDirections = string.Empty;
            // Internal pharmacies get sig codes first and fall back to the free-text description.
            // External ones get the description first and fall back to the codes. The fallback
            // value is used as it is, even if it is empty too.
            if (InternalPharmacy)
            {
                if (!string.IsNullOrEmpty(patientMedication.SigCodes))
                {
                    sDirections = patientMedication.SigCodes;
                }
                else
                {
                    sDirections = patientMedication.SigDescription;
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(patientMedication.SigDescription))
                {
                    sDirections = patientMedication.SigDescription;
                }
                else
                {
                    sDirections = patientMedication.SigCodes;
                }
            }

            // Days supplied counts both ends after the time of day is dropped. A start on day 1
            // and a stop on day 10 of the same month give 9 + 1 = 10, and a same-day start and
            // stop give 1. If either date is DateTime.MinValue, the count stays 0.
            int iDays = 0;
            if (patientMedication.StopDate != DateTime.MinValue && patientMedication.StartDate != DateTime.MinValue)
            {
                DateTime dtStoppedDate = new DateTime(patientMedication.StopDate.Year, patientMedication.StopDate.Month, patientMedication.StopDate.Day);
                DateTime dtStartDate = new DateTime(patientMedication.StartDate.Year, patientMedication.StartDate.Month, patientMedication.StartDate.Day);
                iDays = (dtStoppedDate - dtStartDate).Days + 1;
            }

            string note = patientMedication.RxSpecialInstruction;
            // STAT orders to an internal pharmacy get a "STAT:" prefix, added only once.
            if (InternalPharmacy && Stat)
            {
                // The prefix check ignores case, so a note that already starts with "stat:" is
                // kept as it is. For example, "give now" becomes "STAT:give now", and an empty or
                // null note becomes just "STAT:".
                if (!string.IsNullOrEmpty(note) && !note.ToUpper().StartsWith("STAT:", StringComparison.Ordinal))
                {
                    note = "STAT:" + note;
                }
                else if (string.IsNullOrEmpty(note))
                {
                    note = "STAT:";
                }
            }

            MedicationPrescribed.Directions = sDirections;
            // Substitution is allowed exactly when the order is not dispense-as-written, whether
            // or not the generic name was chosen above.
            MedicationPrescribed.SubstitutionAllowed = !patientMedication.DispenseAsWritten;
            // The written and last-fill dates are cut to midnight of their day; DateTime.MinValue
            // stays DateTime.MinValue.
            MedicationPrescribed.WrittenDate = new DateTime(patientMedication.CreatedWhen.Year, patientMedication.CreatedWhen.Month, patientMedication.CreatedWhen.Day);
            MedicationPrescribed.LastFillDate = new DateTime(patientMedication.LastFilledDate.Year, patientMedication.LastFilledDate.Month, patientMedication.LastFilledDate.Day);
            MedicationPrescribed.DaysSupplied = iDays.ToString();
            MedicationPrescribed.Note = note;
            MedicationPrescribed.Refills.Quantity = patientMedication.RXRefills;
            MedicationPrescribed.Refills.RefillType = enumSureScriptRefillType.eNUMBER_OF_REFILLS;
            MedicationPrescribed.MedType = enumSureScriptsMedType.ePRESCRIBED;
            // The same UniqueId becomes both the request OrderId, which the writers send as the
            // order number, and the medication's UniqID string.
            OrderId = patientMedication.UniqueId;
            MedicationPrescribed.UniqID = patientMedication.UniqueId.ToString();
        }
        /// <summary>
        /// MessageID is stored both as RxId and as the header MessageId. The test and
        /// authentication flags are always cleared here.
        /// </summary>
        public void SetTransactionData(string To, string From, Guid MessageID, string RelatedMessageID)
        {
            RxId = MessageID;
            Header.To = To;
            Header.From = From;
            Header.MessageId = MessageID;
            Header.RelatesToMessageId = RelatedMessageID;
            Header.TestMessageInd = false;
            Header.AuthenticateInd = false;
        }
        /// <summary>
        /// Only copies the three values; nothing is validated or parsed.
        /// </summary>
        public void SetIds(string EntepriseID, string PracticeID, string UserID)
        {
            EnterpriseId = EntepriseID;
            PracticeId = PracticeID;
            UserId = UserID;
        }
    }
}
