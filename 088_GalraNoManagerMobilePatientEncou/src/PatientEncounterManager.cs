/*
 * Builds the settings a mobile client gets for patient encounters: whether the user may create
 * one, the user's locations in the practice, the chart's unlocked encounters grouped by location
 * with time-zone-adjusted timestamps, and the mobile session's current location and local time
 * zone.
 */
using System;
using System.Linq;
using RenvoVo.Server;
using GalraNo.Engine.OrganizationalUnits;
using GalraNo.Contract.Mobile;
using GalraNo.Contract.Mobile.ClinicalChart;
using GalraNo.Contract.Mobile.UserTimeZone;
using GalraNo.Contract.ClinicalChart;
using GalraNo.Contract.EHR;
using GalraNo.DataAccess.Mobile.UserTimeZone;

namespace GalraNo.Manager.Mobile.PatientEncounter
{
	[IntranetServiceBehavior]
	public class PatientEncounterManager : ServiceBase, IPatientEncounterManager
	{
		#region Constructor

		public PatientEncounterManager() { }

		#endregion

		#region IServiceContract Methods

		[System.ServiceModel.OperationBehavior(TransactionScopeRequired = false)]
		public override void Dispose()
		{
			// The Disposed guard means repeated Dispose calls reach the base class only once.
			if (!Disposed)
			{
				base.Dispose();
			}
		}

		[System.ServiceModel.OperationBehavior(TransactionScopeRequired = false)]
		public PatientEncounterSettings GetSettings()
		{
			PatientEncounterSettings settings = new PatientEncounterSettings( );

			// Permission must be checked when this Web-API service is called
			settings.AddAllowed = Session.User.OperationAllowed( Security.OperationSecurity.CreateEncounter );

			IOrganizationalUnitsEngine orgUnitEngine = CreateService<IOrganizationalUnitsEngine>();
			// If the engine does not implement IDisposable, the as-cast yields null and the using
			// block disposes nothing.
			using( orgUnitEngine as IDisposable )
				settings.Locations = orgUnitEngine.GetUserLocations( Session.User.PracticeId );

			var chart = Session.GetContext<ClinicalContext>().Chart;
			// Locked encounters are dropped before grouping, so a location holding only locked
			// encounters gets no key; two unlocked encounters at location 5 and one at 7 give keys
			// 5 and 7 with lists of two and one.
			settings.ActiveEncounters = chart.Encounters.Where( e => !e.LockedIndicator ).GroupBy(
				e => e.LocationId ).ToDictionary( e => e.Key, e => e.Select( i => {
					// A data access service is created and disposed for every encounter, so the
					// cost grows with the encounter count.
					ITimeZoneSettingsDataAccess timeZoneData = CreateService<ITimeZoneSettingsDataAccess>();
					TimeZoneAdjustedDateTime timeZoneSettings;
					using (timeZoneData as IDisposable)
					{
						timeZoneSettings = timeZoneData.GetTimeZoneAdjustedDateTime(i.EncounterTimestamp,i.EncounterTimestampTimeZone);
					}
					return new PatientEncounterListing {
						EncounterId = i.EncounterId,
						LocationId = i.LocationId,
						EncounterTimestamp = timeZoneSettings.DateTime,
						TimeZoneAbbreviation = timeZoneSettings.TimeZoneAbbreviation
					};
				}).ToList() );

			MobileContext mobileContext = Session.GetContext<MobileContext>( );
			settings.LocationId = mobileContext.LocationId;
			// Each listing's abbreviation comes from its own stored zone, while these settings
			// describe the session's local zone.
			TimeZoneSettings timezoneSettings = mobileContext.TimeZoneSettings;
			//Local TimeZone
			settings.LocalTimeZoneOffset = timezoneSettings.LocalTimeZoneOffset;
			settings.TimeZoneAbbreviation = timezoneSettings.TimeZoneAbbreviation;

			return settings;
		}
		#endregion
	}
}
