/*
 * Builds the fixed license catalogs the engine works from: a 100-slot Product table, a 55-slot
 * Limit table and a 2-entry DBMS table, each built as a new array on every call. Products are tied
 * to limits only through the eLimit values in their ProductLimits lists. Those same eLimit values
 * are the LimitID keys of the Limit table, and each one placed in a product list has an entry
 * there. Array positions come from explicit indexes, not from statement order, and a slot that is
 * never assigned stays as a freshly constructed object. The three methods share no state and can
 * be called in any order.
 */
using GalraNo.Contract.License;

namespace GalraNo.Engine.License
{
	/// <summary>
	/// Holds no fields, so nothing carries over between calls. Each method allocates and fills its
	/// own arrays, and a caller that changes a returned table does not affect what later calls
	/// return.
	/// </summary>
	internal static class LicenseHelper
	{
		/// <summary>
		/// Returns 100 products addressed by position. Slots 0 to 34, 36 and 98 are filled; 35, 37
		/// to 97 and 99 stay as new Product objects whose only set field is ParentProduct. Products
		/// given neither limits nor a parent, such as CCIEdits at 10, keep whatever Product gives
		/// them by default.
		/// </summary>
		public static Product[] InitializeProducts()
		{
			// The length caps usable indexes at 0 to 99. The Report Server at 98 already sits near
			// the top, so an entry placed at 100 or beyond would throw IndexOutOfRangeException
			// when its assignment runs.
			Product[] products = new Product[100];
			// Used as a builder that is handed to products by reference. The product stores this
			// very list, so each product block must allocate a new one before adding. Without that
			// step, the next block's Add calls would extend the list already stored on the
			// previous product.
			System.Collections.Generic.List<eLimit> limitList = new System.Collections.Generic.List<eLimit>();

			// Creating every object up front keeps the indexed field assignments below from
			// dereferencing null. It also means the empty slots are real Product instances rather
			// than nulls.
			for (int count = 0; count < products.Length; count++)
			{
				products[count] = new Product();
				// Every product starts with ParentProduct set to -1 cast to eProduct. Only the EHR
				// add-ons at 17 to 21, 23 and 25 to 27 replace it with eProduct.EHR, so all other
				// products and all empty slots keep this value.
				products[count].ParentProduct = (eProduct)(- 1); 
			}


			//fill EPM products
			products[0].ProductID            = eProduct.EPM;
			products[0].ProductName          = "EPM";
			products[0].ProductDescription   = "Enterprise Practice Management";
			// EPM fills the list allocated at the top of the method instead of a new one. That is
			// possible only because no earlier product has stored it yet.
			limitList.Add(eLimit.EPMEnterpriseLimit);
			limitList.Add(eLimit.EPMPracticeLimit);
			limitList.Add(eLimit.EPMProviderLimit);
			limitList.Add(eLimit.EPMUserLimit);
			limitList.Add(eLimit.EPMPartTimeProviderLimit);
			limitList.Add(eLimit.EPMWorkstationLimit);
			limitList.Add(eLimit.EPMMidLevelProviderLimit);
			// From here products[0].ProductLimits and limitList are the same object, which is why
			// the EHR block allocates before its first Add.
			products[0].ProductLimits = limitList;

			// EHR products
			limitList = new System.Collections.Generic.List<eLimit>();
			// The product ID is EHR, but its name is "EMR" and its limits are the EMR-prefixed
			// eLimit values, so lookups by ID and by name use different spellings for the same
			// entry.
			products[1].ProductID            = eProduct.EHR;
			products[1].ProductName          = "EMR";
			products[1].ProductDescription   = "Electronic Health Records";
			limitList.Add(eLimit.EMREnterpriseLimit);
			limitList.Add(eLimit.EMRPracticeLimit);
			limitList.Add(eLimit.EMRProviderLimit);
			limitList.Add(eLimit.EMRUserLimit);
			limitList.Add(eLimit.EMRPartTimeProviderLimit);
			limitList.Add(eLimit.EMRWorkstationLimit);
			limitList.Add(eLimit.EMRMidLevelProviderLimit);
			products[1].ProductLimits = limitList;

			// PDA products
			limitList = new System.Collections.Generic.List<eLimit>();
			products[2].ProductID            = eProduct.PDA;
			products[2].ProductName          = "PDA";
			products[2].ProductDescription   = "GalraNoPDA";
			limitList.Add(eLimit.PDAEnterpriseLimit);
			limitList.Add(eLimit.PDAPracticeLimit);
			limitList.Add(eLimit.PDAProviderLimit);
			limitList.Add(eLimit.PDAUserLimit);
			// PDA carries four limits, with no part-time provider, workstation or mid-level
			// provider entries.
			products[2].ProductLimits = limitList;

			// MED NEC products
			limitList = new System.Collections.Generic.List<eLimit>();
			products[3].ProductID            = eProduct.MedNec;
			products[3].ProductName          = "MEDNEC";
			products[3].ProductDescription   = "Medical Necessity";
			limitList.Add(eLimit.MNEnterpriseLimit);
			limitList.Add(eLimit.MNPracticeLimit);
			products[3].ProductLimits = limitList;

			// RTS products
			limitList = new System.Collections.Generic.List<eLimit>();
			products[4].ProductID            = eProduct.RTS;
			products[4].ProductName          = "RTS";
			products[4].ProductDescription   = "Real-time Transaction Server";
			limitList.Add(eLimit.RTSEnterpriseLimit);
			limitList.Add(eLimit.RTSPracticeLimit);
			limitList.Add(eLimit.RTSProviderLimit);
			products[4].ProductLimits = limitList;

			// PATED
			limitList = new System.Collections.Generic.List<eLimit>();
			products[5].ProductID            = eProduct.PatEd;
			products[5].ProductName          = "PATED";
			products[5].ProductDescription   = "Patient Education";
			// Patient Education has a single provider limit, whose Limit entry sits at index 42 in
			// InitializeLimits.
			limitList.Add(eLimit.PatEdProvider);
			products[5].ProductLimits = limitList;

			// EAS products
			limitList = new System.Collections.Generic.List<eLimit>();
			products[6].ProductID             = eProduct.EAS;
			products[6].ProductName           = "EAS";
			products[6].ProductDescription    = "Enterprise Appointment Scheduling";
			limitList.Add(eLimit.EASEnterpriseLimit);
			limitList.Add(eLimit.EASPracticeLimit);
			limitList.Add(eLimit.EASProviderLimit);
			limitList.Add(eLimit.EASUserLimit);
			limitList.Add(eLimit.EASPartTimeProviderLimit);
			limitList.Add(eLimit.EASWorkstationLimit);
			// EAS has six limits; unlike EPM and EHR it has no mid-level provider limit.
			products[6].ProductLimits = limitList;

			//NCS Conv Util
			products[7].ProductID          = eProduct.NCSConversionUtil;
			products[7].ProductName        = "NCSCONUTIL";
			products[7].ProductDescription = "NCS Conversion Util";
			// This list is not stored on products[7]. The GaldaRel block below adds to it and
			// assigns it to products[8].
			limitList = new System.Collections.Generic.List<eLimit>();	// No limits

			// GaldaRel
			products[8].ProductID = eProduct.GaldaRel; 
			products[8].ProductName = "GALDAREL"; 
			products[8].ProductDescription = "GaldaRel"; 
			// This Add goes into the list allocated in the NCS block above. If that allocation
			// were dropped, GaldaRelProvider would be appended to the list already stored on
			// products[6]. EAS would then hold seven limits and share its list object with
			// GaldaRel.
			limitList.Add(eLimit.GaldaRelProvider);
			products[8].ProductLimits = limitList; 

			// FastForward
			products[9].ProductID          = eProduct.CHADDRUPD;
			products[9].ProductName        = "CHADDRUPD";
			products[9].ProductDescription = "Fast Forward";
			// Hide is set only on this entry; every other product keeps Product's default for it.
			products[9].Hide               = true;

			// CCI Edits
			products[10].ProductID                 = eProduct.CCIEdits;
			products[10].ProductName               = "CCIEDITS";
			products[10].ProductDescription        = "CCI Edits";

			// Basic Chart Tracking
			products[12].ProductID                 = eProduct.BasicCT;
			products[12].ProductName               = "BASICCT";
			products[12].ProductDescription        = "Basic Chart Tracking";

			// Advanced Chart Tracking
			products[13].ProductID                 = eProduct.AdvancedCT;
			products[13].ProductName               = "ADVANCEDCT";
			products[13].ProductDescription        = "Advanced Chart Tracking";

			// ICS products
			limitList = new System.Collections.Generic.List<eLimit>();
			// ICS is written after indexes 12 and 13 but lands at 11, because only the index
			// decides where an entry lives. Reordering these blocks does not move anything, but
			// changing an index does.
			products[11].ProductID          = eProduct.ImageControl;
			products[11].ProductName        = "ICS";
			products[11].ProductDescription = "Imaging Control System";
			limitList.Add(eLimit.ICSUserLimit);
			limitList.Add(eLimit.ICSWorkstationLimit);
			products[11].ProductLimits      = limitList;

			//Dashboard
			limitList = new System.Collections.Generic.List<eLimit>();
			// Dashboard is written before 28 to 32 but lands at 33. Its limit DASHUserLimit lives
			// at index 47 of the Limit table, which shows that positions in the two tables are
			// unrelated.
			products[33].ProductID          = eProduct.DashBoard;
			products[33].ProductName        = "DASH";
			products[33].ProductDescription = "Enterprise Dashboard";
			limitList.Add(eLimit.DASHUserLimit);
			products[33].ProductLimits      = limitList;

			//ICS Barcode Reader
			limitList = new System.Collections.Generic.List<eLimit>();
			products[28].ProductID          = eProduct.ManualBarcoding;
			products[28].ProductName        = "ICSBAR";
			products[28].ProductDescription = "ICS Barcode Engine";
			limitList.Add(eLimit.ICSBARUSER);
			limitList.Add(eLimit.ICSBARWS);
			products[28].ProductLimits      = limitList;

			//ICS OCR
			limitList = new System.Collections.Generic.List<eLimit>();
			products[29].ProductID          = eProduct.AutomatedOCR;
			products[29].ProductName        = "ICSOCR";
			products[29].ProductDescription = "ICS OCR Engine";
			limitList.Add(eLimit.ICSOCRUSER);
			limitList.Add(eLimit.ICSOCRWS);
			products[29].ProductLimits      = limitList;

			//Optik
			limitList = new System.Collections.Generic.List<eLimit>();
			products[14].ProductID          = eProduct.Optik;
			products[14].ProductName        = "OPTIK";
			products[14].ProductDescription = "Optik";
			limitList.Add(eLimit.OPTIKLX);
			products[14].ProductLimits      = limitList;

			//ICSRS
			limitList = new System.Collections.Generic.List<eLimit>();
			products[15].ProductID         = eProduct.ICSRS;
			products[15].ProductName       = "ICSRS";
			products[15].ProductDescription = "ICS Remote Scanning Server";
			limitList.Add(eLimit.ICSRSWorkstationLimit);
			products[15].ProductLimits      = limitList;

			//EHR Express / EMR
			limitList = new System.Collections.Generic.List<eLimit>();
			products[16].ProductID          = eProduct.EHREXPRESS;
			products[16].ProductName        = "EMREXP";
			products[16].ProductDescription = "EHR Express";
			// EHR Express gets its own new list holding the same seven EMR limits as EHR at index
			// 1. Both products share limit IDs but not the list object, so changing one list
			// leaves the other unchanged.
			limitList.Add(eLimit.EMREnterpriseLimit);
			limitList.Add(eLimit.EMRPracticeLimit);
			limitList.Add(eLimit.EMRProviderLimit);
			limitList.Add(eLimit.EMRUserLimit);
			limitList.Add(eLimit.EMRPartTimeProviderLimit);
			limitList.Add(eLimit.EMRWorkstationLimit);
			limitList.Add(eLimit.EMRMidLevelProviderLimit);
			products[16].ProductLimits = limitList;

			//Document Format
			products[17].ProductID          = eProduct.DocumentFormatting;
			products[17].ProductName        = "DOCFMT";
			products[17].ProductDescription = "Document Format";
			// The add-ons with ParentProduct set to EHR (17 to 21, 23 and 25 to 27) are never
			// given a ProductLimits list. The parent link is the only relation this method gives
			// them.
			products[17].ParentProduct      = eProduct.EHR;

			//Document Import Export
			products[18].ProductID          = eProduct.DocumentImportExport;
			products[18].ProductName        = "DOCIE";
			products[18].ProductDescription = "Document Import/Export";
			products[18].ParentProduct      = eProduct.EHR;

			//Template Editor
			products[19].ProductID          = eProduct.TemplateEditor;
			products[19].ProductName        = "TMPED";
			products[19].ProductDescription = "Template Editor";
			products[19].ParentProduct      = eProduct.EHR;

			//Template Import Export
			products[20].ProductID          = eProduct.TemplateImportExport;
			products[20].ProductName        = "TMPIE";
			products[20].ProductDescription = "Template Import/Export";
			products[20].ParentProduct      = eProduct.EHR;

			//Fax
			products[21].ProductID          = eProduct.Fax;
			products[21].ProductName        = "FAX";
			products[21].ProductDescription = "Faxing";
			products[21].ParentProduct      = eProduct.EHR;

			//Formulary
			limitList = new System.Collections.Generic.List<eLimit>();
			products[22].ProductID          = eProduct.FORMULARY;
			products[22].ProductName        = "FORM";
			products[22].ProductDescription = "Formularies";
			limitList.Add(eLimit.FormularyProvider);
			products[22].ProductLimits      = limitList;

			//ACP-PIER
			products[23].ProductID          = eProduct.ACPPIER;
			products[23].ProductName        = "ACPPR";
			products[23].ProductDescription = "ACP/PIER";
			products[23].ParentProduct      = eProduct.EHR;

			//RTF File Monitor
			limitList = new System.Collections.Generic.List<eLimit>();
			products[24].ProductID          = eProduct.RTF;
			products[24].ProductName        = "RTFFM";
			products[24].ProductDescription = "RTF File Monitor";
			limitList.Add(eLimit.RTFFMProvider);
			products[24].ProductLimits      = limitList;

			//ICSI
			products[25].ProductID          = eProduct.ICSI;
			products[25].ProductName        = "IMG";
			products[25].ProductDescription = "EHR Imaging";
			products[25].ParentProduct      = eProduct.EHR;
			// Region Editor
			products[26].ProductID          = eProduct.RegionEditor;
			products[26].ProductName        = "REGED";
			products[26].ProductDescription = "Region Editor";
			products[26].ParentProduct      = eProduct.EHR;
			// Note Monitor
			products[27].ProductID          = eProduct.NoteMonitor;
			products[27].ProductName        = "NOTEM";
			products[27].ProductDescription = "Note Monitor";
			products[27].ParentProduct      = eProduct.EHR;

			//Patient Sync Tool
			limitList = new System.Collections.Generic.List<eLimit>();
			// Patient Sync is written before Vision Web but lands at 31, one slot after Vision Web
			// at 30.
			products[31].ProductID          = eProduct.PatientSync;
			products[31].ProductName        = "PATSYNC";
			products[31].ProductDescription = "Patient Sync";
			limitList.Add(eLimit.PatSyncUser);
			products[31].ProductLimits      = limitList;

			//Vision Web
			products[30].ProductID          = eProduct.VisionWeb;
			products[30].ProductName        = "VISWEB";
			products[30].ProductDescription = "Vision Web";

			//NG patient edit engine
			limitList = new System.Collections.Generic.List<eLimit>();
			products[32].ProductID          = eProduct.RealTimeEdits;
			products[32].ProductName        = "EEDITS";
			products[32].ProductDescription = "NG Real Time Edits";
			limitList.Add(eLimit.EEditsPracticeLimit);
			products[32].ProductLimits      = limitList;

			//Audit reporting tool
			products[34].ProductID          = eProduct.ART;
			products[34].ProductName        = "ART";
			// The Audit Reporting Tool at 34 gets neither limits nor a parent.
			products[34].ProductDescription = "Audit Reporting Tool";

			//Report server
			products[98].ProductID          = eProduct.RPTSVR;
			// Report Server is placed at 98 rather than next to the other entries. That leaves 35
			// and 37 to 97 as empty slots between the used range and this entry.
			products[98].ProductName        = "RPTSVR";
			products[98].ProductDescription = "Report Server";

			//Mobile Products
			limitList = new System.Collections.Generic.List<eLimit>();
			products[36].ProductID          = eProduct.Mobile;
			products[36].ProductName        = "MOBILE";
			// Mobile at 36 leaves slot 35 unfilled.
			products[36].ProductDescription = "Mobile";
			limitList.Add(eLimit.MobileUserLimit);
			products[36].ProductLimits      = limitList;

			// Clearing the local only drops this reference. Every list already stored on a product
			// stays reachable through that product's ProductLimits.
			limitList = null;

			return products;
		}

