/*
 * Fills a Word phone-call template for one encounter by mail merge and returns the result as .doc
 * bytes. PreparePhoneCallDocument picks the template, loads it with Aspose.Words and merges the
 * fixed tag list against values from GetPageTagValues. It then rewrites DATE and TIME fields
 * through UpdateDates and saves to memory. GetPageTagValues stores the encounter's time zone in a
 * thread-static field that UpdateDates reads, so the two must run in that order on the same
 * thread. GetServerDateTime localises times through a database helper for both of them.
 */
using Aspose.Words;
using Aspose.Words.Fields;
using GalraNo.Contract.ClinicalChart;
using GalraNo.Core;
using GalraNo.Data;
using GalraNo.iFX.Cache;
using GalraNo.iFX.Contract;
using GalraNo.iFX.Core;
using GalraNo.iFX.Formatter;
using GalraNo.Contract.Persons;
using RenvoVo.Server;
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text.RegularExpressions;

namespace GalraNo.Engine.Mobile.MobileNoteDocumentGenerator
{
    [ServiceContract(Namespace = "http://www.galrano.com")]
    public interface IMobileNoteDocumentGeneratorEngine : IService
    {
        [OperationContract]
        MemoryStream PreparePhoneCallDocument(string enterpriseId, string practiceId, Guid locationId, Guid providerId, Guid encounterId, string note, PatientEncounter encounter, ClinicalChart chart);
    }
    
    /// <summary>
    /// The service keeps no instance fields; all per-call data travels through arguments plus the
    /// thread-static time zone.
    /// </summary>
    [InProcServiceBehavior]
    [IxlaTra]
    public class MobileNoteDocumentGeneratorEngine : InProcServiceBase, IMobileNoteDocumentGeneratorEngine
    {
        /// <summary>
        /// A practice's custom template uses this name prefixed with its practiceId, e.g. practice
        /// "12" looks for "12PhoneCallTemplate.doc".
        /// </summary>
        static string phoneTemplateFileName = "PhoneCallTemplate.doc";

        /// <summary>
        /// The 39 merge field names, indices 0 to 38. Position is what links each name to its value
        /// in GetPageTagValues: values[i] fills m_documentTags[i], e.g. index 25 is
        /// EncounterNumber. Adding or reordering a tag means changing the matching index there.
        /// </summary>
        private static string[] m_documentTags = {
                                                    "Note",
                                                    "PracticeName",
                                                    "PracticeFullAddress",
                                                    "PracticeCityStateZip",
                                                    "PracticeAddress1",
                                                    "PracticeAddress2",
                                                    "PracticeCity",
                                                    "PracticeState",
                                                    "PracticeZip",
                                                    "PracticeVoice",
                                                    "PracticeVoiceUS",
                                                    "PracticeFax",
                                                    "PracticeFaxUS",

                                                    "LocationName",
                                                    "LocationFullAddress",
                                                    "LocationCityStateZip",
                                                    "LocationAddress1",
                                                    "LocationAddress2",
                                                    "LocationCity",
                                                    "LocationState",
                                                    "LocationZip",
                                                    "LocationVoice",
                                                    "LocationVoiceUS",
                                                    "LocationFax",
                                                    "LocationFaxUS",

                                                    "EncounterNumber",
                                                    "EncounterDate",
                                                    "EncounterTime",
                                                    "EncounterDateTime",

                                                    "ProviderFirstName",
                                                    "ProviderLastName",
                                                    "ProviderMiddleName",
                                                    "ProviderFullName",
                                                    "ProviderDegree",

                                                    "PatientFirstName",
                                                    "PatientLastName",
                                                    "PatientMiddleName",
                                                    "PatientFullName",
                                                    "MedicalRecordNumber"
                                                };

