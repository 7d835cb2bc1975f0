/*
 * Collects the data for one outgoing new-prescription message. The constructor fills every member
 * with empty values or fresh objects. The Set* methods then copy fields from contract objects
 * (pharmacy, person, providers, medication) into the nested pharmacy, patient, prescriber,
 * supervisor and medication members. NewRxRequestWriter later reads these members to produce XML,
 * and RefillRequest and RefillResponse reuse the same shape. SetPatient and SetMedication read
 * InternalPharmacy, SubstituteGenericForBrand and Stat at call time, so those flags must be set
 * before those calls to take effect.
 */
using System;
using GalraNo;
using GalraNo.Contract.Erx;
using GalraNo.Contract.Pharmacies;
using GalraNo.Contract.Persons;
using GalraNo.Contract.ClinicalChart;
using GalraNo.Contract.MedicationMaster;
using GalraNo.iFX.Cache;
using GalraNo.Core.Logging;

namespace GalraNo.Engine.Erx.SureScripts._4_20
{
    /// <summary>
    /// NewRxRequest: A new prescription request from physician to pharmacy
    /// </summary>
    public class NewRxRequest
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public NewRxRequest()
        {
            // Every reference member gets a new object here, so the Set* methods can assign into
            // nested members such as Pharmacy.Address or Prescriber.Name without creating them
            // first. Supervisor is built even when RequireSupervisor stays false, and UserId
            // starts as the text "0", not as empty.
            this.RxId = Guid.Empty;
            this.OrderId = Guid.Empty;
            this.Gender = enumSureScriptsGender.eUNKNOWN;
            this.EnrollmentType = enumEnrollmentType.eSURESCRIPTS;
            this.UserId = "0";
            this.Pharmacy = new Pharmacy();
            this.Medication = new Medication();
            this.PersonId = Guid.Empty;
            this.PharmacyId = Guid.Empty;
            this.ProviderId = Guid.Empty;
            this.SupervisingProviderId = String.Empty;
            this.EnterpriseId = String.Empty;
            this.PracticeId = String.Empty;            
            this.RequireSupervisor = false;
            this.Patient = new erxPatient();
            this.Prescriber = new Prescriber();
            this.Supervisor = new Prescriber();
            this.Header = new RoutingInfo();
            this.RxReferenceNumber = String.Empty;
            this.BenefitsCoordination = new BenefitsCoordination();
            this.SubstituteGenericForBrand = false;
            this.InternalPharmacy = false;
            this.Stat = false;
        }

        /// <summary>
        /// Rx ID
        /// </summary>
        public Guid RxId { get; set; }

        /// <summary>
        /// Order Id for the prescription
        /// </summary>
        public Guid OrderId { get; set; }

        /// <summary>
        /// Gender
        /// </summary>
        public enumSureScriptsGender Gender { get; set; }

        /// <summary>
        /// Enrollments type: Direct or SureScripts
        /// </summary>
        public enumEnrollmentType EnrollmentType { get; set; }

        /// <summary>
        /// User Id
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// Pharmacy
        /// </summary>
        public Pharmacy Pharmacy { get; set; }

        /// <summary>
        /// MedicationPrescribed
        /// </summary>
        public Medication Medication { get; set; }

        /// <summary>
        /// Person id
        /// </summary>
        public Guid PersonId { get; set; }

        /// <summary>
        /// Pharmacy ID
        /// </summary>
        public Guid PharmacyId { get; set; }

        /// <summary>
        /// Provider Id
        /// </summary>
        public Guid ProviderId { get; set; }

        /// <summary>
        /// SupervisingProviderId
        /// </summary>
        public string SupervisingProviderId { get; set; }

        /// <summary>
        /// Enterprise ID
        /// </summary>
        public string EnterpriseId { get; set; }

        /// <summary>
        /// Practice Id
        /// </summary>
        public string PracticeId { get; set; }

        /// <summary>
        /// Require supervisor
        /// </summary>
        public bool RequireSupervisor { get; set; }

        /// <summary>
        /// Patient details
        /// </summary>
        public erxPatient Patient { get; set; }

