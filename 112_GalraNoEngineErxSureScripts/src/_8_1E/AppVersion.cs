/*
 * Describes the running application with a fixed vendor name and application name, plus the
 * product version read from the file version resource of the assembly this class is compiled into.
 */
using System.Diagnostics;
using System.Reflection;

namespace GalraNo.Engine.Erx.SureScripts._8_1E
{
	public class AppVersion
	{
		#region Constructors
        public AppVersion()
		{
			this.LoadInitialValues();
		}
		#endregion

		#region Properties
		public string ApplicationVersion { get; set; }
		 
		public string AppName { get; set; }

		public string VendorName { get; set; }
		#endregion

		#region Methods
		/// <summary>
		/// The constructor calls this, and calling it again overwrites any values a caller has set
		/// since.
		/// </summary>
		public void LoadInitialValues()
		{
			this.VendorName = "GalraNo Healthcare";
			this.AppName = "GalraNo EMR";

			// get the actual assembly
			Assembly objAssembly = System.Reflection.Assembly.GetExecutingAssembly();
			// ProductVersion comes from the assembly file's version resource, not from the
			// assembly's own version number.
			FileVersionInfo objFileVersionInfo = FileVersionInfo.GetVersionInfo(objAssembly.Location);

			this.ApplicationVersion = objFileVersionInfo.ProductVersion;

		}
		#endregion

	}

}