        /// <summary>
        /// Returns values aligned index for index with m_documentTags. SingleOrDefault gives null
        /// when nothing matches and throws when more than one item matches. When no provider
        /// matches, entries 29 to 33 stay null in the array.
        /// </summary>
        private static string[] GetPageTagValues(string enterpriseId, string practiceId, Guid locationId, Guid providerId, Guid encounterId, string note, PatientEncounter encounter, ClinicalChart chart)
        {
            Practice practice = ListCache.Lists.Practices.Where(p => practiceId == p.PracticeId).SingleOrDefault();
            Location location = ListCache.Lists.Locations.Where(ll => locationId == ll.LocationId).SingleOrDefault();
            // The patient row is chosen from the chart by practice, so a chart with two rows for
            // the same practice throws here.
            Patient patient = chart.Patients.Where(p => practiceId == p.PracticeId).SingleOrDefault();
            Provider provider = ListCache.Lists.Providers.Where(p => providerId == p.ProviderId).SingleOrDefault();
            // Kept in a per-thread static so UpdateDates, later on the same thread, can localise
            // DATE and TIME fields to the same zone without seeing a concurrent request's zone.
            tempTimeZone = encounter.EncounterTimestampTimeZone;

            // Only EncounterDateTime (index 28) is localised through the database; EncounterDate
            // and EncounterTime (26, 27) come from the raw timestamp without conversion.
            string encounterDateTimeZ = GetServerDateTime(encounter.EncounterTimestamp, encounter.EncounterTimestampTimeZone);

            string[] values = new string[m_documentTags.Length];

            // Null or empty strings become string.Empty here and in the same pattern below.
            values[ 0] = string.IsNullOrEmpty(note) ? string.Empty : note;
            values[ 1] = string.IsNullOrEmpty(practice.PracticeName) ? string.Empty : practice.PracticeName;
            // Combined values are built by Formatter from the raw parts, while the plain entries
            // keep each part as stored.
            values[ 2] = Formatter.ToFullAddress(practice.AddressLine1, practice.AddressLine2, practice.City, practice.State, practice.ZipCode);
            values[ 3] = Formatter.ToCityStateZip(practice.City, practice.State, practice.ZipCode);
            values[ 4] = string.IsNullOrEmpty(practice.AddressLine1) ? string.Empty : practice.AddressLine1;
            values[ 5] = string.IsNullOrEmpty(practice.AddressLine2) ? string.Empty : practice.AddressLine2;
            values[ 6] = string.IsNullOrEmpty(practice.City) ? string.Empty : practice.City;
            values[ 7] = string.IsNullOrEmpty(practice.State) ? string.Empty : practice.State;
            values[ 8] = string.IsNullOrEmpty(practice.ZipCode) ? string.Empty : practice.ZipCode;
            values[ 9] = string.IsNullOrEmpty(practice.PhoneNumber) ? string.Empty : practice.PhoneNumber;
            // The US variants pass the stored number through ToUSPhoneNumber; indices 9 and 11
            // keep the number exactly as stored.
            values[10] = Formatter.ToUSPhoneNumber(practice.PhoneNumber);
            values[11] = string.IsNullOrEmpty(practice.FaxNumber) ? string.Empty : practice.FaxNumber;
            values[12] = Formatter.ToUSPhoneNumber(practice.FaxNumber);

            values[13] = string.IsNullOrEmpty(location.LocationName) ? string.Empty : location.LocationName;
            values[14] = Formatter.ToFullAddress(location.AddressLine1, location.AddressLine2, location.City, location.State, location.ZipCode);
            values[15] = Formatter.ToCityStateZip(location.City, location.State, location.ZipCode);
            values[16] = string.IsNullOrEmpty(location.AddressLine1) ? string.Empty : location.AddressLine1;
            values[17] = string.IsNullOrEmpty(location.AddressLine2) ? string.Empty : location.AddressLine2;
            values[18] = string.IsNullOrEmpty(location.City) ? string.Empty : location.City;
            values[19] = string.IsNullOrEmpty(location.State) ? string.Empty : location.State;
            values[20] = string.IsNullOrEmpty(location.ZipCode) ? string.Empty : location.ZipCode;
            values[21] = string.IsNullOrEmpty(location.PhoneNumber) ? string.Empty : location.PhoneNumber;
            values[22] = Formatter.ToUSPhoneNumber(location.PhoneNumber);
            values[23] = string.IsNullOrEmpty(location.FaxNumber) ? string.Empty : location.FaxNumber;
            values[24] = Formatter.ToUSPhoneNumber(location.FaxNumber);

            values[25] = encounter.EncounterNumber.ToString();
            values[26] = encounter.EncounterTimestamp.Date.ToString("MM/dd/yyyy");
            // TimeOfDay.ToString() gives a TimeSpan text such as 14:05:00 for 2:05 PM, with
            // fractional seconds when present and no AM/PM.
            values[27] = encounter.EncounterTimestamp.TimeOfDay.ToString();
            values[28] = encounterDateTimeZ;

            if (provider != null)
            {
                values[29] = string.IsNullOrEmpty(provider.FirstName) ? string.Empty : provider.FirstName;
                values[30] = string.IsNullOrEmpty(provider.LastName) ? string.Empty : provider.LastName;
                values[31] = string.IsNullOrEmpty(provider.MiddleName) ? string.Empty : provider.MiddleName;
                // The degree follows a comma only when present, e.g. the formatted name then ",
                // MD"; with no degree, nothing is appended.
                values[32] = Formatter.ToFullName(provider.LastName, provider.FirstName, provider.MiddleName) + (!string.IsNullOrEmpty(provider.Degree) ? ", " + provider.Degree : string.Empty);
                values[33] = string.IsNullOrEmpty(provider.Degree) ? string.Empty : provider.Degree;
            }

            // Name parts come from chart.Person, while the record number comes from the
            // practice-matched patient row.
            values[34] = string.IsNullOrEmpty(chart.Person.FirstName) ? string.Empty : chart.Person.FirstName;
            values[35] = string.IsNullOrEmpty(chart.Person.LastName) ? string.Empty : chart.Person.LastName;
            values[36] = string.IsNullOrEmpty(chart.Person.MiddleName) ? string.Empty : chart.Person.MiddleName;
            values[37] = Formatter.ToFullName(chart.Person.LastName, chart.Person.FirstName, chart.Person.MiddleName);
            values[38] = string.IsNullOrEmpty(patient.MedRecNumber) ? string.Empty : patient.MedRecNumber;

            return values;
        }