		/// <summary>
		/// Returns 55 limits addressed by position. Slots 0 to 34, 42 to 51 and 54 are filled; 35
		/// to 41, 52 and 53 get no assignments and reach the switch below with whatever LimitType
		/// Limit defaults to.
		/// </summary>
		public static Limit[] InitializeLimits()
		{
			// Index 54 is the highest one used, so a new limit at 55 or above needs a larger
			// array.
			Limit[] limits = new Limit[55];

			for (int count = 0; count < limits.Length; count++)
			{
				// Allocating every slot first keeps both the assignments below and the final
				// switch from dereferencing null, including for the empty slots.
				limits[count] = new Limit();
			}
			limits[0].LimitID               = eLimit.EPMEnterpriseLimit;
			limits[0].LimitName             = "EPMENT";
			limits[0].LimitDescription      = "EPM Enterprises";
			limits[0].LimitType             = eLimitType.Enterprise;
			limits[1].LimitID               = eLimit.EPMPracticeLimit;
			limits[1].LimitName             = "EPMPRAC";
			limits[1].LimitDescription      = "EPM Practices";
			limits[1].LimitType             = eLimitType.Practice;
			limits[2].LimitID               = eLimit.EPMProviderLimit;
			limits[2].LimitName             = "EPMPROV";
			limits[2].LimitDescription      = "EPM Providers";
			limits[2].LimitType             = eLimitType.Provider;
			limits[3].LimitID               = eLimit.EPMUserLimit;
			limits[3].LimitName             = "EPMUSER";
			limits[3].LimitDescription      = "EPM Users";
			limits[3].LimitType             = eLimitType.User;

			limits[4].LimitID               = eLimit.EMREnterpriseLimit;
			limits[4].LimitName             = "EMRENT";
			limits[4].LimitDescription      = "EHR Enterprises";
			limits[4].LimitType             = eLimitType.Enterprise;
			limits[5].LimitID               = eLimit.EMRPracticeLimit;
			limits[5].LimitName             = "EMRPRAC";
			limits[5].LimitDescription      = "EHR Practices";
			limits[5].LimitType             = eLimitType.Practice;
			limits[6].LimitID               = eLimit.EMRProviderLimit;
			limits[6].LimitName             = "EMRPROV";
			limits[6].LimitDescription      = "EHR Providers";
			limits[6].LimitType             = eLimitType.Provider;
			limits[7].LimitID               = eLimit.EMRUserLimit;
			limits[7].LimitName             = "EMRUSER";
			limits[7].LimitDescription      = "EHR Users";
			limits[7].LimitType             = eLimitType.User;

			limits[8].LimitID               = eLimit.MNEnterpriseLimit;
			limits[8].LimitName             = "MEDNECENT";
			limits[8].LimitDescription      = "MN Enterprises";
			limits[8].LimitType             = eLimitType.Enterprise;
			limits[9].LimitID               = eLimit.MNPracticeLimit;
			limits[9].LimitName             = "MEDNECPRAC";
			limits[9].LimitDescription      = "MN Practices";
			limits[9].LimitType             = eLimitType.Practice;
			// RTSConnLimit gets no LimitType, so the switch below handles it by Limit's default
			// type. It also appears in no product's limit list.
			limits[10].LimitID              = eLimit.RTSConnLimit;
			limits[10].LimitName            = "RTSCONN";
			limits[10].LimitDescription     = "RTS Connections";

			// PDA limits are spread out: enterprise at 32, practice at 33 and user at 34, while
			// providers take 11.
			limits[32].LimitID              = eLimit.PDAEnterpriseLimit;
			limits[32].LimitName            = "PDAENT";
			limits[32].LimitDescription     = "PDA Enterprises";
			limits[32].LimitType            = eLimitType.Enterprise;
			limits[33].LimitID              = eLimit.PDAPracticeLimit;
			limits[33].LimitName            = "PDAPRAC";
			limits[33].LimitDescription     = "PDA Practices";
			limits[33].LimitType            = eLimitType.Practice;
			limits[11].LimitID              = eLimit.PDAProviderLimit;
			limits[11].LimitName            = "PDAPROV";
			limits[11].LimitDescription     = "PDA Providers";
			limits[11].LimitType            = eLimitType.Provider;
			limits[34].LimitID              = eLimit.PDAUserLimit;
			limits[34].LimitName            = "PDAUSER";
			limits[34].LimitDescription     = "PDA Users";
			limits[34].LimitType            = eLimitType.User;
			limits[12].LimitID              = eLimit.EPMPartTimeProviderLimit;
			limits[12].LimitName            = "EPMPTPROV";
			limits[12].LimitDescription     = "EPM Part-time Providers";
			limits[12].LimitType            = eLimitType.PartTimeProvider;
			// ShowIfZero is set to false only for the part-time and mid-level provider limits at
			// 12, 13, 18, 22 and 23. Every other limit keeps the Limit default.
			limits[12].ShowIfZero           = false;

			limits[13].LimitID              = eLimit.EMRPartTimeProviderLimit;
			limits[13].LimitName            = "EMRPTPROV";
			limits[13].LimitDescription     = "EHR Part-time Providers";
			limits[13].LimitType            = eLimitType.PartTimeProvider;
			limits[13].ShowIfZero           = false;

			limits[14].LimitID              = eLimit.EASEnterpriseLimit;
			limits[14].LimitName            = "EASENT";
			limits[14].LimitDescription     = "EAS Enterprises";
			limits[14].LimitType            = eLimitType.Enterprise;
			limits[15].LimitID              = eLimit.EASPracticeLimit;
			limits[15].LimitName            = "EASPRAC";
			limits[15].LimitDescription     = "EAS Practices";
			limits[15].LimitType            = eLimitType.Practice;
			limits[16].LimitID              = eLimit.EASProviderLimit;
			limits[16].LimitName            = "EASPROV";
			limits[16].LimitDescription     = "EAS Providers";
			limits[16].LimitType            = eLimitType.Provider;
			limits[17].LimitID              = eLimit.EASUserLimit;
			limits[17].LimitName            = "EASUSER";
			limits[17].LimitDescription     = "EAS Users";
			limits[17].LimitType            = eLimitType.User;
			limits[18].LimitID              = eLimit.EASPartTimeProviderLimit;
			limits[18].LimitName            = "EASPTPROV";
			limits[18].LimitDescription     = "EAS Part-time Providers";
			limits[18].LimitType            = eLimitType.PartTimeProvider;
			limits[18].ShowIfZero           = false;
			limits[19].LimitID              = eLimit.EPMWorkstationLimit;
			limits[19].LimitName            = "EPMWS";
			limits[19].LimitDescription     = "EPM Workstations";
			limits[19].LimitType            = eLimitType.Workstation;

			limits[20].LimitID              = eLimit.EMRWorkstationLimit;
			limits[20].LimitName            = "EMRWS";
			limits[20].LimitDescription     = "EHR Workstations";
			limits[20].LimitType            = eLimitType.Workstation;
			limits[21].LimitID              = eLimit.EASWorkstationLimit;
			limits[21].LimitName            = "EASWS";
			limits[21].LimitDescription     = "EAS Workstations";
			limits[21].LimitType            = eLimitType.Workstation;
			limits[22].LimitID              = eLimit.EPMMidLevelProviderLimit;
			limits[22].LimitName            = "EPMMLPROV";
			limits[22].LimitDescription     = "EPM Mid-level Providers";
			limits[22].LimitType            = eLimitType.MidLevelProvider;
			limits[22].ShowIfZero           = false;

			limits[23].LimitID              = eLimit.EMRMidLevelProviderLimit;
			limits[23].LimitName            = "EMRMLPROV";
			limits[23].LimitDescription     = "EHR Mid-level Providers";
			limits[23].LimitType            = eLimitType.MidLevelProvider;
			limits[23].ShowIfZero           = false;

			limits[24].LimitID              = eLimit.RTSEnterpriseLimit;
			limits[24].LimitName            = "RTSENT";
			limits[24].LimitDescription     = "RTS Enterprises";
			limits[24].LimitType            = eLimitType.Enterprise;
			limits[25].LimitID              = eLimit.RTSPracticeLimit;
			limits[25].LimitName            = "RTSPRAC";
			limits[25].LimitDescription     = "RTS Practices";
			limits[25].LimitType            = eLimitType.Practice;
			limits[26].LimitID              = eLimit.RTSProviderLimit;
			limits[26].LimitName            = "RTS";
			limits[26].LimitDescription     = "RTS Providers";
			limits[26].LimitType            = eLimitType.Provider;
			// Dashboard users sit at 47 although they are written among the RTS and ICS entries.
			// Only the index fixes the position.
			limits[47].LimitID              = eLimit.DASHUserLimit;
			limits[47].LimitName            = "DASHUSER";
			limits[47].LimitDescription     = "Enterprise Dashboard Users";
			limits[47].LimitType            = eLimitType.User;

			limits[28].LimitID              = eLimit.ICSWorkstationLimit;
			limits[28].LimitName            = "ICSWS";
			limits[28].LimitDescription     = "ICS Workstations";
			limits[28].LimitType            = eLimitType.Workstation;
			limits[31].LimitID              = eLimit.ICSRSWorkstationLimit;
			limits[31].LimitName            = "ICSRSWS";
			limits[31].LimitDescription     = "ICS Remote Scanning Workstations";
			limits[31].LimitType            = eLimitType.Workstation;
			limits[27].LimitID              = eLimit.ICSUserLimit;
			limits[27].LimitName            = "ICSUSER";
			limits[27].LimitDescription     = "ICS Users";
			limits[27].LimitType            = eLimitType.User;
			limits[45].LimitID              = eLimit.ICSBARUSER;
			limits[45].LimitName            = "ICSBAR";
			limits[45].LimitDescription     = "ICS Barcode Users";
			limits[45].LimitType            = eLimitType.User;
			limits[29].LimitID              = eLimit.OPTIKLX;
			limits[29].LimitName            = "OPTIKWS";
			limits[29].LimitDescription     = "Optik Workstations";
			limits[29].LimitType            = eLimitType.Workstation;
			limits[30].LimitID              = eLimit.GaldaRelProvider;
			limits[30].LimitName            = "NEXTMDPROV";
			limits[30].LimitDescription     = "GaldaRel Providers";
			limits[30].LimitType            = eLimitType.Provider;
			limits[42].LimitID              = eLimit.PatEdProvider;
			limits[42].LimitName            = "PATEDPROV";
			limits[42].LimitDescription     = "Patient Education Providers";
			limits[42].LimitType            = eLimitType.Provider;
			limits[43].LimitID              = eLimit.FormularyProvider;
			limits[43].LimitName            = "FORMPROV";
			limits[43].LimitDescription     = "Formulary Providers";
			limits[43].LimitType            = eLimitType.Provider;
			limits[44].LimitID              = eLimit.RTFFMProvider;
			limits[44].LimitName            = "RTFFMPROV";
			limits[44].LimitDescription     = "RTF File Monitor Providers";
			limits[44].LimitType            = eLimitType.Provider;
			limits[46].LimitID              = eLimit.PatSyncUser;
			limits[46].LimitName            = "PATSYNUSER";
			limits[46].LimitDescription     = "Patient Sync Users";
			limits[46].LimitType            = eLimitType.User;

			limits[48].LimitID              = eLimit.EEditsPracticeLimit;
			limits[48].LimitName            = "EEDITSPRAC";
			limits[48].LimitDescription     = "NG Real Time Edits Practices";
			limits[48].LimitType            = eLimitType.Practice;

			limits[49].LimitID              = eLimit.ICSBARWS;
			limits[49].LimitName            = "ICSBARWS";
			limits[49].LimitDescription     = "ICS Barcode Workstations";
			limits[49].LimitType            = eLimitType.Workstation;
			limits[50].LimitID              = eLimit.ICSOCRUSER;
			limits[50].LimitName            = "ICSOCRUSER";
			limits[50].LimitDescription     = "ICS OCR Users";
			limits[50].LimitType            = eLimitType.User;
			limits[51].LimitID              = eLimit.ICSOCRWS;
			limits[51].LimitName            = "ICSOCRWS";
			limits[51].LimitDescription     = "ICS OCR Workstations";
			limits[51].LimitType            = eLimitType.Workstation;
			// Mobile users take 54, the last slot, which leaves 52 and 53 empty.
			limits[54].LimitID              = eLimit.MobileUserLimit;
			limits[54].LimitName            = "MOBILEUSER";
			limits[54].LimitDescription     = "Mobile Users";
			limits[54].LimitType            = eLimitType.User;
			// Runs after all explicit assignments, so SQL and LimitShortDescription depend on
			// LimitType alone. Changing a limit's type above changes its query and short text with
			// no other edit. The bound count <= Length - 1 visits the same 55 slots as count <
			// Length.
			for(int count = 0; count <= limits.Length - 1; count++)
			{
				// A LimitType with no case here falls through untouched, keeping SQL and
				// LimitShortDescription as Limit initialised them.
				switch(limits[count].LimitType)
				{
				case eLimitType.Enterprise:
					// Each template has one $ at the point in its WHERE clause where the id is
					// compared. This method only stores the text; nothing here substitutes the $.
					// The enterprise and practice templates wrap $ in quotes.
					limits[count].SQL                  = "SELECT enterprise_name FROM enterprise WHERE enterprise_id = '$'";
					limits[count].LimitShortDescription = "Enterprise";
					break;
				case eLimitType.Practice:
					limits[count].SQL                  = "SELECT practice_name FROM practice WHERE practice_id = '$'";
					limits[count].LimitShortDescription = "Practice";
					break;
				case eLimitType.User:
					// Unlike the enterprise, practice and provider templates, the user template
					// leaves $ without quotes, so whatever replaces it is compared as written
					// rather than as a quoted string.
					limits[count].SQL                  = "SELECT first_name + ' ' + last_name FROM user_mstr WHERE user_id = $";
					limits[count].LimitShortDescription = "User";
					break;
				case eLimitType.Provider:
					// Provider, part-time provider and mid-level provider limits get the identical
					// provider_mstr query and differ only in their short description.
					limits[count].SQL                  = "SELECT first_name + ' ' + last_name FROM provider_mstr WHERE provider_id = '$'";
					limits[count].LimitShortDescription = "Provider";
					break; 
				case eLimitType.PartTimeProvider:
					limits[count].SQL                  = "SELECT first_name + ' ' + last_name FROM provider_mstr WHERE provider_id = '$'";
					limits[count].LimitShortDescription = "Part-time Provider";
					break; 
				case eLimitType.MidLevelProvider:
					limits[count].SQL                  = "SELECT first_name + ' ' + last_name FROM provider_mstr WHERE provider_id = '$'";
					limits[count].LimitShortDescription = "Mid-level Provider";
					break; 
				// Workstation limits get a short description but no SQL, so their SQL stays at the
				// Limit default.
				case eLimitType.Workstation:
					limits[count].LimitShortDescription = "Workstation";
					break;
				}
			}
			return limits;
		}

		/// <summary>
		/// Returns two DBMS entries with only DBMSName set. SQL Server is fixed at index 0 and
		/// Oracle at index 1, and a new array is built on each call.
		/// </summary>
		public static DBMS[] InitializeDBMS()
		{
			DBMS[] dbms = new DBMS[2];

			// Each slot is allocated before the names are assigned, so neither assignment
			// dereferences null.
			for (int count = 0; count < dbms.Length; count++)
			{
				dbms[count] = new DBMS();
			}
			dbms[0].DBMSName = "SQL Server";
			dbms[1].DBMSName = "Oracle";

			return dbms;
		}
	}
}
