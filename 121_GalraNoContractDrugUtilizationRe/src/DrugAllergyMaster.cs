/*
 * Carries one allergy row as a WCF data contract. The row holds ingredient sequence numbers,
 * allergy group and cross-sensitivity codes, a description, a resolution date, an intolerance
 * indicator and reactions. Each property pairs a Column name from the data entity layer with a
 * DataMember. The copy constructor duplicates a source instance by reflection, fields first and
 * then properties, leaving strings and ExtensionData shared with the source.
 */
using System;
using System.Runtime.Serialization;
using GalraNo.iFX.Data.Entity;
using System.Reflection;

namespace GalraNo.Contract.DrugUtilizationReview
{
    #region DrugAllergyMaster
    [DataContract(Name = "DrugAllergyMaster", Namespace = "GalraNo.Contract.DrugUtilizationReview")]
    public class DrugAllergyMaster : IExtensibleDataObject
    {
        #region IExtensibleDataObject Members

        public ExtensionDataObject ExtensionData { get; set; }

        #endregion

        public DrugAllergyMaster() { }

        /// <summary>
        /// Clone Constructor
        /// </summary>
        /// <param name="durAllergyMaster">DrugAllergyMaster object</param>
        public DrugAllergyMaster(DrugAllergyMaster durAllergyMaster)
            : this()
        {
            // The match-all filter passes every field and property, including non-public
            // auto-property backing fields, so each value is copied twice. A null source throws at
            // GetType().
            foreach (MemberInfo member in durAllergyMaster.GetType().FindMembers(MemberTypes.Field | MemberTypes.Property, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, delegate(MemberInfo info, Object criteria) { return true; }, null))
            {
                switch (member.MemberType)
                {
                    case MemberTypes.Field:
                        ((FieldInfo)member).SetValue(this, ((FieldInfo)member).GetValue(durAllergyMaster));
                        break;
                    case MemberTypes.Property:
                        PropertyInfo pi = ((PropertyInfo)member);
                        pi.SetValue(this, pi.GetValue(durAllergyMaster, null), null);
                        break;
                }
            }
        }

        [Column("allergy_id")]
        [DataMember()]
        public String AllergyId { get; set; }

        [Column("hic_seqn")]
        [DataMember()]
        public int HicSeqn { get; set; }

        [Column("hicl_seqno")]
        [DataMember()]
        public int HiclSeqno { get; set; }

        [Column("hic_root")]
        [DataMember()]
        public int HicRoot { get; set; }

        /// <summary>
        /// Property names differ from column names here, for example dam_agcsp becomes AllergyGroup
        /// and dam_agccs becomes CrossSensitivity. Lookups by column and by contract member
        /// therefore use different strings.
        /// </summary>
        [Column("dam_agcsp")]
        [DataMember()]
        public int AllergyGroup { get; set; }

        [Column("dam_agccs")]
        [DataMember()]
        public int CrossSensitivity { get; set; }

        [Column("description")]
        [DataMember()]
        public String Description { get; set; }

        /// <summary>
        /// DateResolved is non-nullable, so an unset value reads as DateTime.MinValue.
        /// </summary>
        [Column("date_resolved")]
        [DataMember()]
        public DateTime DateResolved { get; set; }

        /// <summary>
        /// Intolerance is held as a string, not a Boolean, so its value is whatever text was
        /// stored.
        /// </summary>
        [Column("intolerance_ind")]
        [DataMember()]
        public String Intolerance { get; set; }

        /// <summary>
        /// reactions keeps its lower-case name, which also becomes its contract member name.
        /// </summary>
        [Column("rxn_desc")]
        [DataMember()]
        public String reactions { get; set; }

        [Column("practice_id")]
        [DataMember()]
        public String PracticeId { get; set; }

    }
    #endregion
}
