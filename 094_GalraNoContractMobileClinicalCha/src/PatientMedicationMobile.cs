/*
 * Extends the shared PatientMedication contract with encounter, dosing, pediatric weight and
 * prescribing details for mobile clients. The default constructor sets DiagnosisDescription,
 * DosingInformation and DosageUnits to empty strings. The copy constructor first runs it, then
 * uses reflection to copy each field and property reported on the source's runtime type, so
 * inherited public properties are carried over too.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;
using GalraNo.Contract.ClinicalChart;

namespace GalraNo.Contract.Mobile.ClinicalChart
{
    /// <summary>
    /// Patient Medication Mobile Class
    /// </summary>
    [DataContract(Name = "PatientMedicationMobile", Namespace = GalraNo.iFX.Contract.Constant.DefaultNamespace + "Mobile.ClinicalChart")]
    public class PatientMedicationMobile : PatientMedication
    {
        /// <summary>
        /// Encounter Date/Time
        /// </summary>
        [DataMember]
        public DateTime EncounterDateTime { get; set; }

        /// <summary>
        /// Encounter Time Zone Offset
        /// </summary>
        [DataMember]
        public int EncounterTimeZone { get; set; }

        /// <summary>
        /// IsReadOnly
        /// </summary>
        [DataMember]
        public bool IsReadOnly { get; set; }

        [DataMember]
        public int Duration { get; set; }

        [DataMember]
        public string DiagnosisDescription { get; set; }

        [DataMember]
        public bool MarkedAsIneffective { get; set; }

        [DataMember]
        public string DosingInformation { get; set; }

        [DataMember]
        public bool IsPediatricPatient { get; set; }

        [DataMember]
        public double PatientWeight { get; set; }

        [DataMember]
        public GalraNo.Contract.PatientVitalSigns.WeightUnits PatientWeightUnits { get; set; }

        [DataMember]
        public double Dosage { get; set; }

        [DataMember]
        public string DosageUnits { get; set; }

        [DataMember]
        public string DeaId { get; set; }

        [DataMember]
        public bool isRenewAddRequest { get; set; }

        [DataMember]
        public bool IsControlledSubstance { get; set; }

        /// <summary>
        /// Default Constructor
        /// </summary>
        public PatientMedicationMobile()
        {
            // Starting these strings as empty rather than null means a new instance serializes
            // them as empty text; the copy constructor runs this first and then overwrites them
            // from the source.
            DiagnosisDescription = string.Empty;

            DosingInformation = string.Empty;

            DosageUnits = string.Empty;
        }

        /// <summary>  
        /// Copy Constructor
        /// </summary>
        /// <param name="source"></param>
        public PatientMedicationMobile(PatientMedicationMobile source)
            : this()
        {
            //  Copying the properties 

            foreach (MemberInfo minfo in source.GetType().FindMembers(MemberTypes.Field | MemberTypes.Property, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static, (info, criteria) => true, null))
            {
                // Fields and properties take separate branches because FieldInfo and PropertyInfo
                // expose different GetValue and SetValue signatures.
                switch (minfo.MemberType)
                {
                    case MemberTypes.Field:
                        ((FieldInfo)minfo).SetValue(this, ((FieldInfo)minfo).GetValue(source));
                        break;
                    case MemberTypes.Property:
                        // Each property value is read from the source and written to this instance
                        // through its accessors, so for example a Dosage of 2.5 on the source
                        // becomes 2.5 here.
                        PropertyInfo pinfo = ((PropertyInfo)minfo);
                        pinfo.SetValue(this, pinfo.GetValue(source, null), null);
                        break;
                    default:
                        break;
                }
            }
        }

        [DataMember]
        public string DosageFormUnitsLow { get; set; }
    }
}
