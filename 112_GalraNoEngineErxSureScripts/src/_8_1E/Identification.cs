/*
 * Pairs an identifier value with its type and turns the type into a fixed name such as "NPI" or
 * "DEANumber". IdentificationCollection is a typed list of these objects.
 */
using System;
using System.Collections.Generic;

namespace GalraNo.Engine.Erx.SureScripts._8_1E
{
	/// <summary>
	/// Summary description for Identification.
	/// </summary>
	public class Identification
	{
		#region Constructors

		/// <summary>
		/// Unknown has no case in IDTypeString, so a fresh object reports "??".
		/// </summary>
		public Identification()
		{
			this.Id = string.Empty;
			this.IdType = enumSureScriptsIDType.Unknown;
		}

		/// <summary>
		/// Stores the arguments as given. A null id stays null, unlike the parameterless
		/// constructor, which uses an empty string.
		/// </summary>
		public Identification(string id, enumSureScriptsIDType type)
		{
			this.Id = id;
			this.IdType = type;
		}

		#endregion

		#region Properties
		/// <summary>
		/// ID Value
		/// </summary>
		public string Id { get; set; }

		/// <summary>
		/// Type of the ID above
		/// </summary>
		public enumSureScriptsIDType IdType { get; set; }

		/// <summary>
		/// Most names drop the leading "e" and switch to mixed case, but some add to the name, for
		/// example eNCPDP gives "NCPDPID". Others reshape it, for example eMEDICAL_RECORD_NUMBER
		/// gives "MedicalRecordNumber". An enum member without a case here comes out as "??".
		/// </summary>
		public string IDTypeString
		{
			get
			{
				string typeStr;

				switch (this.IdType)
				{
					case enumSureScriptsIDType.eBIN_LOCATION_NUMBER:
						typeStr = "BINLocationNumber";
						break;
					case enumSureScriptsIDType.eDEA_NUMBER:
						typeStr = "DEANumber";
						break;
					case enumSureScriptsIDType.eDENTIST_LICENSE_NUMBER:
						typeStr = "DentistLicenseNumber";
						break;
					case enumSureScriptsIDType.eFILE_ID:
						typeStr = "FileID";
						break;
					case enumSureScriptsIDType.eHIN:
						typeStr = "HIN";
						break;
					case enumSureScriptsIDType.eMEDICAID_NUMBER:
						typeStr = "MedicaidNumber";
						break;
					case enumSureScriptsIDType.eMEDICARE_NUMBER:
						typeStr = "MedicareNumber";
						break;
					case enumSureScriptsIDType.eNAIC_CODE:
						typeStr = "NAICCode";
						break;
					case enumSureScriptsIDType.eNCPDP:
						typeStr = "NCPDPID";
						break;
					case enumSureScriptsIDType.eNPI:
						typeStr = "NPI";
						break;
					case enumSureScriptsIDType.ePAYER_ID:
						typeStr = "PayerID";
						break;
					case enumSureScriptsIDType.ePPO_NUMBER:
						typeStr = "PPONumber";
						break;
					case enumSureScriptsIDType.ePRIOR_AUTHORIZATION:
						typeStr = "PriorAuthorization";
						break;
					case enumSureScriptsIDType.ePROMOTION_NUMBER:
						typeStr = "PromotionNumber";
						break;
					case enumSureScriptsIDType.eSECONDARY_COVERAGE:
						typeStr = "SecondaryCoverage";
						break;
					case enumSureScriptsIDType.eSOCIAL_SECURITY:
						typeStr = "SocialSecurity";
						break;
					case enumSureScriptsIDType.eSPI:
						typeStr = "SPI";
						break;
					case enumSureScriptsIDType.eSTATE_LICENSE_NUMBER:
						typeStr = "StateLicenseNumber";
						break;
					case enumSureScriptsIDType.eUPIN:
						typeStr = "UPIN";
						break;
					case enumSureScriptsIDType.ePlanNumber:
						typeStr = "PlanNumber";
						break;
					case enumSureScriptsIDType.eGroupNumber:
						typeStr = "GroupNumber";
						break;
					case enumSureScriptsIDType.eCardHolderID:
						typeStr = "CardHolderID";
						break;
					case enumSureScriptsIDType.eMutuallyDefined:
						typeStr = "MutuallyDefined";
						break;
					case enumSureScriptsIDType.ePersonCode:
						typeStr = "PersonCode";
						break;
					case enumSureScriptsIDType.eFormularyList:
						typeStr = "FormularyList";
						break;
					case enumSureScriptsIDType.eCoverageListID:
						typeStr = "CoverageListID";
						break;
					case enumSureScriptsIDType.eCoPayID:
						typeStr = "CoPayID";
						break;
					case enumSureScriptsIDType.ePersonalIDNumber:
						typeStr = "PersonalIDNumber";
						break;
					case enumSureScriptsIDType.eFacilityNumber:
						typeStr = "FacilityNumber";
						break;
					case enumSureScriptsIDType.eContractNumber:
						typeStr = "ContractNumber";
						break;
					case enumSureScriptsIDType.eElectronicDevicePin:
						typeStr = "ElectronicDevicePin";
						break;
					case enumSureScriptsIDType.eHCFA:
						typeStr = "HCFA";
						break;
					case enumSureScriptsIDType.eUserID:
						typeStr = "UserID";
						break;
					case enumSureScriptsIDType.eFacilityNetworkNumber:
						typeStr = "FacilityNetworkNumber";
						break;
					case enumSureScriptsIDType.eTIN:
						typeStr = "TIN";
						break;
					case enumSureScriptsIDType.eSubmitterNumber:
						typeStr = "SubmitterNumber";
						break;
					case enumSureScriptsIDType.eProviderUID:
						typeStr = "ProviderUID";
						break;
					case enumSureScriptsIDType.eMEDICAL_RECORD_NUMBER:
						typeStr = "MedicalRecordNumber";
						break;					
					// Reached by Unknown, by any member not listed above and by any integer cast
					// to the enum.
					default:
						typeStr = "??";
						break;
				}

				return typeStr;
			}
		}
		#endregion
	}

	/// <summary>
	/// Typed wrapper over CollectionBase. Duplicates are kept, adding null throws
	/// ArgumentNullException, and removing an item that is not in the list throws
	/// ArgumentException.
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

		/// <summary>
		/// Read-only indexer. To replace an item, a caller removes it and adds another, which puts
		/// the new item at the end.
		/// </summary>
		public Identification this[int index]
		{
			get { return (Identification)this.List[index]; }
		}

		/// <summary>
		/// Each ArrayList element is cast to Identification. An element of another type throws
		/// InvalidCastException, and the items before it stay added.
		/// </summary>
		public void AddRange(System.Collections.ArrayList Identifications)
		{
			foreach (Identification id in Identifications)
			{
				this.Add(id);
			}
		}
	}
}
