/*
 * Asks PatientDemographicsEngine for the demographics of a chart that holds only a person with a
 * given birth date. The test then checks the age text, the age in years and the pediatric flag at
 * several ages. The engine gets the chart through a ClinicalContext in the session header, not
 * from database rows.
 */
using System;
using System.Collections.Generic;
using GalraNo.Contract.ClinicalChart;
using GalraNo.Contract.EHR;
using GalraNo.Contract.Persons;
using GalraNo.Engine.PatientDemographics;
using GalraNo.iFX.Cache;
using GalraNo.Tests.Data;
using RenvoVo.Server;
using RenvoVo.Server.SessionManagement;
using Xunit;

namespace GalraNo.Tests.Engines
{
    /// <summary>The age text and pediatric flag of a patient's demographics (PatientDemographicsEngine).</summary>
    [Collection("Database")]
    public class PatientDemographicsTests
    {
        private static PatientDemographics Demographics(DateTime dateOfBirth)
        {
            // Cached lists are refreshed on each call so that they reflect the test database now
            // open.
            ListCache.Refresh();
            // Patients, histories and encounters are empty, so only the person's birth date can
            // shape the result.
            var chart = new ClinicalChart
            {
                Person = new Person { PersonId = Guid.NewGuid(), DateOfBirth = dateOfBirth },
                Patients = new Patient[0], PatientsExtended = new PatientExtended[0], Histories = new PatientHistories[0], Encounters = new PatientEncounter[0]
            };
            // The session contexts are keyed by ClinicalContext's full type name, which is how the
            // chart is handed to the engine.
            var header = new InProcSessionHeader
            {
                EnterpriseId = "00001", PracticeId = "0001", UserId = 5,
                Contexts = new Dictionary<string, object> { { typeof(ClinicalContext).FullName, new ClinicalContext(null) { Chart = chart } } }
            };
            var engine = new PatientDemographicsEngine { Session = new InProcSession(header), ServiceContainer = RootServiceContainer.Instance };
            // Asks for the same person id the chart carries.
            return engine.Get(chart.Person.PersonId);
        }

        /// <summary>Under 3 the age reads in months and days, from 3 on in years and months; under 18 is pediatric.</summary>
        [Fact]
        public void AgeTextFollowsTheAgeBands()
        {
            using (new TestDatabase())
            {
                // 2 years, 3 months and 5 days is 27 months and 5 days. That is under 3 years, so
                // the text is in months and days.
                var toddler = Demographics(DateTime.Today.AddYears(-2).AddMonths(-3).AddDays(-5));
                Assert.Equal("27mo5d", toddler.AgeDisplayString);
                Assert.True(toddler.IsPediatricPatient);
                // A one-day-old shows only days, with no months part.
                Assert.Equal("1d", Demographics(DateTime.Today.AddDays(-1)).AgeDisplayString);

                var adult = Demographics(DateTime.Today.AddYears(-40).AddMonths(-2));
                // 40 years and 2 months is over 3, so the text is in years and months.
                Assert.Equal("40y 2mo", adult.AgeDisplayString);
                Assert.Equal(40, adult.AgeInYears);
                Assert.False(adult.IsPediatricPatient);
            }
        }
    }
}
