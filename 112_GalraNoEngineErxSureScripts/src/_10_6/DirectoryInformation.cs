/*
 * Holds account, portal and service-level details with an active time window; the strings start
 * empty and both times start at Utility.DefaultDate().
 */
namespace GalraNo.Engine.Erx.SureScripts._10_6
{
	using System;

	public class DirectoryInformation
	{
		public DateTime ActiveEndTime
		{
			get;
			set;
		}
		public DateTime ActiveStartTime
		{
			get;
			set;
		}
		public string ServiceLevel
		{
			get;
			set;
		}
		public string AccountID
		{
			get;
			set;
		}
		public string PortalID
		{
			get;
			set;
		}
		public DirectoryInformation()
		{
			PortalID = string.Empty;
			AccountID = string.Empty;
			ServiceLevel = string.Empty;
			ActiveStartTime = Utility.DefaultDate();
			ActiveEndTime = Utility.DefaultDate();
		}
	}
}
