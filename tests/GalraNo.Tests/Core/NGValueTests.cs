/*
 * Checks NGValue's conversions. A date becomes yyyyMMdd with the time dropped, MinValue becomes
 * empty, a phone keeps only its digits, yyyyMMdd parses back to a date, and "1" converts to true.
 * DBNull gives null for a nullable int but makes GetInt32 throw.
 */
using System;
using GalraNo.Core;
using Xunit;

namespace GalraNo.Tests.Core
{
    /// <summary>The text forms the database stores and reads back.</summary>
    public class NGValueTests
    {
        [Fact]
        public void StoredFormsOfDatesPhonesAndFlags()
        {
            Assert.Equal("20210305", new NGValue(new DateTime(2021, 3, 5, 14, 0, 0)).GetNGDate());
            Assert.Equal(string.Empty, new NGValue(DateTime.MinValue).GetNGDate());
            Assert.Equal("5551234567", new NGValue("(555) 123-4567").GetNGPhone());
            Assert.Equal(new DateTime(2021, 3, 5), new NGValue("20210305").GetDateTime());
            Assert.True(new NGValue("1").ConvertTo<bool>());
            Assert.Null(new NGValue(DBNull.Value).ConvertTo<int?>());
            Assert.Throws<InvalidCastException>(() => new NGValue(DBNull.Value).GetInt32());
        }
    }
}