        /// <summary>
        /// Prscriber details
        /// </summary>
        public Prescriber Prescriber { get; set; }

        /// <summary>
        /// Supervisor info
        /// </summary>
        public Prescriber Supervisor { get; set; }

        /// <summary>
        /// Routing information
        /// </summary>
        public RoutingInfo Header { get; set; }

        /// <summary>
        /// Rx Reference number
        /// </summary>
        public string RxReferenceNumber { get; set; }

        /// <summary>
        /// Benefits coordination
        /// </summary>
        public BenefitsCoordination BenefitsCoordination { get; set; }

        /// <summary>
        /// Use Generic medication name instead of brand name if exists
        /// </summary>
        public bool SubstituteGenericForBrand { get; set; }
        
        /// <summary>
        /// Internal Pharmacy
        /// </summary>
        public bool InternalPharmacy { get; set; }
        
        /// <summary>
        /// True if current medication is Stat, False otherwise.
        /// </summary>
        public bool Stat { get; set; }     
 
        /// <summary>
        /// Set Pharmacy Information
        /// </summary>
        /// <param name="pharmacy"></param>
        public void SetPharmacy(GalraNo.Contract.Pharmacies.Pharmacy pharmacy)
        {
            // Only the pharmacist's last name is filled, from ChiefPharmName. The other name parts
            // are blanked, which overwrites anything set there before.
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

            // Each call adds a telephone entry and then a fax entry. Nothing here clears earlier
            // entries, so calling SetPharmacy twice leaves four numbers.
            this.Pharmacy.ContactNumbers.Add(new ContactNumber(pharmacy.PhoneNumber, enumSureScriptsCNType.eTELEPHONE));
            this.Pharmacy.ContactNumbers.Add(new ContactNumber(pharmacy.Fax, enumSureScriptsCNType.eFAX));

            this.Pharmacy.StoreName = pharmacy.Name;
            // Two identifiers are added: the NCPDP ID, and the pharmacy's Guid as the file ID in
            // its default string form (32 hex digits with hyphens).
            this.Pharmacy.PharmacyIDs.Add(new Identification(pharmacy.NcpdpId, enumSureScriptsIDType.eNCPDP));
            this.Pharmacy.PharmacyIDs.Add(new Identification(pharmacy.PharmacyId.ToString(), enumSureScriptsIDType.eFILE_ID));
        }        

        /// <summary>
        /// Set Patient information
        /// </summary>
        /// <param name="patient"></param>
        public void SetPatient(Person patient)
        {
            
            this.Patient.Address.AddressLine1 = patient.AddressLine1;
            this.Patient.Address.AddressLine2 = patient.AddressLine2;
            this.Patient.Address.City = patient.City;
            this.Patient.Address.State = patient.State;
            this.Patient.Address.Zip = patient.Zip;

            // Only the home phone is carried over to the patient's contact numbers.
            this.Patient.ContactNumbers.Add(new ContactNumber(patient.HomePhone, enumSureScriptsCNType.eHOME_PHONE));

            // The person's Guid always goes in as the file ID. The Social Security number is added
            // as a second ID only when InternalPharmacy is already true at the time of this call.
            this.Patient.PatientIds.Add(new Identification(patient.PersonId.ToString(), enumSureScriptsIDType.eFILE_ID));
            if (this.InternalPharmacy)
                this.Patient.PatientIds.Add(new Identification(patient.Ssn, enumSureScriptsIDType.eSOCIAL_SECURITY));

            

            this.Patient.Name.FirstName = patient.FirstName;
            this.Patient.Name.LastName = patient.LastName;
            this.Patient.Name.MiddleName = patient.MiddleName;
            this.Patient.Name.SuffixName = patient.Suffix;
            this.Patient.Name.PrefixName = patient.Prefix;

            this.Patient.DateOfBirth = patient.DateOfBirth;
            
            // Sex is compared upper-cased, so "m" and "M" both map to male. Any other value leaves
            // Patient.Gender as it was rather than resetting it, and the class-level Gender
            // property is not touched here.
            if (patient.Sex.ToUpper().Equals("M"))
                this.Patient.Gender = enumSureScriptsGender.eMALE;
            else if (patient.Sex.ToUpper().Equals("F"))
                this.Patient.Gender = enumSureScriptsGender.eFEMALE;
        }        

