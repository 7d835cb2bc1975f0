/*
 * Builds a PatientDemographics object for the chart held in the current session. It copies fields
 * from the chart's person, from its patient and extended-patient records for the session's
 * practice, and from the newest history linked to an encounter. Get drives the whole path: it
 * fills the demographic fields, then calls FormatCCHITAge to set the age figures and display
 * string. SetPrimacyCareProvider and SetPharmacyList then turn ids into names and pharmacy records
 * through ListCache. Those helpers read ids that Get must already have written onto the object, so
 * the order of the assignments in Get matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using GalraNo.Contract.ClinicalChart;
using GalraNo.Contract.EHR;
using GalraNo.Contract.Persons;
using GalraNo.Contract.Pharmacies;
using GalraNo.Core.Logging;
using GalraNo.iFX.Cache;
using RenvoVo.Server;

namespace GalraNo.Engine.PatientDemographics
{
    using PatientDemographics = global::GalraNo.Contract.ClinicalChart.PatientDemographics;
    using Pharmacy = global::GalraNo.Contract.Pharmacies.Pharmacy;

    /// <summary>
    /// In-process service whose one public operation reads from the session's ClinicalContext
    /// rather than loading data by the id passed in.
    /// </summary>
    [IxlaTra]
    [InProcServiceBehavior]
    public class PatientDemographicsEngine : InProcServiceBase, IPatientDemographicsEngine
    {
        /// <summary>
        /// A patient whose age in whole years is below this value is marked pediatric, so an
        /// 18-year-old is not.
        /// </summary>
        private const int PEDIATRIC_AGE = 18;

        /// <summary>
        /// The personId argument is only written to the trace log; the data returned comes from the
        /// chart in the session's ClinicalContext. Fields whose source record is absent keep the
        /// values PatientDemographics starts with.
        /// </summary>
        public PatientDemographics Get(Guid personId)
        {
            Logger.Trace("Thread " + Thread.CurrentThread.ManagedThreadId + "PatientDemographicsEngine.Get - person id = '" + personId + "'");

            // Get the ClinicalChart
            var chart = Session.GetContext<ClinicalContext>().Chart;

            // Get FMSPerson, create a new patient to hold the mix mashed pieces of bo data...
            Logger.Trace("Thread " + Thread.CurrentThread.ManagedThreadId + "PatientDemographicsEngine.Get - setting person property");
            var person = chart.Person;

            // SingleOrDefault gives null when the chart has no patient row for the session's
            // practice, and throws if it has more than one.
            Logger.Trace("Thread " + Thread.CurrentThread.ManagedThreadId + "PatientDemographicsEngine.Get - setting patient property");
            // Get FMSPatients where this patient is, if its null it doesn't exist
            var patient = chart.Patients.Where(c => c.PracticeId == Session.PracticeId).SingleOrDefault();

            Logger.Trace("Thread " + Thread.CurrentThread.ManagedThreadId + "PatientDemographicsEngine.Get - setting patient extended property");
            // Same rule for the extended record: null when absent, an exception when the practice
            // has duplicates.
            var patientExtended = chart.PatientsExtended.Where(c => c.PracticeId == Session.PracticeId).SingleOrDefault();
             

            var patientDemographics = new PatientDemographics();

            // Previously the latest pregnancy did not return the correct one for LMP/EDD calculations.
            // As a result we are now retrieving the latest pregnancyStatus from the most recent encounter.
            PatientHistories patientHistory = null;

            // An enterprise chart takes histories from every practice; otherwise only histories of
            // the session's practice count. In both queries the group join followed by where t !=
            // null drops histories without a matching encounter, so it acts as an inner join. The
            // newest encounter timestamp then picks the history.
            if (chart.EnterpriseChart)
            {
                Logger.Trace("Thread " + Thread.CurrentThread.ManagedThreadId + "PatientDemographicsEngine.Get - setting patient history property, enterprise chart = true");
                patientHistory = (from ph in chart.Histories
                        join en in chart.Encounters on ph.EncounterId equals en.EncounterId into temp
                        from t in temp.DefaultIfEmpty()
                        where t != null
                        orderby t.EncounterTimestamp descending
                        select ph).FirstOrDefault();
            }
            else
            {
                Logger.Trace("Thread " + Thread.CurrentThread.ManagedThreadId + "PatientDemographicsEngine.Get - setting patient history property, enterprise chart = false");
                patientHistory = (from ph in chart.Histories
                                  where ph.PracticeId == Session.PracticeId
                        join en in chart.Encounters on ph.EncounterId equals en.EncounterId into temp
                        from t in temp.DefaultIfEmpty()
                        where t != null
                        orderby t.EncounterTimestamp descending
                        select ph).FirstOrDefault();
            }


            Logger.Trace("Thread " + Thread.CurrentThread.ManagedThreadId + "PatientDemographicsEngine.Get - filling out person demographics");

            patientDemographics.AddressLine1 = person.AddressLine1;
            patientDemographics.AddressLine2 = person.AddressLine2;
            patientDemographics.City = person.City;
            patientDemographics.Country = person.Country;
            // DateOfBirth must be set before FormatCCHITAge, which reads it and writes AgeInYears
            // and AgeInDays onto the same object.
            patientDemographics.DateOfBirth = person.DateOfBirth;
            patientDemographics.AgeDisplayString = FormatCCHITAge(patientDemographics);

            // FormatCCHITAge leaves AgeInYears unset when there is no date of birth, so the
            // MinValue check keeps those patients from being flagged on an unset age.
            if (patientDemographics.DateOfBirth > DateTime.MinValue && patientDemographics.AgeInYears < PEDIATRIC_AGE)
            {
                patientDemographics.IsPediatricPatient = true;
            }
            
            patientDemographics.EmailAddress = person.Email;
            patientDemographics.FirstName = person.FirstName;
            patientDemographics.HomePhone = person.HomePhone;
            patientDemographics.DayPhone = person.DayPhone;
            patientDemographics.DayPhoneExt = person.DayPhoneExt;
            patientDemographics.AltPhone = person.AltPhone;
            patientDemographics.AltPhoneExt = person.AltPhoneExt;
            patientDemographics.SecondaryHomePhone = person.SecondaryHomePhone;
            patientDemographics.CellPhone = person.CellPhone;
            patientDemographics.ContactSeq = person.ContactSeq;
            patientDemographics.LastName = person.LastName;
            patientDemographics.MaritalStatus = person.MaritalStatus;
            patientDemographics.MiddleName = person.MiddleName;
            patientDemographics.OtherId = person.OtherIdNumber;
            patientDemographics.PersonId = person.PersonId;
            patientDemographics.PersonNumber = person.PersonNbr;
            patientDemographics.Race = person.Race;
            patientDemographics.Sex = person.Sex;
            patientDemographics.SSN = person.Ssn;
            patientDemographics.State = person.State;
            patientDemographics.Zip = person.Zip;

            // Office encounter dates come only from the practice's patient record; without one
            // they are not assigned.
            if (patient != null)
            {
                patientDemographics.FirstOfficeDate = patient.FirstOfficeEncounterDate;
                patientDemographics.LastOfficeDate = patient.LastOfficeEncounterDate;
                patientDemographics.NextOfficeDate = patient.NextOfficeEncounterDate;
            }

            if (patientExtended != null)
            {
                Logger.Trace("Thread " + Thread.CurrentThread.ManagedThreadId + "PatientDemographicsEngine.Get - filling out patient extended demographics");

                patientDemographics.BloodType = patientExtended.BloodType;
                patientDemographics.EmergencyContactAddressLine1 = patientExtended.EmergencyAddress1;
                patientDemographics.EmergencyContactAddressLine2 = patientExtended.EmergencyAddress2;
                patientDemographics.EmergencyContactAltPhone = patientExtended.EmergencyAlternatePhone;
                patientDemographics.EmergencyContactAltPhoneDesc = patientExtended.EmergencyAlternateDescription;
                patientDemographics.EmergencyContactCity = patientExtended.EmergencyCity;
                patientDemographics.EmergencyContactFirstName = patientExtended.EmergencyFirstName;
                patientDemographics.EmergencyContactLastName = patientExtended.EmergencyLastName;
                patientDemographics.EmergencyContactPhone = patientExtended.EmergencyPhone;
                patientDemographics.EmergencyContactRelation = patientExtended.EmergencyRelation;
                patientDemographics.EmergencyContactState = patientExtended.EmergencyState;
                patientDemographics.EmergencyContactZip = patientExtended.EmergencyZip;
                patientDemographics.NoKnownAllergies = patientExtended.NoAllergies;
            }

            Logger.Trace("Thread " + Thread.CurrentThread.ManagedThreadId + "PatientDemographicsEngine.Get - setting primary care provider information");
            // SetPrimacyCareProvider reads this id, so it must be assigned before the call.
            patientDemographics.PrimaryCareProviderId = person.PrimaryCareProviderId;
            SetPrimacyCareProvider(patientDemographics);

            Logger.Trace("Thread " + Thread.CurrentThread.ManagedThreadId + "PatientDemographicsEngine.Get - setting pharmacy information");
            // Pharmacy ids are copied only when a practice patient record exists, and
            // SetPharmacyList reads them right after.
            if (patient != null)
            {
                patientDemographics.PrimaryPharmacyId = patient.PharmacyCode1Id;
                patientDemographics.SecondaryPharmacyId = patient.PharmacyCode2Id;
            }
            // Setting the Primary Pharmacy and list of pharmacies
            SetPharmacyList(patientDemographics);

            // If the sex is female, then use the latest history to populate Ob/Gyn information 
            if (string.Compare(patientDemographics.Sex, "F", true) == 0 && patientHistory != null)
            {
                // The sex comparison ignores case, and the block also needs a history. For any
                // other sex, or with no history, none of the Ob/Gyn fields are set.
                Logger.Trace("Thread " + Thread.CurrentThread.ManagedThreadId + "PatientDemographicsEngine.Get - setting female specific demopgrahics from Histories_");
                patientDemographics.Gravid = patientHistory.Gravid;
                patientDemographics.LivingChildren = patientHistory.LivingChildren;
                patientDemographics.Menopausal = patientHistory.Menopausal;
                // Parity is the sum of term, preterm and abortion counts; for example 2 term, 1
                // preterm and 1 abortion give 4.
                patientDemographics.Parity = patientHistory.ParaTerm + patientHistory.ParaPreterm + patientHistory.ParaAbortion;

                // Populate the pregnancy encounter status and date information for LMP calculator
                patientDemographics.PregnancyEncounterDate = (from en in chart.Encounters
                                                                  where en.EncounterId == patientHistory.EncounterId
                                                                  select en.EncounterTimestamp).SingleOrDefault();
                // The encounter date assigned just above comes from the history's own encounter.
                // SingleOrDefault yields the default timestamp if that encounter is missing and
                // throws if its id occurs twice.
                patientDemographics.PregnancyStatus = patientHistory.PregnancyStatus;
            }

            patientDemographics.ImageId = person.ImageId;
            
            // Looks up the eligibility description among cached master list items of the UdsIHS
            // type; no match gives null and more than one match throws.
            patientDemographics.UdsIhsEligStatus = (from p in ListCache.Lists.MasterLists where person.UdsIhsEligStatusId == p.MasterListItemId && p.MasterListType == MasterLists.mstr_list_types.UdsIHS.ToString() select p.MasterListsItemDescription).SingleOrDefault();
            // Same pattern against the cached payers, giving the payer name or null.
            patientDemographics.UdsPrimaryMedCoverage = (from p in ListCache.Lists.Payers where person.UdsPrimaryMedCoverageId == p.PayerId select p.PayerName).SingleOrDefault();

            return patientDemographics;
        }

        /// <summary>
        /// Returns the age text and, as a side effect, writes AgeInYears and AgeInDays. With no
        /// date of birth (MinValue) it returns an empty string and writes neither.
        /// </summary>
        private string FormatCCHITAge(PatientDemographics demographics)
        {
            Logger.Trace("Thread " + Thread.CurrentThread.ManagedThreadId + 
                         "PatientDemographicsEngine.FormatCCHITAge - formatting CCHIT 2011 date of birth string");

            var dobDisplayValue = string.Empty;
             
            var monthsBetweenDobAndToday = 0;
             
            var daysBetweenDobAndToday = 0;
             
            var yearsBetweenDobAndToday = 0;
             
            TimeSpan ages; 

            if (demographics.DateOfBirth > DateTime.MinValue)
            {
                var today = DateTime.Now;
                // Counts calendar months from the year and month difference alone, ignoring days;
                // the day check below corrects the count.
                monthsBetweenDobAndToday = (12 * (today.Year - demographics.DateOfBirth.Year)) + (today.Month - demographics.DateOfBirth.Month);

                // Today's day is before the birth day, so the last month is not complete. The
                // leftover days run from the birth day in the month before today up to today.
                // Example: born on the 15th, the month before today has 31 days, today the 10th
                // gives 16 + 10 = 26 days.
                if (today.Day < demographics.DateOfBirth.Day)
                {
                    monthsBetweenDobAndToday--;

                    daysBetweenDobAndToday = (today.Date - demographics.DateOfBirth.Date.AddMonths(monthsBetweenDobAndToday)).Days;
                }
                else
                {
                    // Example: born on the 5th, today the 20th gives 15 days and no month
                    // correction.
                    daysBetweenDobAndToday = today.Day - demographics.DateOfBirth.Day;
                }

                // Splits the month count into years and leftover months, e.g. 29 months becomes 2
                // years and 5 months.
                yearsBetweenDobAndToday = monthsBetweenDobAndToday / 12;
                monthsBetweenDobAndToday -= (yearsBetweenDobAndToday * 12);

                // AgeInDays uses elapsed time rather than the calendar split, and the int cast
                // drops any partial day.
                ages = (DateTime.Now - demographics.DateOfBirth);

                demographics.AgeInYears = yearsBetweenDobAndToday;
                demographics.AgeInDays = (int)ages.TotalDays;

                // Three years or more with leftover months shows both parts, e.g. 5 years 2 months
                // as years, a space, then months with the singular abbreviation for 1.
                if ((yearsBetweenDobAndToday >= 3) && monthsBetweenDobAndToday > 0)
                {
                    dobDisplayValue = string.Format("{0}{1} {2}{3}",
                                                    yearsBetweenDobAndToday, Demographics.YearsAbb,
                                                    monthsBetweenDobAndToday,
                                                    (monthsBetweenDobAndToday == 1)
                                                        ? Demographics.MonthAbb
                                                        : Demographics.MonthsAbb);
                }
                else if ((yearsBetweenDobAndToday <= 3) && (yearsBetweenDobAndToday > 0))
                {
                    // This branch is reached for 1 or 2 years with any months, or for exactly 3
                    // years with 0 months. The test is true in every such case, so all of them
                    // show total months: 2 years 5 months shows 29, and 3 years 0 months shows 36.
                    if ((monthsBetweenDobAndToday > 0 && yearsBetweenDobAndToday <= 2) ||
                        (monthsBetweenDobAndToday == 0 && yearsBetweenDobAndToday <= 3))
                    {
                        dobDisplayValue = String.Format("{0}{1}",
                                                        (yearsBetweenDobAndToday * 12) + monthsBetweenDobAndToday,
                                                        Demographics.MonthsAbb);
                    }
                }
                else if ((yearsBetweenDobAndToday >= 3))
                {
                    // Only reached for 4 years or more with 0 months, since 3 years with 0 months
                    // is taken by the branch above.
                    dobDisplayValue = String.Format("{0}{1}",
                        yearsBetweenDobAndToday,
                        Demographics.YearsAbb);
                }
                else if ((monthsBetweenDobAndToday > 0))
                {
                    // Under one year only months are shown, singular for 1; with 0 months nothing
                    // is written here.
                    dobDisplayValue = String.Format("{0}{1}",
                        monthsBetweenDobAndToday,
                        monthsBetweenDobAndToday == 1
                            ? Demographics.MonthAbb
                            : Demographics.MonthsAbb);
                }

                // Days are appended straight after the text with no separator, and only below 3
                // years. For example, 2 years 5 months 10 days gives 29 with the months
                // abbreviation, followed by 10 with the days abbreviation. Zero days are never
                // shown.
                if (daysBetweenDobAndToday > 1 && yearsBetweenDobAndToday < 3)
                {
                    dobDisplayValue += String.Format("{0}{1}",
                        daysBetweenDobAndToday,
                        Demographics.DaysAbb);
                }
                else if (daysBetweenDobAndToday == 1 && monthsBetweenDobAndToday == 0 && yearsBetweenDobAndToday == 0)
                {
                    // A single day is shown only when it is the whole age; 1 day alongside any
                    // months or years appends nothing.
                    dobDisplayValue += String.Format("1{0}", Demographics.DayAbb);
                }
            }

            return dobDisplayValue;
        }

        private void SetPrimacyCareProvider(PatientDemographics demographics)
        {
            // An empty Guid means no provider. Otherwise Single throws unless exactly one cached
            // provider has the id.
            if (demographics.PrimaryCareProviderId != new Guid()) 
                demographics.PrimaryCareProvider = ListCache.Lists.Providers.Where(pl => pl.ProviderId == demographics.PrimaryCareProviderId).Single().Description;
        }

        private void SetPharmacyList(PatientDemographics demographics) 
        {
            // Only non-empty ids are collected. If primary and secondary are equal, the Contains
            // filter below still matches each cached pharmacy at most once.
            var pharmacyIdList = new List<Guid>();
            if (demographics.PrimaryPharmacyId != new Guid()) pharmacyIdList.Add(demographics.PrimaryPharmacyId);
            if (demographics.SecondaryPharmacyId != new Guid()) pharmacyIdList.Add(demographics.SecondaryPharmacyId);

            // With neither id set, PharmacyList is left untouched.
            if (pharmacyIdList.Count > 0)
            {
                // The resulting order follows the cache, not primary then secondary. Ids with no
                // cached pharmacy are dropped, which can leave an empty list.
                var list = ListCache.Lists.Pharmacies.Where(pl => pharmacyIdList.Contains(pl.PharmacyId)).ToArray();
                var pharmacies = new List<Pharmacy>();

                foreach (var p in list)
                {
                    // Copies the cached entry into a new contract Pharmacy, mapping Phone,
                    // AlternatePhone and AltPhoneDesc onto the longer property names.
                    var thisPharm = new Pharmacy();

                    thisPharm.AddressLine1 = p.AddressLine1;
                    thisPharm.AddressLine2 = p.AddressLine2;
                    thisPharm.City = p.City;
                    thisPharm.Fax = p.Fax;
                    thisPharm.Name = p.Name;
                    thisPharm.PharmacyId = p.PharmacyId;
                    thisPharm.PhoneNumber = p.Phone;
                    thisPharm.AlternatePhoneNumber = p.AlternatePhone;
                    thisPharm.AlternatePhoneNumberDescription = p.AltPhoneDesc;
                    thisPharm.State = p.State;
                    thisPharm.Zip = p.Zip;

                    pharmacies.Add(thisPharm);
                }

                demographics.PharmacyList = pharmacies;
            }
        }
    }
}
