/*
 * Checks two audit extension methods on a plain object: ToDataTrail lists only the fields that
 * OmitType.AllergyTrail leaves in, and CompareTo reports the values that changed.
 */
using System;
using System.Linq;
using GalraNo.Audit.Client;
using Xunit;

namespace GalraNo.Tests.Server
{
    public class DataTrailTests
    {
        public class Item
        {
            public Guid UniqueId { get; set; }
            public string Description { get; set; }
            public string LocationName { get; set; }
            public int Severity { get; set; }
        }

        [Fact]
        public void TrailsLeaveOutWhatTheOmissionNamesAndCompareSkipsClearedValues()
        {
            var before = new Item { UniqueId = Guid.NewGuid(), Description = "Peanuts", LocationName = "Clinic" };
            var after = new Item { UniqueId = before.UniqueId, Description = "Peanut oil", LocationName = string.Empty, Severity = 2 };

            // Of the four properties, only Description and LocationName appear in the trail.
            Assert.Equal(new[] { "Description", "LocationName" }, before.ToDataTrail(OmitType.AllergyTrail).Select(t => t.Field));
            // LocationName going from Clinic to empty is not reported, while Severity going from 0
            // to 2 is.
            Assert.Equal(new[] { "Description:Peanuts>Peanut oil", "Severity:0>2" },
                before.CompareTo(after).Select(t => t.Field + ":" + t.OldValue + ">" + t.NewValue));
        }
    }
}