        /// <summary>
        /// Set Prescriber information
        /// </summary>
        /// <param name="prescriber"></param>
        /// <param name="providerPractice"></param>
        /// <param name="provider"></param>
        public void SetPrescriber(ErxProvider prescriber, ProviderPractice providerPractice, Provider provider)
        {
            // Address and phone numbers come from the eRx provider record, while name, email and
            // NPI come from the Provider record and the DEA number from the practice link. All
            // three arguments are dereferenced, so all must be non-null.
            this.Prescriber.Address.AddressLine1 = prescriber.AddressLine1;
            this.Prescriber.Address.AddressLine2 = prescriber.AddressLine2;
            this.Prescriber.Address.City = prescriber.City;
            this.Prescriber.Address.State = prescriber.State;
            this.Prescriber.Address.Zip = prescriber.Zip;

            // The phone is added as the primary contact, whereas SetPharmacy and SetSupervisor use
            // the telephone type.
            this.Prescriber.ContactNumbers.Add(new ContactNumber(prescriber.Phone, enumSureScriptsCNType.ePRIMARY_CONTACT));
            this.Prescriber.ContactNumbers.Add(new ContactNumber(prescriber.Fax, enumSureScriptsCNType.eFAX));

            this.Prescriber.EmailAddress = provider.Email;
            // IDs are appended in the order DEA, NPI, SPI, whether or not any value is empty.
            this.Prescriber.PrescriberIDs.Add(new Identification(providerPractice.DeaNumber, enumSureScriptsIDType.eDEA_NUMBER));
            this.Prescriber.PrescriberIDs.Add(new Identification(provider.NationalProviderId, enumSureScriptsIDType.eNPI));
            this.Prescriber.PrescriberIDs.Add(new Identification(prescriber.SpiNbr, enumSureScriptsIDType.eSPI));

            this.Prescriber.Name.FirstName = provider.FirstName;
            this.Prescriber.Name.LastName = provider.LastName;
            this.Prescriber.Name.MiddleName = provider.MiddleName;

            // The universal preference is read with a default of false. When it is true, the
            // degree becomes the name suffix, and a state license ID is appended only if
            // OtherLicDescription equals "CTP" ignoring case.
            bool isMsspProvider = PreferenceHelper.GetUniversalPreference<bool>(false, UniversalPreferenceKey.PROV_IS_ZALSAVIO_MSSP_PROVIDER);
            if (isMsspProvider)
            {
                this.Prescriber.Name.SuffixName = provider.Degree;
                if (provider.OtherLicDescription.ToUpper().Equals("CTP"))
                {
                    this.Prescriber.PrescriberIDs.Add(new Identification(provider.OtherLicId, enumSureScriptsIDType.eSTATE_LICENSE_NUMBER));
                }
            }            
        }        

        /// <summary>
        /// Set Prescriber Agent information
        /// </summary>
        /// <param name="prescriberAgent"></param>
        public void SetPrescriberAgent(User prescriberAgent)
        {
            // Fills only the agent name on the existing Prescriber, which SetPrescriber never
            // touches, so the two calls can run in either order. The user's middle initial goes
            // into MiddleName.
            this.Prescriber.AgentName.FirstName = prescriberAgent.FirstName;
            this.Prescriber.AgentName.LastName = prescriberAgent.LastName;
            this.Prescriber.AgentName.MiddleName = prescriberAgent.MiddleInitial;
        }        

