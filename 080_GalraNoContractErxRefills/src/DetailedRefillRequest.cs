/*
 * Gathers the display fields for one refill request into a flat serialized record: medication,
 * dosing, patient, prescriber, supervisor and pharmacy details plus identifiers. Unlike the other
 * contract types it has no constructor and no ExtensionData. Unset strings are therefore null and
 * unset dates are DateTime.MinValue, and members added by a newer sender are dropped on
 * deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace GalraNo.Contract.ErxRefills
{
    [DataContract(Name = "DetailedRefillRequest", Namespace = "GalraNo.Contract.ErxRefills")]
    public class DetailedRefillRequest
    {
        #region Properties

        [DataMember]
        public string MedicationName { get; set; }

        [DataMember]
        public string Sig { get; set; }

        [DataMember]
        public string Strength { get; set; }

        [DataMember]
        public string Units { get; set; }

        [DataMember]
        public string DosageForm { get; set; }

        /// <summary>
        /// Quantity, DaysSupply and Refills are strings here, while RefillRequest and
        /// ApprovedRefillRequest hold counts as int, so moving values between them needs parsing.
        /// </summary>
        [DataMember]
        public string Quantity { get; set; }

        [DataMember]
        public string DaysSupply { get; set; }

        [DataMember]
        public string Refills { get; set; }

        [DataMember]
        public string NdcId { get; set; }

        /// <summary>
        /// LastFillDate and WrittenDate are not nullable, so a missing date can't be told apart
        /// from one set to DateTime.MinValue.
        /// </summary>
        [DataMember]
        public DateTime LastFillDate { get; set; }

        [DataMember]
        public DateTime WrittenDate { get; set; }

        [DataMember]
        public bool Substitution { get; set; }

        [DataMember]
        public string Note { get; set; }

        [DataMember]
        public string PatientName { get; set; }

        [DataMember]
        public string Address { get; set; }

        [DataMember]
        public string PhoneNumber { get; set; }

        /// <summary>
        /// Date of birth is kept as text rather than DateTime, so its format is whatever the
        /// producer writes.
        /// </summary>
        [DataMember]
        public string DateofBirth { get; set; }

        [DataMember]
        public string ProviderName { get; set; }

        [DataMember]
        public string ProviderContactNumber { get; set; }

        [DataMember]
        public string ProviderClinicName { get; set; }

        [DataMember]
        public string ProviderSpecialty { get; set; }

        [DataMember]
        public string PrescriberAgentName { get; set; }

        [DataMember]
        public string PharmacyName { get; set; }

        [DataMember]
        public string PharmacyAddress { get; set; }

        [DataMember]
        public string PharmacyContactNumber { get; set; }

        [DataMember]
        public string SupervisorName { get; set; }

        [DataMember]
        public string SupervisorContactNumber { get; set; }

        [DataMember]
        public string SupervisorClinicName { get; set; }

        [DataMember]
        public string SupervisorSpecialty { get; set; }

        [DataMember]
        public Guid OrderId { get; set; }

        [DataMember]
        public string RxReferenceNumber { get; set; }

        [DataMember]
        public Guid MessageId { get; set; }

        #endregion
    }
}