        public MemoryStream PreparePhoneCallDocument(string enterpriseId, string practiceId, Guid locationId, Guid providerId, Guid encounterId, string note, PatientEncounter encounter, ClinicalChart chart)
        {
            // Both folders resolve against the application's base directory, not the process
            // working directory.
            string templateFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PhoneTemplate");
            string tempFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Temp");

            if (!Directory.Exists(templateFolder))
            {
                throw new ApplicationException(string.Format("The path where the phone call template should be located is missing {0}", templateFolder));
            }

            if (!Directory.Exists(tempFolder))
            {
                Directory.CreateDirectory(tempFolder);
            }

            // Check if specific practiceId has a custom template available that should be used instead of the default.
            string templateFileName = Path.Combine(templateFolder, phoneTemplateFileName);
            string customTemplateFileName = Path.Combine(templateFolder, practiceId + phoneTemplateFileName);
            // The custom path is built from the caller's practiceId, so it is accepted only if it
            // still resolves within the template folder and exists. Otherwise the default is used,
            // and only a missing default raises an error.
            if (IsInsideFolder(templateFolder, customTemplateFileName) && System.IO.File.Exists(customTemplateFileName))
            {
                templateFileName = customTemplateFileName;
            }
            else if(!System.IO.File.Exists(templateFileName))
            {
                throw new ApplicationException(string.Format("The template for the phone call document is missing {0}", templateFileName));
            }

            // The license file is read from the base directory on every call, before the template
            // is loaded.
            License license = new License();
            license.SetLicense(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Aspose.Words.lic"));

            LoadOptions lo = new LoadOptions();
            // Forces the template to be parsed as binary Word .doc.
            lo.LoadFormat = LoadFormat.Doc;

            Document document = new Document(templateFileName, lo);

            string[] fieldNames = document.MailMerge.GetFieldNames();
            string[] bookmarksNames = document.MailMerge.MappedDataFields;

            // Execute fills each merge field by name with the value at the same index as a single
            // record. Computing the values here also sets tempTimeZone before UpdateDates runs.
            document.MailMerge.Execute(m_documentTags, GetPageTagValues(enterpriseId, practiceId, locationId, providerId, encounterId, note, encounter, chart));

            // Must follow the merge on the same thread, because it reads the time zone set during
            // value building.
            UpdateDates(document);

            bookmarksNames = document.MailMerge.MappedDataFields;
            string fileName = Path.Combine(tempFolder, Guid.NewGuid().ToString());

            // The caller receives the new stream and owns it.
            MemoryStream output = new MemoryStream();
            document.Save(output, SaveFormat.Doc);
            return output;
        }

        /// <summary>
        /// Both paths are normalised with GetFullPath, and the base gets exactly one trailing
        /// separator. That way "C:\Tpl" does not match "C:\TplOther\x.doc" but does match
        /// "C:\Tpl\x.doc". The comparison ignores case.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            string basePath = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Each thread has its own copy, which is 0 on a thread where GetPageTagValues has not yet
        /// run.
        /// </summary>
        [ThreadStatic]
        private static int tempTimeZone;
        /// <summary>
        /// For each DATE or TIME field, reads its code up to the FieldSeparator, writes the localised
        /// time into the first run of its result and blanks the result's other runs up to the
        /// FieldEnd. A field with no result run keeps its result; nodes that are not runs are skipped.
        /// </summary>
        private static void UpdateDates(Document doc)
        {
            // The deep search collects every FieldStart in the document, including fields nested
            // inside others.
            NodeCollection coll_Field_ch = doc.GetChildNodes(NodeType.FieldStart, true);
            ArrayList removeList = new ArrayList();

            foreach (FieldStart start in coll_Field_ch)
            {
                // Fields of any other type keep their merged result untouched.
                if (start.FieldType == FieldType.FieldDate || start.FieldType == FieldType.FieldTime)
                {
                    Node currentNode = start;
                    string fieldCode = "";

                    //Добираем имя поля ("TIME"\"DATE")
                    while (currentNode.NodeType != NodeType.FieldSeparator && currentNode.NodeType != NodeType.FieldEnd)
                    {
                        if (currentNode.NodeType == NodeType.Run)
                            fieldCode += ((Run)currentNode).GetText();

                        currentNode = currentNode.NextSibling;
                    }

                    removeList.Add(currentNode);
                    // Captures the quoted text after a \@ switch, e.g. a code of DATE \@ "h:mm
                    // am/pm" yields h:mm am/pm, and the replace below turns that into h:mm tt. A
                    // code with no \@ switch yields an empty string.
                    Match match = Regex.Match(fieldCode, @".*?\\@\s*""(?<dateformat>.*?)""");
                    string dateFormat = match.Groups["dateformat"].Value;
                    dateFormat = dateFormat.Replace("am/pm", "tt");

                    // The text written is the current time localised to the stored zone, in the
                    // fixed format GetServerDateTime produces. Each DATE or TIME field triggers
                    // its own database call.
                    string dateformat = GetServerDateTime(DateTime.Now, tempTimeZone);

                    // Starts at the separator. A result split over three runs ends with the whole
                    // value in the first run and empty text in the other two.
                    while (currentNode.NodeType != NodeType.FieldEnd)
                    {
                        currentNode = currentNode.NextSibling;
                        if (currentNode.NodeType == NodeType.Run)
                        {
                            ((Run)currentNode).Text = dateformat;
                            dateformat = "";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens a new DatabaseClient on each call and has GetLocalizedInfo convert inputDate for
        /// referenceId into a local time and a zone name. The zone name is not used in the returned
        /// text. Both callers here pass an id explicitly.
        /// </summary>
        private static string GetServerDateTime(DateTime inputDate, int referenceId = 704)
        {
            //Defining out parameters
            DateTime outDate = DateTime.MinValue;
            string outZoneName = string.Empty;
            DatabaseClient client = new GalraNo.Data.DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString);
            client.TimeZoneDbHelper.GetLocalizedInfo
            (
            inputDate,
            referenceId,
            out outDate,
            out outZoneName
            );
            // A 12-hour format, e.g. 2:05 PM gives "..., 02:05 PM". The "/" separator and the
            // AM/PM designator follow the current culture.
            return outDate.ToString("MM/dd/yyyy, hh:mm tt");
        }

        /// <summary>
        /// Nothing to release, because each call's Document and DatabaseClient are locals.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
