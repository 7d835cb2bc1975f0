using System;
using GalraNo.Data;
using GalraNo.GaldaRel.Data;

namespace GalraNo.GaldaRel.Practice
{
    /// <summary>
    /// An EHR practice as the portal knows it. Id is the portal's own id of the practice (its
    /// routing rules, categories and renewal requests are kept under it); it is null, and
    /// IsEnabled false, for a practice not enrolled in the portal, which has none of them.
    /// </summary>
    public class GaldaRelPractice : IDisposable
    {
        public GaldaRelPractice()
        {
        }

        public GaldaRelPractice(ClientDatabaseConnection db, string practiceId)
        {
            PracticeId = practiceId;
            using (var table = new SmartDataTable("SELECT portal_practice_id, enterprise_id, enabled_ind FROM portal_practice WHERE practice_id = @practice",
                db.Client, new SmartParam("@practice", practiceId)))
            {
                if (table.Count > 0)
                {
                    Id = table[0]["portal_practice_id"].GetString();
                    EnterpriseId = table[0]["enterprise_id"].GetString();
                    IsEnabled = table[0]["enabled_ind"].GetBooleanSafe();
                }
            }
        }

        public string Id { get; private set; }
        public string EnterpriseId { get; set; }
        public string PracticeId { get; set; }
        public bool IsEnabled { get; private set; }

        /// <summary>Holds nothing to release.</summary>
        public void Dispose()
        {
        }
    }

    public class GaldaRelEnterprise
    {
        public string EMRId { get; set; }
    }

    public class GaldaRelProvider
    {
        public string ProviderID { get; set; }
    }

    public class GaldaRelLocation
    {
        public string LocationID { get; set; }
    }
}
