using System;
using System.Collections.Generic;
using System.Linq;
using GalraNo.GaldaRel.Data;
using GalraNo.iFX.Data.Entity;

namespace GalraNo.GaldaRel.Communications
{
    /// <summary>Kinds of portal item that routing rules send to users (portal_category.category_type).</summary>
    public enum MessageCategories
    {
        Prescription
    }

    /// <summary>A routing rule of a portal practice: the items of one category go to a principal.</summary>
    public class UserRoutingRule
    {
        [Column("rule_name")] public string Name { get; set; }
        [Column("category_id")] public string CategoryId { get; set; }
    }

    /// <summary>
    /// The rules of a portal practice that route items of one kind to a user: those whose principal
    /// is the user or a task or security group the user belongs to.
    /// </summary>
    public class UserRoutingRulesCollection : IDisposable
    {
        private readonly List<UserRoutingRule> rules;

        public UserRoutingRulesCollection(ClientDatabaseConnection db, string userId, string practiceId, MessageCategories category)
        {
            UserId = userId;
            rules = db.Load<UserRoutingRule>("SELECT rr.rule_name, rr.category_id"
                + " FROM portal_routing_rule rr JOIN portal_category c ON c.category_id = rr.category_id"
                + " WHERE rr.portal_practice_id = @practice AND c.category_type = @type AND " + Principal.Is("rr.principal_type", "rr.principal_id")
                + " ORDER BY rr.rule_name",
                "@practice", practiceId, "@type", category.ToString(), "@principal_user", userId);
        }

        /// <summary>The user the rules route to.</summary>
        public string UserId { get; private set; }

        /// <summary>The first rule routing items of the category to the user, or null.</summary>
        public UserRoutingRule ForCategory(string categoryId)
        {
            return rules.FirstOrDefault(r => string.Equals(r.CategoryId, categoryId, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Holds nothing to release.</summary>
        public void Dispose()
        {
        }
    }
}