        /// <summary>
        /// Set supervisor information
        /// </summary>
        /// <param name="supervisorErx"></param>
        /// <param name="supervisorPractice"></param>
        /// <param name="supervisorProvider"></param>
        public void SetSupervisor(ErxProvider supervisorErx, ProviderPractice supervisorPractice, Provider supervisorProvider)
        {
            // Unlike SetPrescriber, the address, phone, email, NPI and name all come from the
            // Provider record, which must be non-null.
            this.Supervisor.Address.AddressLine1 = supervisorProvider.AddressLine1;
            this.Supervisor.Address.AddressLine2 = supervisorProvider.AddressLine2;
            this.Supervisor.Address.City = supervisorProvider.City;
            this.Supervisor.Address.State = supervisorProvider.State;
            this.Supervisor.Address.Zip = supervisorProvider.ZipCode;
            this.Supervisor.ContactNumbers.Add(new ContactNumber(supervisorProvider.PhoneNumber, enumSureScriptsCNType.eTELEPHONE));
            this.Supervisor.EmailAddress = supervisorProvider.Email;
            this.Supervisor.PrescriberIDs.Add(new Identification(supervisorProvider.NationalProviderId, enumSureScriptsIDType.eNPI));
            this.Supervisor.Name.FirstName = supervisorProvider.FirstName;
            this.Supervisor.Name.MiddleName = supervisorProvider.MiddleName;
            this.Supervisor.Name.LastName = supervisorProvider.LastName;
            // A null eRx record or a null practice simply omits the SPI or DEA identifier, so the
            // supervisor may carry only an NPI.
            if (supervisorErx != null)
                this.Supervisor.PrescriberIDs.Add(new Identification(supervisorErx.SpiNbr, enumSureScriptsIDType.eSPI));
            if (supervisorPractice != null)
                this.Supervisor.PrescriberIDs.Add(new Identification(supervisorPractice.DeaNumber, enumSureScriptsIDType.eDEA_NUMBER));
        }       

