/*
 * Carries one drug-condition contraindication record as a WCF data contract. Each column-backed
 * property has both a Column name from the data entity layer and a DataMember, so it is mapped and
 * serialized. ExtensionData keeps members sent by a sender that this type does not declare, so
 * they survive a round trip. The copy constructor runs the empty constructor first, which sets
 * nothing. It then fills every member from the source through reflection, so the new object's
 * values all come from the source.
 */
using System;
using System.Runtime.Serialization;
using GalraNo.iFX.Data.Entity;

namespace GalraNo.Contract.DrugUtilizationReview
{
    #region Contraindication
    [DataContract(Name = "Contraindication", Namespace = "GalraNo.Contract.DrugUtilizationReview")]
    public class Contraindication : IExtensibleDataObject
    {

        #region IExtensibleDataObject Members

        public ExtensionDataObject ExtensionData { get; set; }

        #endregion

        public Contraindication() { }

        /// <summary>
        /// Clone Constructor
        /// </summary>
        /// <param name="contraindication"></param>
        public Contraindication(Contraindication contraindication) : this()
        {
            // The match-all filter passes every field and property, public or not, instance or
            // static. Fields include the compiler-made backing fields of the auto-properties, so
            // each value is written twice: once through the field and once through its property.
            // The copy is shallow, so strings and ExtensionData end up shared with the source. A
            // null argument fails here on GetType().
            foreach (System.Reflection.MemberInfo member in contraindication.GetType().FindMembers(System.Reflection.MemberTypes.Field | System.Reflection.MemberTypes.Property, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, delegate(System.Reflection.MemberInfo info, Object criteria) { return true; }, null))
            {
                switch (member.MemberType)
                {
                    case System.Reflection.MemberTypes.Field:
                        ((System.Reflection.FieldInfo)member).SetValue(this, ((System.Reflection.FieldInfo)member).GetValue(contraindication));
                        break;
                    case System.Reflection.MemberTypes.Property:
                        System.Reflection.PropertyInfo pi = ((System.Reflection.PropertyInfo)member);
                        // Every property found must have a setter or SetValue throws; each one
                        // declared here does.
                        pi.SetValue(this, pi.GetValue(contraindication, null), null);
                        break;
                }
            }
        }

        [Column("ddxcn")]
        [DataMember()]
        public int DDXCN { get; set; }

        [Column("dxid")]
        [DataMember()]
        public int DXID { get; set; }

        [Column("ddxcn_sl")]
        [DataMember()]
        public int SeverityLevel { get; set; }

        [Column("fml_nav_code")]
        [DataMember()]
        public int NavCode { get; set; }

        [Column("dxid_desc56")]
        [DataMember()]
        public String Description { get; set; }

        [Column("generic_name")]
        [DataMember()]
        public String GenericName { get; set; }

        [Column("brand_name")]
        [DataMember()]
        public String BrandName { get; set; }

        [Column("generic_indicator")]
        [DataMember()]
        public String IsGenericOK { get; set; }

        [Column("selected_generic_ind")]
        [DataMember()]
        public Boolean SelectedGeneric { get; set; }

        [Column("search_icd9m")]
        [DataMember()]
        public String SearchICD9M { get; set; }

        /// <summary>
        /// EndDate is a non-nullable DateTime, so an unset value reads as DateTime.MinValue rather
        /// than null.
        /// </summary>
        [Column("end_date")]
        [DataMember()]
        public DateTime EndDate { get; set; }

        /// <summary>
        /// Warning and Display carry only a DataMember and no Column name, unlike the members
        /// around them.
        /// </summary>
        [DataMember()]
        public String Warning { get; set; }

        [DataMember()]
        public Boolean Display { get; set; }

        [Column("practice_id")]
        [DataMember()]
        public String PracticeId { get; set; }

        [Column("search_icd_cd")]
        [DataMember()]
        public String icd_code { get; set; }

    }
    #endregion
}
