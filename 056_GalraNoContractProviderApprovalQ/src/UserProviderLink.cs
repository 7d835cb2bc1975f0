using System;

namespace GalraNo.Contract.ProviderApprovalQueue
{
    /// <summary>
    /// The provider the signed-in user is linked to in the current practice, with the link's dates and
    /// relationship; the queue engines build it from the cached provider lists to decide access.
    /// </summary>
    public class UserProviderLink
    {
        public Guid ProviderId { get; set; }

        public string LastName { get; set; }

        public string FirstName { get; set; }

        public string MiddleName { get; set; }

        public string Degree { get; set; }

        public bool DeleteInd { get; set; }

        /// <summary>DateTime.MinValue when the link has no start date.</summary>
        public DateTime EffectiveDate { get; set; }

        /// <summary>DateTime.MinValue when the link has no end date.</summary>
        public DateTime EndDate { get; set; }

        public int UserId { get; set; }

        /// <summary>Empty when the link has no relationship row.</summary>
        public string RelationshipDesc { get; set; }
    }
}
