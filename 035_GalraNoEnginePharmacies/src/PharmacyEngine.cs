/*
 * Implements the pharmacy service. Each search first validates the criteria and lowercases them,
 * then returns early with Succeeded false if validation added any errors. The general search
 * without a radius, and the electronic-prescribing search, filter the cached pharmacy list in
 * memory. A radius search asks the data-access layer for nearby pharmacies and then narrows that
 * list by the text criteria. When a radius search has no ZIP code, its centre is the geographic
 * centroid of the cached ZIP-code entries for the given city and state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using GalraNo.Contract;
using GalraNo.Contract.Pharmacies;
using GalraNo.DataAccess.Mobile.Pharmacy;
using GalraNo.iFX.Cache;
using RenvoVo.Server;
using GalraNo.DataAccess.ApplicationInfo;

namespace GalraNo.Engine.Pharmacies
{
    [InProcServiceBehavior, IxlaTra]
    public class PharmacyEngine : InProcServiceBase, IPharmacyEngine
    {
        /// <summary>
        /// Holds no state; each data-access object is disposed inside the method that creates it.
        /// </summary>
        public void Dispose()
        {
        }

		[OperationBehavior(TransactionScopeRequired = false)]
		public PharmacySearchResult Search(PharmacySearchCriteria filter)
		{
			var result = new PharmacySearchResult();
			// Must run before any filtering: besides filling result.Errors, it lowercases the text
			// criteria that the Contains checks below compare against lowercased pharmacy fields.
			ValidateSearchCriteria(filter, result);
			result.Succeeded = result.Errors.Count() == 0;
			if (!result.Succeeded)
				return result;

			// Read once per call and captured by the projection below, so the database version is
			// queried on every search that passes validation.
			var respectFaxInd = RespectFaxInd();
			
			// Radius 0 means a text search over the in-memory cache; any other value means a
			// distance search through the data-access layer.
			if (filter.Radius == 0)
			{
				IEnumerable<GalraNo.iFX.Cache.Pharmacy> pharmacies = null;
				// Retail keeps pharmacies whose model is null or anything other than exactly "MO".
				// Every other search type keeps only models containing "M", so a model such as
				// "MR" appears in both.
				pharmacies = filter.SearchType == RETAIL_PHARMACY
								 ? ListCache.Lists.Pharmacies.Where(z => z.PharmacyModel == null || !z.PharmacyModel.Equals("MO"))
								 : ListCache.Lists.Pharmacies.Where(z => z.PharmacyModel != null && z.PharmacyModel.Contains("M"));
				// An empty criterion matches every pharmacy, because Contains with an empty string
				// returns true, so only the fields the caller filled in narrow the list. Rows
				// whose DeleteInd is "y" in any case are dropped.
				var query = from pl in pharmacies.Where(
								  pl =>
								  pl.DeleteInd.ToLower() != "y" &&								  
								  pl.Name.ToLower().Contains(filter.Name) &&
								  pl.AddressLine1.ToLower().Contains(filter.AddressLine1) &&
								  pl.AddressLine2.ToLower().Contains(filter.AddressLine2) &&
								  pl.City.ToLower().Contains(filter.City) &&
								  pl.Zip.ToLower().Contains(filter.ZipCode) &&
								  pl.State.ToLower().Contains(filter.State) && pl.Phone.ToLower().Contains(filter.PhoneNumber))
							select new GalraNo.Contract.Pharmacies.Pharmacy
							{
								PharmacyId = pl.PharmacyId,
								Name = pl.Name,
								AddressLine1 = pl.AddressLine1,
								AddressLine2 = pl.AddressLine2,
								City = pl.City,
								State = pl.State,
								Zip = pl.Zip,
								PhoneNumber = pl.Phone,
								AlternatePhoneNumber = pl.AlternatePhone,
								AlternatePhoneNumberDescription = pl.AltPhoneDesc,
								Fax = pl.Fax,
								NcpdpId = pl.NcpdpId,
								ChiefPharmName = pl.ChiefPharmName,
								RxByFaxInd = respectFaxInd ? pl.RxByFaxInd : "Y",
								ActiveErxInd = pl.ActiveErxInd,
								SurescriptsEnrollDate = pl.SurescriptsEnrollDate,
								SurescriptsUnenrollDate = pl.SurescriptsUnenrollDate
							};

				// The query is deferred until this point, so the cache is enumerated only here.
				result.Pharmacies = query.ToList();
			}
			else
			{
				var dataAccess = CreateService<IPharmacyDataAccess>();

				// Without a ZIP code, validation has already required both city and state, and the
				// centre point is derived from them. With a ZIP code, the criteria go to the
				// data-access layer without coordinates being set here.
				if (filter.ZipCode == string.Empty)
				{
					var geoLocation = GetGeoLocation(filter.State, filter.City);
					filter.Latitude = geoLocation.Latitude;
					filter.longitude = geoLocation.longitude;
				}
				PharmacySearchResult pharmacySearchResult;

				using (dataAccess as IDisposable)
				{
					pharmacySearchResult = dataAccess.getPharmacyByRadius(filter);
				}
				// The radius results are narrowed in memory by the text criteria. The phone number
				// is matched as given, without lowercasing, and neither ZIP code nor search type
				// is applied at this step.
				result.Pharmacies =
					pharmacySearchResult.Pharmacies.
						Where(z => z.Name.ToLower().Contains(filter.Name)).
						Where(z => z.AddressLine1.ToLower().Contains(filter.AddressLine1)).
						Where(z => z.PhoneNumber.Contains(filter.PhoneNumber)).
						Where(z => z.AddressLine2.ToLower().Contains(filter.AddressLine2)).
						Where(z => z.State.ToLower().Contains(filter.State)).
						Where(z => z.City.ToLower().Contains(filter.City)).
						ToList();

				// Success now comes from the data-access result, replacing the value set from
				// validation.
				result.Succeeded = pharmacySearchResult.Succeeded;
			}

			return result;
		}

		private bool RespectFaxInd()
		{
			var dal = CreateService<IApplicationInfoDataAccess>();
			using (dal as IDisposable)
			{
				var dbVersion = new Version(dal.GetDbVersion());
				var comp = dbVersion.CompareTo(new Version("5.7.0.0"));
				return comp >= 0;
			}
		}

		/// <summary>
		/// Compared with ==, so the match is case-sensitive and "retail" is treated as a non-retail
		/// search type.
		/// </summary>
		private static readonly string RETAIL_PHARMACY = "Retail";

		[OperationBehavior(TransactionScopeRequired = false)]
		public PharmacySearchResult SearchERX(PharmacySearchCriteria filter, bool includeMailOrder)
		{
			var result = new PharmacySearchResult();
			ValidateSearchCriteria(filter, result);
			// Same validation gate as Search, including the lowercasing that the filters below
			// depend on. Radius still decides which validation rules apply, even though this
			// search never uses it.
			result.Succeeded = result.Errors.Count() == 0;
			if (!result.Succeeded)
				return result;

			IEnumerable<GalraNo.Contract.Pharmacies.Pharmacy> query = null;
			var respectFaxInd = RespectFaxInd();
			// Both branches require DeleteInd "n", and neither filters by state or ZIP code.
			// Enrollment windows are inclusive at both ends, compared with today's date.
			if (includeMailOrder)
			{
				// Mail-order pharmacies are those with MailOrderInd "y" whose enrollment window
				// covers today under either of the two date pairs.
				query = from pl in ListCache.Lists.Pharmacies.Where(
								  pl =>
								  pl.Name.ToLower().Contains(filter.Name) &&
								  pl.AddressLine1.ToLower().Contains(filter.AddressLine1) &&
								  pl.AddressLine2.ToLower().Contains(filter.AddressLine2) &&
								  pl.City.ToLower().Contains(filter.City) &&								  
								  pl.Phone.ToLower().Contains(filter.PhoneNumber) &&
								  (((pl.SurescriptsEnrollDate <= System.DateTime.Today &&
									 pl.SurescriptsUnenrollDate >= System.DateTime.Today) ||
									(pl.RxhubEnrollDate <= System.DateTime.Today && pl.RxhubUnenrollDate >= System.DateTime.Today)) &&
								   pl.MailOrderInd.ToLower() == "y" && pl.DeleteInd.ToLower() == "n"))
						select new GalraNo.Contract.Pharmacies.Pharmacy
						{
							PharmacyId = pl.PharmacyId,
							Name = pl.Name,
							AddressLine1 = pl.AddressLine1,
							AddressLine2 = pl.AddressLine2,
							City = pl.City,
							State = pl.State,
							Zip = pl.Zip,
							PhoneNumber = pl.Phone,
							AlternatePhoneNumber = pl.AlternatePhone,
							AlternatePhoneNumberDescription = pl.AltPhoneDesc,
							Fax = pl.Fax,
							NcpdpId = pl.NcpdpId,
							ChiefPharmName = pl.ChiefPharmName,
							RxByFaxInd = respectFaxInd ? pl.RxByFaxInd : "Y",
							ActiveErxInd = pl.ActiveErxInd,
							SurescriptsEnrollDate = pl.SurescriptsEnrollDate,
							SurescriptsUnenrollDate = pl.SurescriptsUnenrollDate
						};
			}
			else
			{
				// Non-mail-order pharmacies are those with MailOrderInd "n", and only the first
				// date pair has to cover today.
				query = from pl in ListCache.Lists.Pharmacies.Where(
								  pl =>
								  pl.Name.ToLower().Contains(filter.Name) &&
								  pl.AddressLine1.ToLower().Contains(filter.AddressLine1) &&
								  pl.AddressLine2.ToLower().Contains(filter.AddressLine2) &&
								  pl.City.ToLower().Contains(filter.City) &&								  
								  pl.Phone.ToLower().Contains(filter.PhoneNumber) &&
								  pl.SurescriptsEnrollDate <= System.DateTime.Today &&
								  pl.SurescriptsUnenrollDate >= System.DateTime.Today &&
								  pl.MailOrderInd.ToLower() == "n" && pl.DeleteInd.ToLower() == "n")
						select new GalraNo.Contract.Pharmacies.Pharmacy
						{
							PharmacyId = pl.PharmacyId,
							Name = pl.Name,
							AddressLine1 = pl.AddressLine1,
							AddressLine2 = pl.AddressLine2,
							City = pl.City,
							State = pl.State,
							Zip = pl.Zip,
							PhoneNumber = pl.Phone,
							AlternatePhoneNumber = pl.AlternatePhone,
							AlternatePhoneNumberDescription = pl.AltPhoneDesc,
							Fax = pl.Fax,
							NcpdpId = pl.NcpdpId,
							ChiefPharmName = pl.ChiefPharmName,
							RxByFaxInd = respectFaxInd ? pl.RxByFaxInd : "Y",
							ActiveErxInd = pl.ActiveErxInd,
							SurescriptsEnrollDate = pl.SurescriptsEnrollDate,
							SurescriptsUnenrollDate = pl.SurescriptsUnenrollDate
						};
			}

			if (query != null)
				result.Pharmacies = query.ToList();
			return result;
		}

		/// <summary>
		/// Fills result.Errors and lowercases the text criteria in place. A zero radius checks the
		/// text fields, and any other radius checks the location fields.
		/// </summary>
		private void ValidateSearchCriteria(PharmacySearchCriteria filter, PharmacySearchResult result)
		{
			var errors = new List<string>();
			// The counter drops once for each non-empty criterion, so if it still equals maxCount,
			// nothing was given. For example, a retail search with only Name "ab" goes from 7 to 6
			// and gets no CRITERIA_REQUIRED error, but does get the three-character error for
			// Name. State counts only for retail searches.
			int maxSearchParams = filter.SearchType == RETAIL_PHARMACY ? 7 : 6;
			int maxCount = maxSearchParams;

			if (filter.Radius == 0)
			{
				if (filter.Name != string.Empty)
				{
					maxSearchParams--;
					if (filter.Name.Length < 3)
					{
						var str = new System.Text.StringBuilder();
						str.AppendFormat(Properties.Resources.FIELD_REQUIRED, "Name", "3");
						errors.Add(str.ToString());
					}
				}
				if (filter.AddressLine1 != string.Empty)
				{
					maxSearchParams--;
					if (filter.AddressLine1.Length < 3)
					{
						var str = new System.Text.StringBuilder();
						str.AppendFormat(Properties.Resources.FIELD_REQUIRED, "AddressLine1", "3");
						errors.Add(str.ToString());
					}
				}
				if (filter.AddressLine2 != string.Empty)
				{
					maxSearchParams--;
					if (filter.AddressLine2.Length < 3)
					{
						var str = new System.Text.StringBuilder();
						str.AppendFormat(Properties.Resources.FIELD_REQUIRED, "AddressLine2", "3");
						errors.Add(str.ToString());
					}
				}
				if (filter.City != string.Empty)
				{
					maxSearchParams--;
					if (filter.City.Length < 3)
					{
						var str = new System.Text.StringBuilder();
						str.AppendFormat(Properties.Resources.FIELD_REQUIRED, "City", "3");
						errors.Add(str.ToString());
					}
				}
				
				if (filter.PhoneNumber != string.Empty)
				{
					maxSearchParams--;
					if (filter.PhoneNumber.Length < 3)
					{
						var str = new System.Text.StringBuilder();
						str.AppendFormat(Properties.Resources.FIELD_REQUIRED, "PhoneNumber", "3");
						errors.Add(str.ToString());
					}
				}
				if (filter.ZipCode != string.Empty)
				{
					maxSearchParams--;
				}
				if (filter.SearchType == RETAIL_PHARMACY && filter.State != string.Empty)
				{
					maxSearchParams--;
				}

				if (maxSearchParams == maxCount)
				{
					errors.Add(Properties.Resources.CRITERIA_REQUIRED);
				}
				result.Errors = errors;

			}
			else
			{
				// For a radius search, a ZIP code, if given, must be exactly five characters.
				// Without one, both city and state are needed, and the city must have at least
				// three characters.
				if (filter.ZipCode != string.Empty && filter.ZipCode.Length != 5)
				{
					var str = new System.Text.StringBuilder();
					str.AppendFormat(Properties.Resources.ZIP_LENGTH);
					errors.Add(str.ToString());
				}

				if (filter.ZipCode == string.Empty)
				{
					if (filter.City != string.Empty && filter.State != string.Empty)
					{
						if (filter.City.Length < 3)
						{
							var str = new System.Text.StringBuilder();
							str.AppendFormat(Properties.Resources.FIELD_REQUIRED, "City", "3");
							errors.Add(str.ToString());
						}
					}
					else
					{
						errors.Add(Properties.Resources.ZIP_REQUIRED);
					}
				}

				result.Errors = errors;
			}
			// This changes the caller's criteria object and runs even when errors were found. ZIP
			// code is left in its original case.
			filter.Name = filter.Name.ToLower();
			filter.AddressLine1 = filter.AddressLine1.ToLower();
			filter.AddressLine2 = filter.AddressLine2.ToLower();
			filter.City = filter.City.ToLower();
			filter.PhoneNumber = filter.PhoneNumber.ToLower();
			filter.State = filter.State.ToLower();
		}

		/// <summary>
		/// Converts each matching ZIP-code entry to a unit vector, averages the vectors and
		/// converts the mean back to degrees. City and state must match exactly, ignoring case.
		/// </summary>
		private GeoLocation GetGeoLocation(string state, string city)
		{
			IList<GeoLocation> listGeoLocations =
				ListCache.Lists.ZipCodes.Where(z => z.State.ToLower().Equals(state.ToLower()) && z.City.ToLower().Equals(city.ToLower())).Select(z => new GeoLocation()
				{
					Latitude = z.Latitude,
					longitude = z.longitude
				}).ToList();
			int size = listGeoLocations.Count;
			double x = 0;
			double y = 0;
			double z = 0;
			// With no matching entries, latitude and longitude both come back as 0.
			if (size != 0)
			{
				foreach (var item in listGeoLocations)
				{
					// convert coordinates to radians
					double latitude = item.Latitude * Math.PI / 180;
					double longitude = item.longitude * Math.PI / 180;

					// convert coordinates to cartesian
					double x1 = Math.Cos(latitude) * Math.Cos(longitude);
					double y1 = Math.Cos(latitude) * Math.Sin(longitude);
					double z1 = Math.Sin(latitude);

					x += x1;
					y += y1;
					z += z1;
				}
				// For example, points at latitude 0 with longitudes 0 and 90 give vectors (1,0,0)
				// and (0,1,0), which average to (0.5,0.5,0).
				x = x / size;
				y = y / size;
				z = z / size;

				// That example yields longitude 45 and latitude 0. Averaging vectors instead of
				// angles keeps longitudes 179 and -179 centred on 180 rather than 0.
				double centralLongitude = Math.Atan2(y, x);
				double centralSquareRoot = Math.Sqrt(x * x + y * y);
				double centralLatitude = Math.Atan2(z, centralSquareRoot);

				return new GeoLocation
				{
					Latitude = centralLatitude * 180 / Math.PI,
					longitude = centralLongitude * 180 / Math.PI
				};
			}
			return new GeoLocation
			{
				Latitude = 0.0,
				longitude = 0.0
			};
		}

		/// <summary>
		/// Forwards to the data-access layer and disposes it once the answer is returned.
		/// </summary>
		[OperationBehavior(TransactionScopeRequired = false)]
		public bool MailOrderPermssion(Guid patientId)
		{
			var dal = CreateService<IPharmacyDataAccess>();
			using (dal as IDisposable)
			{
				return dal.PatientHasMailOrderPersmission(patientId);
			}
		}
    }
	/// <summary>
	/// A latitude and longitude pair in degrees. It holds each ZIP-code entry's coordinates and the
	/// computed centroid.
	/// </summary>
	public class GeoLocation
	{
		public double Latitude { get; set; }
		public double longitude { get; set; }
	}
}