        /// <summary>
        /// Set Medication information
        /// </summary>
        /// <param name="patientMedication"></param>
        /// <param name="medicationMaster"></param>
        public void SetMedication(PatientMedication patientMedication, MedicationMaster medicationMaster)
        {
            // A missing refill count is written back into the caller's PatientMedication as "0".
            // The argument is changed as a side effect, and Refills.Quantity set below is never
            // empty.
            if (string.IsNullOrEmpty(patientMedication.RXRefills))
                patientMedication.RXRefills = "0";

            string medName = patientMedication.MedicationName;

            bool UseGenericInDescriptionField = false;
            // Generic substitution applies only when the request allows it, the generic was not
            // already chosen and the order is not dispense-as-written. Otherwise the prescribed
            // name is kept, FormText stays empty and the description is the bare name.
            if (this.SubstituteGenericForBrand && !patientMedication.IsGenericSelected && !patientMedication.DispenseAsWritten)
            {
                medName = patientMedication.GenericName;
                UseGenericInDescriptionField = true;
            }

            string formText = string.Empty;

            if (UseGenericInDescriptionField)
                formText = medicationMaster.Form;

                //Drug Description
            string drugDescription = medName;
            // With substitution, the description joins name, dose and form with spaces. For
            // example, generic name "G", dose "10 mg" and form "tablet" give "G 10 mg tablet".
            if (UseGenericInDescriptionField)
                drugDescription = string.Format("{0} {1} {2}", medName, medicationMaster.Dose, medicationMaster.Form);

            this.Medication.DrugCoded.ProductCode = patientMedication.NDC_ID;
            // The qualifier is fixed to "ND" to go with the NDC_ID product code.
            this.Medication.DrugCoded.ProductCodeQualifier = "ND";

            this.Medication.MedName = medName;
            this.Medication.FormText = formText;

            this.Medication.Quantity = patientMedication.RXQuantity;
            this.Medication.QuantityQualifier = patientMedication.RxUnitCode;
            this.Medication.DrugDescription = drugDescription;

            string directions = string.Empty;
            // Internal pharmacies prefer the sig codes and fall back to the sig description;
            // external ones prefer the description and fall back to the codes. If both are empty,
            // the directions stay empty.
            if (this.InternalPharmacy)
            {
                if (!string.IsNullOrEmpty(patientMedication.SigCodes))
                    directions = patientMedication.SigCodes;
                else
                    directions = patientMedication.SigDescription;
            }
            else
            {
                if (!string.IsNullOrEmpty(patientMedication.SigDescription))
                    directions = patientMedication.SigDescription;
                else
                    directions = patientMedication.SigCodes;
            }

            //Calculations for number of days supplied
            int daysSupplied = 0;
            // Days supplied counts both end days after dropping the time of day: a start on the
            // 1st and a stop on the 10th of the same month give 9 + 1 = 10. If either date is
            // DateTime.MinValue the count stays 0 and is sent as "0". A stop one day before the
            // start gives 0, and an earlier stop gives a negative count.
            if (patientMedication.StopDate != DateTime.MinValue && patientMedication.StartDate != DateTime.MinValue)
            {
                DateTime stopDate = new DateTime(patientMedication.StopDate.Year, patientMedication.StopDate.Month, patientMedication.StopDate.Day);
                DateTime startDate = new DateTime(patientMedication.StartDate.Year, patientMedication.StartDate.Month, patientMedication.StartDate.Day);
                daysSupplied = stopDate.Subtract(startDate).Days + 1;
            }

            // The note is the special instruction unchanged, except for a stat order to an
            // internal pharmacy.
            string specialInstructions = patientMedication.RxSpecialInstruction;

            if (this.InternalPharmacy && this.Stat)
            {
                // The prefix is checked without regard to case, so "stat: x" is not prefixed
                // again. An empty or missing note becomes just "STAT:".
                if (!string.IsNullOrEmpty(specialInstructions) && !specialInstructions.ToUpper().StartsWith("STAT:"))
                {
                    specialInstructions = "STAT:" + specialInstructions;
                }
                else if (string.IsNullOrEmpty(specialInstructions))
                {
                    specialInstructions = "STAT:";
                }
            }

            this.Medication.Directions = directions;
            // Substitution is allowed exactly when the order is not dispense-as-written.
            this.Medication.SubstitutionAllowed = ! (patientMedication.DispenseAsWritten);
            // Written and last-fill dates keep only the date part, so any time of day is dropped.
            this.Medication.WrittenDate = new DateTime(patientMedication.CreatedWhen.Year, patientMedication.CreatedWhen.Month, patientMedication.CreatedWhen.Day);
            this.Medication.LastFillDate = new DateTime(patientMedication.LastFilledDate.Year, patientMedication.LastFilledDate.Month, patientMedication.LastFilledDate.Day);
            this.Medication.DaysSupplied = daysSupplied.ToString();
            this.Medication.Note = specialInstructions;
            this.Medication.Refills.Quantity = patientMedication.RXRefills;
            // Refills are always sent as a number of refills, and the medication always as
            // prescribed.
            this.Medication.Refills.RefillType = enumSureScriptRefillType.eNUMBER_OF_REFILLS;
            this.Medication.MedType = enumSureScriptsMedType.ePRESCRIBED;

            // The medication's UniqueId becomes both the request's OrderId, which the writer emits
            // as the order number, and the medication's UniqID string.
            this.OrderId = patientMedication.UniqueId;

            this.Medication.UniqID = patientMedication.UniqueId.ToString();
        }

        /// <summary>
        /// The message Guid is stored both as RxId and as the header MessageId. The test and
        /// authenticate indicators are always reset to false, overriding any earlier setting.
        /// </summary>
        public void SetTransactionData(string To, string From, Guid MessageID, string RelatedMessageID)
        {
            this.RxId = MessageID;
            this.Header.To = To;
            this.Header.From = From;
            this.Header.MessageId = MessageID;
            this.Header.RelatesToMessageId = RelatedMessageID;
            this.Header.TestMessageInd = false;
            this.Header.AuthenticateInd = false;
        }

        /// <summary>
        /// Copies the three identifiers as given; a null argument replaces the empty default set by
        /// the constructor.
        /// </summary>
        public void SetIds(string EntepriseID, string PracticeID, string UserID)
        {
            this.EnterpriseId = EntepriseID;
            this.PracticeId = PracticeID;
            this.UserId = UserID;
        }
    }
}
