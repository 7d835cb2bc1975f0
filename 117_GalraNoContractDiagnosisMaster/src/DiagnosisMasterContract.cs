using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Runtime.Serialization;
using System.Reflection;
using GalraNo.iFX.Contract;
using GalraNo.iFX.Contract.Security;
using GalraNo.iFX.Data;
using GalraNo.iFX.Data.Entity;

namespace GalraNo.Contract.DiagnosisMaster
{
    /// <summary>
    /// The contract name and namespace are part of the wire format; changing them breaks clients
    /// that still use the old names.
    /// </summary>
    [DataContract(Name="DiagnosisMaster", Namespace="GalraNo.Contract.DiagnosisMaster")]
    public class DiagnosisMaster : IExtensibleDataObject
    {
        /// <summary>
        /// Gets or sets the extension data for serialization
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// Kept so the copy constructor can chain to it and callers can fill properties one by one.
        /// </summary>
        public DiagnosisMaster()
		{
        }

        public DiagnosisMaster(DiagnosisMaster value) : this()
        {
            // Copies every public and non-public instance field and property from value by
            // reflection, so members added later are picked up without editing this constructor. A
            // null value throws before any member is read.
            MemberInfo[] fieldMembers = value.GetType().FindMembers(MemberTypes.Field | MemberTypes.Property, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, new MemberFilter((info, criteria) =>
            {
                // Accepts every member; filtering is done only through the binding flags above.
                return true;
            }), null);
            foreach (MemberInfo info in fieldMembers)
            {
                // Other member kinds cannot occur here because the member types are limited to
                // fields and properties.
                switch (info.MemberType)
                {
                    case MemberTypes.Field:
                        (info as FieldInfo).SetValue(this, (info as FieldInfo).GetValue(value));
                        break;
                    // Static members are included in the binding flags, so static fields and
                    // properties are copied onto themselves as well.
                    case MemberTypes.Property:
                        // Auto-properties are copied both as properties and through their
                        // compiler-generated backing fields; the two writes set the same value, so
                        // the result is unchanged.
                        var prop = (info as PropertyInfo);
                        // Throws for a property without a setter or for an indexed property, since
                        // no index arguments are passed.
                        prop.SetValue(this, prop.GetValue(value, null), null);
                        break;
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the DiagnosisMaster class.
        /// </summary>
        /// <param name="icdCodeId">Value for the icdCodeId property</param>
        /// <param name="diagnosisCodeId">Value for the diagnosisCodeId property</param>
        /// <param name="description">Value for the description property</param>
        /// <param name="userDescription">Value for the userDescription property</param>
        /// <param name="riskAdjustCodeIndicator">Value for the riskAdjustCodeIndicator property</param>
        public DiagnosisMaster(
            string icdCodeId,
            string diagnosisCodeId,
            string description,
            string userDescription,
            string riskAdjustCodeIndicator)
        {
            // Only these five values are set; Icd, Term, the dates, Rank and GroupId keep their
            // defaults, for example Rank 0 and DateTime.MinValue.
            this.IcdCodeId = icdCodeId;
            this.DiagnosisCodeId = diagnosisCodeId;
            this.Description = description;
            this.UserDescription = userDescription;
            this.RiskAdjustCodeIndicator = riskAdjustCodeIndicator;
        }

        /// <summary>
        /// Gets or sets the value of the icd_code_id field
        /// </summary>
        [Column("icd9cm_code_id")]
        [DataMember()]
        public string IcdCodeId { get; set; }

        /// <summary>
        /// Gets or sets the value of the code field
        /// </summary>
        [Column("diagnosis_code_id")]
        [DataMember()]
        public string DiagnosisCodeId { get; set; }

        /// <summary>
        /// Gets or sets the value of the _description field
        /// </summary>
        [Column("description")]
        [DataMember()]
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the value of the _user_description field
        /// </summary>
        [Column("user_description")]
        [DataMember()]
        public string UserDescription { get; set; }

        /// <summary>
        /// Gets or sets the value of the _risk_adjust_code_ind field
        /// </summary>
        [Column("risk_adjust_code_ind")]
        [DataMember()]
        public string RiskAdjustCodeIndicator { get; set; }

        /// <summary>
        /// Gets or sets the value of the ICD field
        /// </summary>
        [Column("ICD")]
        [DataMember()]
        public string Icd { get; set; }

        /// <summary>
        /// Gets or sets the value of the term field
        /// </summary>
        [Column("term")]
        [DataMember()]
        public string Term { get; set; }

        /// <summary>
        /// Gets or sets the _effective_date field.
        /// </summary>
        [DataMember]
        [Column("eff_date")]
        public string EffectiveDateString { get; set; }

        /// <summary>
        /// Gets or sets the _expiration_date field.
        /// </summary>
        [DataMember]
        [Column("exp_date")]
        public string ExpirationDateString { get; set; }

        /// <summary>
        /// Gets or sets the Rank.
        /// </summary>
        [DataMember]
        [Column("Rank")]
        public int Rank { get; set; }
        /// <summary>
        /// Gets or sets the _effective_date field.
        /// </summary>
        [DataMember]
        public DateTime EffectiveDate { get; set; }

        /// <summary>
        /// Gets or sets the _expiration_date field.
        /// </summary>
        [DataMember]
        public DateTime ExpirationDate { get; set; }
        /// <summary>
        /// Gets or sets the Group Id of diagnosis
        /// </summary>
        [DataMember]
        public Guid GroupId { get; set; }
    }

#region Derived Classes

    /// <summary>
    /// Members without a Column attribute are not bound to a database column by name.
    /// </summary>
    [DataContract(Name = "DiagnosisFavorite", Namespace = "GalraNo.Contract.DiagnosisMaster")]
    public class DiagnosisFavorite : IExtensibleDataObject
    {
        /// <summary>
        /// Gets or sets the extension data for serialization
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// Gets or sets the _diagFavoriteId field.
        /// </summary>
        [DataMember]
        [Column("diag_favorite_id")]
        public global::System.Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the _favoriteName field.
        /// </summary>
        [DataMember]
        [Column("diag_favorite_name")]
        public string DiagnosisFavoriteName { get; set; }

        /// <summary>
        /// Gets or sets the _seq_no field.
        /// </summary>
        [DataMember]
        [Column("seq_no")]
        public string SeqNo { get; set; }
    }

    /// <summary>
    /// SeqNo is a string, so sorting on it orders text, not numbers: "10" comes before "2".
    /// </summary>
    [DataContract(Name = "DiagnosisCategory", Namespace = "GalraNo.Contract.DiagnosisMaster")]
    public class DiagnosisCategory : IExtensibleDataObject
    {
        /// <summary>
        /// Gets or sets the extension data for serialization
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// Gets or sets the _diagCategoryId field.
        /// </summary>
        [DataMember]
        [Column("icd_category_id")]
        public global::System.Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the DiagnosisCategoryDescription field.
        /// </summary>
        [DataMember]
        [Column("description")]
        public string DiagnosisCategoryDescription { get; set; }

        /// <summary>
        /// Gets or sets the _seq_no field.
        /// </summary>
        [DataMember]
        [Column("seq_no")]
        public string SeqNo { get; set; }
    }

#endregion

    /// <summary>
    /// ExtensionData keeps members this version does not know, so a round trip through an older
    /// client does not drop them.
    /// </summary>
    [DataContract(Name = "DiagnosisGroups", Namespace = "GalraNo.Contract.DiagnosisMaster")]
    public class DiagnosisGroups : IExtensibleDataObject
    {
        /// <summary>
        /// The collection fields are left null unless the service fills them; a caller must check
        /// for null before enumerating.
        /// </summary>
        [DataMember()]
        public IEnumerable<DiagnosisMaster> PatientDiagnoses;

        [DataMember()]
        public IEnumerable<DiagnosisMaster> ChronicDiagnoses;

        [DataMember()]
        public IEnumerable<DiagnosisMaster> FavoriteDiagnoses;

        [DataMember()]
        public IEnumerable<DiagnosisMaster> CategoryDiagnoses;

        /// <summary>
        /// Favorites and Categories hold the headers, while FavoriteDiagnoses and CategoryDiagnoses
        /// hold the diagnosis rows.
        /// </summary>
        [DataMember()]
        public IEnumerable<DiagnosisFavorite> Favorites;

        [DataMember()]
        public IEnumerable<DiagnosisCategory> Categories;

        /// <summary>
        /// Gets or sets the extension data for serialization
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }
    }

    /// <summary>
    /// Defines operations to access the DiagnosisMaster.
    /// </summary>
    [ServiceContract(Namespace = "http://www.galrano.com")]
    public interface IDiagnosisMasterManager : IService
    {
        /// <summary>
        /// Searchs for the diagnosis list based on the search phrase 
        /// </summary>
        [OperationContract()]
        IEnumerable<DiagnosisMaster> Search(string searchPhrase, bool startWith);
    }
}
