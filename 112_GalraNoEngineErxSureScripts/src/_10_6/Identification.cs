/*
 * Pairs an identifier value with its kind and turns the kind into a fixed name string.
 * IdentificationCollection keeps an ordered, typed list of these on top of CollectionBase.
 */
namespace GalraNo.Engine.Erx.SureScripts._10_6
{
	public class Identification
	{
		/// <summary>
		/// A new identification has an empty Id and kind Unknown, so IDTypeString gives "??" until
		/// IdType is set.
		/// </summary>
		public Identification()
		{
			Id = string.Empty;
			IdType = enumSureScriptsIDType.Unknown;
		}
		/// <summary>
		/// Stores the arguments as given; a null id stays null.
		/// </summary>
		public Identification(string id, enumSureScriptsIDType type)
		{
			Id = id;
			IdType = type;
		}

		public string Id
		{
			get;
			set;
		}
		public enumSureScriptsIDType IdType
		{
			get;
			set;
		}
		/// <summary>
		/// Each listed kind maps to a name written out by hand, not derived from the enum member's
		/// name. A new enum member therefore needs its own case here, or it falls through to "??".
		/// </summary>
		public string IDTypeString
		{
			get
			{
				string sTypeStr;

				switch (IdType)
				{
					case enumSureScriptsIDType.eBIN_LOCATION_NUMBER:
						sTypeStr = "BINLocationNumber";
						break;
					case enumSureScriptsIDType.eDEA_NUMBER:
						sTypeStr = "DEANumber";
						break;
					case enumSureScriptsIDType.eDENTIST_LICENSE_NUMBER:
						sTypeStr = "DentistLicenseNumber";
						break;
					case enumSureScriptsIDType.eFILE_ID:
						sTypeStr = "FileID";
						break;
					case enumSureScriptsIDType.eHIN:
						sTypeStr = "HIN";
						break;
					case enumSureScriptsIDType.eMEDICAID_NUMBER:
						sTypeStr = "MedicaidNumber";
						break;
					case enumSureScriptsIDType.eMEDICARE_NUMBER:
						sTypeStr = "MedicareNumber";
						break;
					case enumSureScriptsIDType.eNAIC_CODE:
						sTypeStr = "NAICCode";
						break;
					// The name differs from the enum member here: eNCPDP gives "NCPDPID", not
					// "NCPDP".
					case enumSureScriptsIDType.eNCPDP:
						sTypeStr = "NCPDPID";
						break;
					case enumSureScriptsIDType.eNPI:
						sTypeStr = "NPI";
						break;
					case enumSureScriptsIDType.ePAYER_ID:
						sTypeStr = "PayerID";
						break;
					case enumSureScriptsIDType.ePPO_NUMBER:
						sTypeStr = "PPONumber";
						break;
					case enumSureScriptsIDType.ePRIOR_AUTHORIZATION:
						sTypeStr = "PriorAuthorization";
						break;
					case enumSureScriptsIDType.ePROMOTION_NUMBER:
						sTypeStr = "PromotionNumber";
						break;
					case enumSureScriptsIDType.eSECONDARY_COVERAGE:
						sTypeStr = "SecondaryCoverage";
						break;
					case enumSureScriptsIDType.eSOCIAL_SECURITY:
						sTypeStr = "SocialSecurity";
						break;
					case enumSureScriptsIDType.eSPI:
						sTypeStr = "SPI";
						break;
					case enumSureScriptsIDType.eSTATE_LICENSE_NUMBER:
						sTypeStr = "StateLicenseNumber";
						break;
					case enumSureScriptsIDType.eUPIN:
						sTypeStr = "UPIN";
						break;
					case enumSureScriptsIDType.ePlanNumber:
						sTypeStr = "PlanNumber";
						break;
					case enumSureScriptsIDType.eGroupNumber:
						sTypeStr = "GroupNumber";
						break;
					case enumSureScriptsIDType.eCardHolderID:
						sTypeStr = "CardHolderID";
						break;
					case enumSureScriptsIDType.eMutuallyDefined:
						sTypeStr = "MutuallyDefined";
						break;
					case enumSureScriptsIDType.ePersonCode:
						sTypeStr = "PersonCode";
						break;
					case enumSureScriptsIDType.eFormularyList:
						sTypeStr = "FormularyList";
						break;
					case enumSureScriptsIDType.eCoverageListID:
						sTypeStr = "CoverageListID";
						break;
					case enumSureScriptsIDType.eCoPayID:
						sTypeStr = "CoPayID";
						break;
					case enumSureScriptsIDType.ePersonalIDNumber:
						sTypeStr = "PersonalIDNumber";
						break;
					case enumSureScriptsIDType.eFacilityNumber:
						sTypeStr = "FacilityNumber";
						break;
					case enumSureScriptsIDType.eContractNumber:
						sTypeStr = "ContractNumber";
						break;
					case enumSureScriptsIDType.eElectronicDevicePin:
						sTypeStr = "ElectronicDevicePin";
						break;
					case enumSureScriptsIDType.eHCFA:
						sTypeStr = "HCFA";
						break;
					case enumSureScriptsIDType.eUserID:
						sTypeStr = "UserID";
						break;
					case enumSureScriptsIDType.eFacilityNetworkNumber:
						sTypeStr = "FacilityNetworkNumber";
						break;
					case enumSureScriptsIDType.eTIN:
						sTypeStr = "TIN";
						break;
					case enumSureScriptsIDType.eSubmitterNumber:
						sTypeStr = "SubmitterNumber";
						break;
					case enumSureScriptsIDType.eProviderUID:
						sTypeStr = "ProviderUID";
						break;
					// Likewise eMEDICAL_RECORD_NUMBER becomes "MedicalRecordNumber", in the same
					// mixed-case style as the other names.
					case enumSureScriptsIDType.eMEDICAL_RECORD_NUMBER:
						sTypeStr = "MedicalRecordNumber";
						break;
					default:
						sTypeStr = "??";
						break;
				}

				return sTypeStr;
			}
		}

	}

	/// <summary>
	/// Add, Remove and the indexer work on CollectionBase's inner list; the indexer casts on read
	/// and throws ArgumentOutOfRangeException for a bad index.
	/// </summary>
	public class IdentificationCollection : System.Collections.CollectionBase
	{
		public void Add(Identification id)
		{
			this.List.Add(id);
		}

		public void Remove(Identification id)
		{
			this.List.Remove(id);
		}

		public Identification this[int index]
		{
			get
			{
				return ((Identification)this.List[index]);
			}
		}

		/// <summary>
		/// Adds items one at a time in the list's order. A null list throws before anything is
		/// added, and a non-Identification element throws InvalidCastException after the earlier
		/// items are already in.
		/// </summary>
		public void AddRange(System.Collections.ArrayList Identifications)
		{
			foreach (Identification id in Identifications)
			{
				Add(id);
			}
		}
	}
}
