/*
 * Carries one drug interaction record as a WCF data contract. The record holds the interaction
 * code and description, significance level, monograph id, title and text, clinical effect, a
 * medication name with its sequence number, a stop date and a practice id. The copy constructor
 * clones an instance by reflection in two passes, fields then properties, sharing reference values
 * with the source.
 */
using System;
using System.Runtime.Serialization;
using GalraNo.iFX.Data.Entity;

namespace GalraNo.Contract.DrugUtilizationReview
{
    #region DrugInteraction

    [DataContract(Name = "DrugInteraction", Namespace = "GalraNo.Contract.DrugUtilizationReview")]
    public class DrugInteraction : IExtensibleDataObject
    {
        #region IExtensibleDataObject Members

        public ExtensionDataObject ExtensionData { get; set; }

        #endregion

        public DrugInteraction() { }

        /// <summary>
        /// Clone Constructor
        /// </summary>
        /// <param name="interaction">DrugInteraction Object</param>
        public DrugInteraction(DrugInteraction interaction)
            : this()
        {
            // Because backing fields and their auto-properties both match, each value is set
            // twice. A null argument throws at GetType().
            foreach (System.Reflection.MemberInfo member in interaction.GetType().FindMembers(System.Reflection.MemberTypes.Field | System.Reflection.MemberTypes.Property, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, delegate(System.Reflection.MemberInfo info, Object criteria) { return true; }, null))
            {
                switch (member.MemberType)
                {
                    case System.Reflection.MemberTypes.Field:
                        ((System.Reflection.FieldInfo)member).SetValue(this, ((System.Reflection.FieldInfo)member).GetValue(interaction));
                        break;
                    case System.Reflection.MemberTypes.Property:
                        System.Reflection.PropertyInfo pi = ((System.Reflection.PropertyInfo)member);
                        pi.SetValue(this, pi.GetValue(interaction, null), null);
                        break;
                }
            }
        }

        [Column("di_code")]
        [DataMember()]
        public int DrugInteractionCode { get; set; }

        [Column("di_desc")]
        [DataMember()]
        public String Description { get; set; }

        /// <summary>
        /// Level comes from column sig_lvl, and no range is enforced in this class.
        /// </summary>
        [Column("sig_lvl")]
        [DataMember()]
        public int Level { get; set; }

        [Column("mono_id")]
        [DataMember()]
        public int MonoId { get; set; }

        /// <summary>
        /// MonographTitle and Monograph carry only a DataMember and no Column name, unlike the
        /// neighbouring members.
        /// </summary>
        [DataMember()]
        public String MonographTitle { get; set; }

        [DataMember()]
        public String Monograph { get; set; }

        [Column("clinical_effect")]
        [DataMember()]
        public String ClinicalEffect { get; set; }

        [Column("medication_name")]
        [DataMember()]
        public String MedicationName { get; set; }

        [Column("gcn_seqno")]
        [DataMember()]
        public int GCNSeqNo { get; set; }

        /// <summary>
        /// DateStopped is non-nullable, so an unset value reads as DateTime.MinValue.
        /// </summary>
        [Column("date_stopped")]
        [DataMember()]
        public DateTime DateStopped { get; set; }

        [Column("practice_id")]
        [DataMember()]
        public String PracticeId { get; set; }

    }
    #endregion
}
