using System;

namespace GalraNo.DataAccess.Appointments
{
	/// <summary>
	/// Converts values for use in 
	/// appointment queries.
	/// </summary>
	public static class ApptsDAConverter
	{
		/// <summary>
		/// Formats a date as yyyyMMdd.
		/// </summary>
		public static string ToShortDateString(DateTime date)
		{
			// Uses the current culture's calendar; in a non-Gregorian culture the year would not
			// come out Gregorian.
			return date.ToString("yyyyMMdd");
		}
	}
}
