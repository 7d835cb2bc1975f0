using System.Xml.Linq;
using GalraNo.Engine.Erx.SureScripts;
using GalraNo.Erx;
using GalraNo.Erx.Data;
using Xunit;

namespace GalraNo.Tests.Erx
{
    /// <summary>The rules the refill answers rest on: which message format, and how a request is read and a denial written.</summary>
    public class ErxRulesTests
    {
        /// <summary>Databases from 5.8 use SCRIPT 10.6, 5.7 ones 8.1E, older ones 4.20.</summary>
        [Fact]
        public void FormatFollowsTheDatabaseVersion()
        {
            Assert.Equal(Version._10_6, VersionHelper.ConvertToVersion("5.8.0.0"));
            Assert.Equal(Version._10_6, VersionHelper.ConvertToVersion("5.8"));
            Assert.Equal(Version._8_1E, VersionHelper.ConvertToVersion("5.7.3"));
            Assert.Equal(Version._4_20, VersionHelper.ConvertToVersion("5.6.1.0"));
        }

        /// <summary>A message time keeps its tenths digit, also when the milliseconds are under 100.</summary>
        [Fact]
        public void SentTimeKeepsItsTenthsDigit()
        {
            Assert.Equal("2024-03-20T10:00:05.0Z", GalraNo.Engine.Erx.SureScripts._8_1E.Utility.ToSSDateTime(new System.DateTime(2024, 3, 20, 10, 0, 5, 40)));
            Assert.Equal("2024-03-20T10:00:05.2Z", GalraNo.Engine.Erx.SureScripts._8_1E.Utility.ToSSDateTime(new System.DateTime(2024, 3, 20, 10, 0, 5, 250)));
        }

        /// <summary>
        /// Text that is no refill request reads as none; a denial with a new prescription to follow
        /// goes back to the pharmacy as DeniedNewPrescriptionToFollow, its note cut to 70 characters.
        /// </summary>
        [Fact]
        public void DenialWithNewPrescriptionToFollowIsWrittenBackToThePharmacy()
        {
            var reader = new RxRefillRequestReader(enumMessageSchema.Surescripts_V10_6);
            Assert.Null(reader.GetRxRefillRequestReader("not a message"));
            Assert.Null(reader.GetRxRefillRequestReader("<Message><Body><NewRx /></Body></Message>"));

            var response = new RxRefillResponse(reader.GetRxRefillRequestReader(ErxRows.Message("1")));
            response.ApprovalStatus.Response = enumSureScriptsRefillStatus.Denied;
            response.ApprovalStatus.DenyReason = enumSureScriptsDenyReason.DenyNewRxToFollow;
            response.ApprovalStatus.Note = new string('x', 80);
            XNamespace ns = "http://www.ncpdp.org/schema/SCRIPT";
            XElement message = XElement.Parse(new RxRefillResponseWriter(enumMessageSchema.Surescripts_V10_6).WriteXML(response));

            Assert.Equal("P " + ErxRows.Ncpdp, message.Element(ns + "Header").Element(ns + "To").Attribute("Qualifier").Value + " " + message.Element(ns + "Header").Element(ns + "To").Value);
            XElement answer = message.Element(ns + "Body").Element(ns + "RefillResponse").Element(ns + "Response").Element(ns + "DeniedNewPrescriptionToFollow");
            Assert.Equal(70, answer.Element(ns + "DenialReason").Value.Length);
        }
    }
}
