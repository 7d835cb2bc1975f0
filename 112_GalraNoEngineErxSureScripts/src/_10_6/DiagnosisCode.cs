/*
 * Pairs a code value with a qualifier naming its code system; both start as empty strings.
 */
namespace GalraNo.Engine.Erx.SureScripts._10_6
{
	public class DiagnosisCode
	{
		#region Public Const
		/// <summary>
		/// Qualifier is a plain string whose setter accepts anything, so these constants are just
		/// the values callers are expected to assign.
		/// </summary>
		public static readonly string QUALIFIER_ICD9 = "ICD-9";
		public static readonly string QUALIFIER_ICD10 = "ICD-10";
		#endregion

		#region Private Variables
		string msValue;
		string msQualifier;
		#endregion

		#region Public Properties
		public string Qualifier
		{
			get { return msQualifier; }
			set { msQualifier = value; }
		}

		public string Value
		{
			get { return msValue; }
			set { msValue = value; }
		}
		#endregion

		public DiagnosisCode()
		{
			msValue = string.Empty;
			msQualifier = string.Empty;
		}
	}
}
