using System.Runtime.Serialization;
using GalraNo.iFX.Cache;

namespace GalraNo.DataAccess.PersonAccessibility
{
    /// <summary>
    /// What a person search may show the searching user (see IPersonRules.GetRules). The limits apply
    /// to the person's patient charts the practice reaches; a person with none is found across the
    /// enterprise (so that a chart can be added for them).
    /// </summary>
    [DataContract(Name = "Rules", Namespace = "GalraNo.DataAccess.PersonAccessibility")]
    public class Rules
    {
        [DataMember]
        public string EnterpriseId { get; set; }

        [DataMember]
        public string PracticeId { get; set; }

        /// <summary>The searching user, whose include/exclude flags on patients apply.</summary>
        [DataMember]
        public int UserId { get; set; }

        /// <summary>A patient with a higher privacy level is left out.</summary>
        [DataMember]
        public int PrivacyLevel { get; set; }

        /// <summary>How the user's include/exclude flags narrow the patients found.</summary>
        [DataMember]
        public PatientShareType ShareType { get; set; }

        /// <summary>True when another practice's chart of an enterprise-chart person counts as reached.</summary>
        [DataMember]
        public bool EnterpriseCharts { get; set; }
    }
}
