using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Security.Cryptography;
using GalraNo.Contract.Erx;
using GalraNo.DataAccess.Erx;

namespace GalraNo.Engine.Erx.SureScripts._4_20
{
	public class XMLWriterBase : IDisposable
	{
		#region Public Properties
		public string XmlString{get;set;}
		/// <summary>
		/// Gets/Sets the XMLTextWriter object needed to write the RxText to
		/// </summary>
		public XmlTextWriter Writer {get;set;}
		/// <summary>
		/// Gets/Sets the StringWriter for the Writer
		/// </summary>
		public StringWriter SWriter {get;set;}

		/// <summary>
		/// Gets/Sets the XML Namespace
		/// </summary>
		public string SSNameSpace {get;set;}
		public string SSMessageNode {get;set;}
		/// <summary>
		/// Gets/Sets the "To" parameter
		/// </summary>
		public string SSTo {get;set;}
		/// <summary>
		/// Gets/Sets the "From" parameter
		/// </summary>
		public string SSFrom {get;set;}
		/// <summary>
		/// Gets/Sets the default Status value (P or Z)
		/// </summary>
		public string DefaultStatus {get;set;}

		public enumEnrollmentType EnrollmentType {get;set;}
		public string ToQualifier {get;set;}
		public string FromQualifier {get;set;}
		public string RxHubNamespace {get;set;}
		public enumSureScriptsMessageType MessageType {get;set;}
		#endregion

		public XMLWriterBase(enumSureScriptsMessageType msgType)
			: this(msgType,enumEnrollmentType.SureScripts)
		{

		}
		public XMLWriterBase(enumSureScriptsMessageType msgType, enumEnrollmentType enrollType)
		{
			this.EnrollmentType = enrollType;			

			MessageType = msgType;
			XmlString = string.Empty;			
			SWriter = new StringWriter(new StringBuilder());
			Writer = new XmlTextWriter(SWriter);

			SSNameSpace = string.Empty;
			SSMessageNode = string.Empty;
			SSTo = string.Empty;
			SSFrom = string.Empty;
			DefaultStatus = string.Empty;
			ToQualifier = string.Empty;
			FromQualifier = string.Empty;
			RxHubNamespace = string.Empty;
			
			SetMessageParameters(MessageType);

			

		}

		#region Public Methods
		public void Dispose()
		{
			if(Writer!=null)
			{
				Writer.Close();
			}
			if(SWriter!=null)
			{
				SWriter.Close();
				SWriter.Dispose();
			}
		}
	
		/// <summary>
		/// Writes the RxText's highest level begining XML tags
		/// </summary>
		/// <returns>
		/// Returns true
		/// </returns>
		public bool StartScript()
		{			
			// Replaces the writers created in the constructor, so each StartScript begins an empty
			// message. The earlier writers are not closed here.
			SWriter = new StringWriter(new StringBuilder());
			Writer = new XmlTextWriter(SWriter);

			// The true argument writes standalone="yes" in the XML declaration.
			Writer.WriteStartDocument(true);						
			Writer.WriteStartElement(SSMessageNode);

			if(EnrollmentType== enumEnrollmentType.SureScripts)
			{
				// The namespace is written as a plain xmlns attribute on the root, so child
				// elements written without a prefix fall into it.
				Writer.WriteAttributeString("xmlns",null,SSNameSpace);
			}
			else if(EnrollmentType == enumEnrollmentType.RxHub)
			{
				Writer.WriteAttributeString("xmlns",null,RxHubNamespace);
				// ProviderUpdate messages take version "001" and the PRVBRD standard attribute;
				// every other RxHub message takes version "008".
				if(this.MessageType == enumSureScriptsMessageType.ProviderUpdate)
					Writer.WriteAttributeString("version",null,"001");
				else
					Writer.WriteAttributeString("version",null,"008");
				Writer.WriteAttributeString("release",null,"001");
				if (this.MessageType == enumSureScriptsMessageType.ProviderUpdate)
					Writer.WriteAttributeString("standard", null, "PRVBRD");
			}

			return true;
		}

		/// <summary>
		/// Finishes off any XML tags needed to complete the message
		/// </summary>
		/// <returns>
		/// Returns true
		/// </returns>
		public bool EndScript()
		{
			bool bRet = false;

			// Closes only the root element opened in StartScript. Body and any custom elements
			// must already be closed, or XmlString holds an unbalanced document.
			Writer.WriteEndElement();						
			// Reads the buffer without flushing the writer, which relies on XmlTextWriter having
			// passed its output on to the StringWriter already.
			XmlString = SWriter.ToString();

			bRet = true;

			return bRet;
		}
		/// <summary>
		/// Write the Header node and all of its parts
		/// </summary>
		/// <param name="Header">The RoutingInfo object w/ all necessary Header info</param>
		/// <returns>
		/// Returns true
		/// </returns>
		public bool WriteHeader(RoutingInfo Header,bool WriteSureScriptsVersionTags)
		{
			// Overwrites the caller's SentTime with local time, so the SentTime check below always
			// passes and the caller's Header object is changed.
			Header.SentTime = DateTime.Now;
			string csTo=string.Empty;
			string csFrom=string.Empty;
			string csTestMessage=string.Empty;

			switch(EnrollmentType)
			{
				case enumEnrollmentType.SureScripts:
					// Changed this because I don't like how it didn't handle when the message
					// already contained the suffix ("@surescripts.com")
					csTo = string.Format("mailto:{0}.{1}@surescripts.com",(Header.To.Contains("mailto")?Utility.GetIDFromEMail(Header.To):Header.To),SSTo);
					// Compares the already-built csTo string, which always begins with "mailto:",
					// so the "NXTGEN" branch is never taken and SSFrom is always used.
					csFrom = string.Format("mailto:{0}.{1}@surescripts.com",(Header.From.Contains("mailto")?Utility.GetIDFromEMail(Header.From):Header.From),(csTo==("NXTGEN")?"NXTGEN":SSFrom));
					csTestMessage = string.Empty;
				break;
				case enumEnrollmentType.RxHub:
					csTo = Header.To;
					csFrom = Utility.ToSSGuid(Header.From);
					if(Header.TestMessageInd)
						csTestMessage = "1";
					else
						csTestMessage = "0";
				break;
			}
			

			if(Writer !=null)
			{
				Writer.WriteStartElement("Header");
				if (!string.IsNullOrEmpty(Header.To))
				{
					Writer.WriteStartElement("To");
					if(EnrollmentType == enumEnrollmentType.RxHub)
					{
						Writer.WriteAttributeString("Qualifier",this.ToQualifier);
					}
					Writer.WriteString(csTo);
					Writer.WriteEndElement();
				}
				if (!string.IsNullOrEmpty(Header.From))
				{
					Writer.WriteStartElement("From");
					if(EnrollmentType == enumEnrollmentType.RxHub)
					{
						Writer.WriteAttributeString("Qualifier",this.FromQualifier);
					}
					Writer.WriteString(csFrom);
					Writer.WriteEndElement();
				}
				if(Header.MessageId != Guid.Empty)
					Writer.WriteElementString("MessageID",Utility.ToSSGuid(Header.MessageId).Trim());
				if(!string.IsNullOrEmpty(Header.RelatesToMessageId))
				{
					Writer.WriteElementString("RelatesToMessageID",Header.RelatesToMessageId.Trim());
				}
				if(Header.SentTime > Utility.DefaultDate())
				{
					Writer.WriteElementString("SentTime", Utility.ToSSDateTime(Header.SentTime));
				}
				
				if(EnrollmentType == enumEnrollmentType.SureScripts)
				{
					if(Header.AuthenticateInd)
					{
						Writer.WriteStartElement("Security");
							Writer.WriteStartElement("UsernameToken");
								Writer.WriteElementString("Username",Header.LoginId);
								Writer.WriteStartElement("Password");
									Writer.WriteAttributeString("Type","PasswordDigest");
									Writer.WriteString(EncryptPassword(Header.Password));
								Writer.WriteEndElement();
								Writer.WriteElementString("Nonce","3608");
								Writer.WriteElementString("Created",Utility.ToSSDateTime(Header.SentTime));
							Writer.WriteEndElement();
						Writer.WriteEndElement();
					}

					if(WriteSureScriptsVersionTags)
					{
						if (string.IsNullOrEmpty(Header.SMSVersion))
							Header.SMSVersion = "4.20";
						Writer.WriteElementString("SMSVersion",Header.SMSVersion);

						if (string.IsNullOrEmpty(Header.AppVersion.VendorName))
							Header.AppVersion.LoadInitialValues();
							
						Writer.WriteStartElement("AppVersion");
							Writer.WriteElementString("VendorName",Header.AppVersion.VendorName);
							Writer.WriteElementString("AppName",Header.AppVersion.AppName);
							Writer.WriteElementString("ApplicationVersion",Header.AppVersion.ApplicationVersion);
						Writer.WriteEndElement();
					}
				}
				else if(EnrollmentType == enumEnrollmentType.RxHub)
				{
					this.WriteRxHubSecurity(Header);
				}

				
				// For SureScripts, TestMessage is written only when the indicator is set, and then
				// it carries an empty string, because csTestMessage is "1" or "0" only for RxHub.
				if( EnrollmentType == enumEnrollmentType.RxHub || Header.TestMessageInd)
				{
					Writer.WriteElementString("TestMessage",csTestMessage);
				}
				
				Writer.WriteEndElement();
				return true;
			}
			return false;
		}
		/// <summary>
		/// Writes the Body tag and the child tag for the message type
		/// </summary>
		/// <param name="eMessageType">The SureScriptsMessageType for the body tag</param>
		public void StartBody(enumSureScriptsMessageType eMessageType)
		{
			Writer.WriteStartElement("Body");
			// The element name is the enum member name, so renaming a member changes the XML
			// written.
			Writer.WriteStartElement(eMessageType.ToString());
		}
		/// <summary>
		/// Writes the end tag for the Body node and the Message node
		/// </summary>
		public bool EndBody()
		{ 
			// The first call closes the message-type element and the second closes Body, matching
			// the two elements StartBody opened.
			Writer.WriteEndElement();
			Writer.WriteEndElement();
			return true;
		}

		/// <summary>
		/// Wirtes the <PrescriberOrderNumber> node is the Guid is non-null
		/// </summary>
		/// <param name="orderNumber">The order number to include</param>
		/// <returns>
		/// Returns true
		/// </returns>
		public bool WriteRxOrderNumber(Guid orderNumber)
		{
			bool bRet = false;

			if(orderNumber!=Guid.Empty)
			{
				Writer.WriteElementString("PrescriberOrderNumber",Utility.ToSSGuid(orderNumber));
			}
			
			bRet = true;

			return bRet;
		}
		/// <summary>
		/// Writes the <RxReferenceNumber> node if the string in non-null
		/// </summary>
		/// <param name="csReferenceID">The string to write into the <RxReferenceNumber> node</param>
		/// <returns>
		/// Returns true
		/// </returns>
		public bool WriteRxRefNumber(string csReferenceID)
		{
			bool bRet = false;

			
			// Only an empty string is skipped. A null value still writes an empty
			// RxReferenceNumber element.
			if(csReferenceID!=string.Empty)
			{
				Writer.WriteElementString("RxReferenceNumber",csReferenceID);
			}
			bRet = true;

			return bRet;
		}
		/// <summary>
		/// Writes the entire pharmacy node and all of its parts to the XML string
		/// </summary>
		/// <param name="Pharmacy">The pharmacy object</param>
		/// <returns>
		/// Returns true if the pharmacy is non-null
		/// </returns>
		public bool WritePharmacy(Pharmacy Pharmacy)
		{
			if(Pharmacy==null)
				return false;

			Writer.WriteStartElement("Pharmacy");
			
			WriteIdentification(Pharmacy.PharmacyIDs,"Identification");
			if(!string.IsNullOrEmpty(Pharmacy.StoreName))
			{
				Writer.WriteElementString("StoreName",Utility.SubString(Pharmacy.StoreName,0,35));
			}
			
			WriteName(Pharmacy.Pharmacist,"Pharmacist");
			WriteName(Pharmacy.PharmacistAgent,"PharmacistAgent");				
			WriteAddress(Pharmacy.Address);
			WriteEmail(Pharmacy.EmailAddress);
			WriteContactNumbers(Pharmacy.ContactNumbers);
			Writer.WriteEndElement();

			return true;
		}
		/// <summary>
		/// Writes the entire Prescriber node and all of its parts to the XML string
		/// </summary>
		/// <param name="Prescriber">The Prescriber object</param>
		/// <returns>
		/// Returns true if the prescriber is non-null
		/// </returns>
		public bool WritePrescriber(Prescriber prescriber, SureScriptsSettings settings)
		{
			return WritePrescriber(prescriber, settings, null);
		}
		public bool WritePrescriber(Prescriber prescriber, SureScriptsSettings settings, DirectoryInformation DI)
		{
			// Unlike WritePharmacy, there is no null check. A null prescriber throws after the
			// Prescriber start tag has already been written.
			Writer.WriteStartElement("Prescriber");
			if (DI != null)
				WriteDirectoryInformation(DI);
			// BEGIN LNT:0002189
			WriteIdentification(prescriber.PrescriberIDs);
			// Prescriber-location updates omit ClinicName, and history requests write the name
			// without credential stripping. Within the element, the order of calls sets the order
			// of the child elements.
			if (this.MessageType != enumSureScriptsMessageType.UpdatePrescriberLocation)
				WriteClinicName(prescriber.ClinicName);
			if (this.MessageType == enumSureScriptsMessageType.RxHistoryRequest)
				WriteName(prescriber.Name);
			else
				WriteProviderName(prescriber.Name, settings);
			WriteSpecialty(prescriber);
			WriteName(prescriber.AgentName, "PrescriberAgent");
			// END LNT:0002189
			WriteAddress(prescriber.Address);
			WriteEmail(prescriber.EmailAddress);
			WriteContactNumbers(prescriber.ContactNumbers);
			if(this.MessageType == enumSureScriptsMessageType.ProviderUpdate)
				this.WriteTransactionSupport(prescriber.ServiceLevel);
			Writer.WriteEndElement();

			return true;
		}

		/// <summary>
		/// Writes the supervisor node and all of its parts to the XML string
		/// </summary>
		/// <param name="Supervisor">The supervisor object</param>
		/// <returns>
		/// Returns true if the supervisor is non-null
		/// </returns>
		public bool WriteSupervisor(Prescriber prescriber, SureScriptsSettings settings)
		{
			if (prescriber == null)
				return true;
			// A supervisor with no last name is treated as absent. Both this case and a null
			// supervisor return true, so the caller cannot tell them from a written node.
			if (prescriber.Name.LastName == string.Empty)
				return true;
			Writer.WriteStartElement("Supervisor");
			// BEGIN LNT:0002189			
			WriteIdentification(prescriber.PrescriberIDs);
			WriteClinicName(prescriber.ClinicName);
			WriteProviderName(prescriber.Name, settings);	
			WriteSpecialty(prescriber);
			// END LNT:0002189
			WriteName(prescriber.AgentName, "PrescriberAgent");
			WriteAddress(prescriber.Address);
			WriteEmail(prescriber.EmailAddress);
			WriteContactNumbers(prescriber.ContactNumbers);
			if (MessageType == enumSureScriptsMessageType.ProviderUpdate)
				WriteTransactionSupport(prescriber.ServiceLevel);
			Writer.WriteEndElement();


			return true;
		}

		/// <summary>
		/// Writes the entire Patient node and all of its parts to the XML string
		/// </summary>
		/// <param name="Patient">The erxPatient object</param>
		/// <returns>
		/// Returns true if the patient is non-null
		/// </returns>
		public bool WritePatient(erxPatient Patient, bool WriteSubscriberEligibility)
		{
			if(Patient==null)
				return false;
			
			Writer.WriteStartElement("Patient");
				WriteIdentification(Patient.PatientIds);
			
			WriteName(Patient.Name);

			WriteGender(Patient.Gender);
			WriteDateOfBirth(Patient.DateOfBirth);
			WriteAddress(Patient.Address);
			WriteEmail(Patient.EMailAddress);
			WriteContactNumbers(Patient.ContactNumbers);
			if(WriteSubscriberEligibility)
				this.WriteSubscriberEligibility(Patient.SubscriberEligibility);
			Writer.WriteEndElement();
			return true;
		}

		/// <summary>
		/// Elig must not be null. ServiceDate is written even if it holds the default date.
		/// </summary>
		private bool WriteSubscriberEligibility(SubscriberEligibility Elig)
		{			
			Writer.WriteStartElement("SubscriberEligibility");
				Writer.WriteElementString("ServiceDate",Utility.FormatDate(Elig.ServiceDate,this.EnrollmentType));
				Writer.WriteElementString("RequestType",Elig.RequestType);
			Writer.WriteEndElement();

			return true;
		}

		public bool WritePatient(erxPatient Patient)
		{
			return WritePatient(Patient,false);
		}

		/// <summary>
		/// Writes the medication reabted information, including wether it's MedicationPrescribed or MedicationRequested
		/// </summary>
		/// <param name="Medication">The Medication object</param>
		public bool WriteMedication(Medication Medication)
		{
			return WriteMedication(Medication,Medication.MedType);
		}

		/// <summary>
		/// Writes the medication node and delegates to the WriteMedData Function
		/// </summary>
		/// <param name="Medication">The Medication object</param>
		/// <param name="eMedType">The type of medication node to create(Prescribed/Requested)</param>
		/// <returns>
		/// Returns true if medication is non-null.
		/// </returns>
		public bool WriteMedication(Medication Medication, enumSureScriptsMedType eMedType)
		{
			if(Medication==null)
				return false;
			
			Writer.WriteStartElement((eMedType==enumSureScriptsMedType.ePRESCRIBED?"MedicationPrescribed":"MedicationRequested"));
			WriteMedData(Medication);
			Writer.WriteEndElement();

			return true;
		}

		/// <summary>
		/// Writes the actual medical data for a medication
		/// </summary>
		/// <param name="Medication">Medication object</param>
		public bool WriteMedData(Medication Medication)
		{
			if(Medication==null)
				return false;

			// Always written, even when empty, and cut to 105 characters. Directions are cut to
			// 140 and Note to 210.
			Writer.WriteElementString("DrugDescription",Utility.SubString(Medication.DrugDescription,0,105));
			WriteDrugCoded(Medication);
			WriteDrugQuantity(Medication);
			// A days supply of "0" counts as unknown and is omitted.
			if (!string.IsNullOrEmpty(Medication.DaysSupplied) && Medication.DaysSupplied != "0")
				Writer.WriteElementString("DaysSupply", Medication.DaysSupplied);
			if (!string.IsNullOrEmpty(Medication.Directions))
			{				
				Writer.WriteElementString("Directions",Utility.SubString(Medication.Directions,0,140));
			}
			if (!string.IsNullOrEmpty(Medication.Note))
			{				
				Writer.WriteElementString("Note",Utility.SubString(Medication.Note,0,210));
			}

			this.WriteRefillData(Medication);

			// The value is inverted: "0" means substitution allowed and "1" means not allowed.
			Writer.WriteElementString("Substitutions",(Medication.SubstitutionAllowed?"0":"1"));
			if (Medication.WrittenDate > Utility.DefaultDate())
			{
				Writer.WriteElementString("WrittenDate",Utility.FormatDate(Medication.WrittenDate,EnrollmentType));
			}
			if (Medication.LastFillDate > Utility.DefaultDate() )
			{
				Writer.WriteElementString("LastFillDate",Utility.FormatDate(Medication.LastFillDate,EnrollmentType));
			}
			return true;
		}

		/// <summary>
		/// Writes the DrugQuantity node for a medication
		/// </summary>
		/// <param name="Medication">Medication Object</param>
		/// <returns>
		/// Returns true
		/// </returns>
		public bool WriteDrugQuantity(Medication Medication)
		{
			if(Medication==null)
				return false;
			if(!string.IsNullOrEmpty(Medication.Quantity))
			{
				Writer.WriteStartElement("Quantity");
				// "00" is the default qualifier when none is given.
				Writer.WriteElementString("Qualifier",(!string.IsNullOrEmpty(Medication.QuantityQualifier)?Medication.QuantityQualifier:"00"));
				Writer.WriteElementString("Value",Medication.Quantity.Trim());
				if(EnrollmentType==enumEnrollmentType.RxHub)
					Writer.WriteElementString("CodeListQualifier","38");
				Writer.WriteEndElement();
			}
			return true;
		}

		/// <summary>
		/// Writes the DrugCoded node for a medication
		/// </summary>
		/// <param name="Medication">Medication Object</param>
		/// <returns>
		/// Returns true
		/// </returns>
		public bool WriteDrugCoded(Medication Medication)
		{
			if(Medication==null)
				return false;
			if(!string.IsNullOrEmpty(Medication.DrugCoded.ProductCode))
			{
				Writer.WriteStartElement("DrugCoded");

				// Repeats the outer check, so ProductCode is always written inside DrugCoded.
				if(!string.IsNullOrEmpty(Medication.DrugCoded.ProductCode))
				{
					Writer.WriteElementString("ProductCode",Medication.DrugCoded.ProductCode);
				}
				if(!string.IsNullOrEmpty(Medication.DrugCoded.ProductCodeQualifier))
				{
					Writer.WriteElementString("ProductCodeQualifier",Medication.DrugCoded.ProductCodeQualifier);
				}
				if(!string.IsNullOrEmpty(Medication.DrugCoded.DosageForm))
				{
					Writer.WriteElementString("DosageForm",Medication.DrugCoded.DosageForm);
				}
				if(!string.IsNullOrEmpty(Medication.DrugCoded.Strength))
				{
					Writer.WriteElementString("Strength",Medication.DrugCoded.Strength);
				}
				if(!string.IsNullOrEmpty(Medication.DrugCoded.StrengthUnits))
				{
					Writer.WriteElementString("StrengthUnits",Medication.DrugCoded.StrengthUnits);
				}
				if(!string.IsNullOrEmpty(Medication.DrugCoded.DrugDBCode))
				{
					Writer.WriteElementString("DrugDBCode",Utility.SubString(Medication.DrugCoded.DrugDBCode,0,35));
				}
                if (!string.IsNullOrEmpty(Medication.DrugCoded.DrugDBCodeQualifier))
				{
					Writer.WriteElementString("DrugDBCodeQualifier",Medication.DrugCoded.DrugDBCodeQualifier);
				}

				Writer.WriteEndElement();
			}
			return true;
		}

		/// <summary>
		/// Writes the Refill node for a medication
		/// </summary>
		/// <param name="Medication">Medication Object</param>
		/// <returns>
		/// Returns true
		/// </returns>
		public bool WriteRefillData(Medication Medication)
		{
			if(Medication==null)
				return false;

			// As-needed refills write only the qualifier. Otherwise nothing is written unless a
			// quantity is present, and a quantity of "PRN" becomes qualifier PRN with no Quantity
			// element.
			if(Medication.Refills.RefillType == enumSureScriptRefillType.eAS_NEEDED)
			{
				Writer.WriteStartElement("Refills");
				Writer.WriteElementString("Qualifier",Medication.Refills.RefillTypeXmlStr);
				Writer.WriteEndElement();
			}
			else
			{
				if(!string.IsNullOrEmpty(Medication.Refills.Quantity))
				{
					Writer.WriteStartElement("Refills");
					//Changed by SIR 34003 because "DM" is not a valid code.  Must be PRN.
					if (Medication.Refills.Quantity.Trim() == "PRN")
						Writer.WriteElementString("Qualifier", "PRN");
					else
					{
						Writer.WriteElementString("Qualifier", Medication.Refills.RefillTypeXmlStr);
						Writer.WriteElementString("Quantity", Medication.Refills.Quantity.Trim());
					}
					Writer.WriteEndElement();
				}
			}
			return true;
		}

		public void WriteSpecialty(Prescriber prescriber)
		{
            // BEGIN LNT:0002189
            if (!string.IsNullOrEmpty(prescriber.SpecialtyCode))
            {
                Writer.WriteStartElement("Specialty");
                Writer.WriteElementString("Qualifier", "AM"); //clarification, see SURECHG 2.0 manual
                Writer.WriteElementString("SpecialtyCode", prescriber.SpecialtyCode);
                Writer.WriteEndElement();                
            }
            // END LNT:0002189
		}

		#endregion

		#region Private Methods
		/// <summary>
		/// Writes an address node
		/// </summary>
		/// <param name="Address">The address object</param>
		/// <returns>
		/// Returns false if AddressLine1 is missing from a non-empty address
		/// </returns>
		private bool WriteAddress(Address Address)
		{
			if(Address==null)
				return false;
			bool bRet = true;
			// Compares against string.Empty, so a null field counts as present. That can open an
			// Address element that then has no children.
			if(Address.AddressLine1 == string.Empty &&
				Address.AddressLine2 == string.Empty &&
				Address.City == string.Empty &&
				Address.State == string.Empty &&
				Address.Zip == string.Empty)
				return true;
			
			Writer.WriteStartElement("Address");
			if(!string.IsNullOrEmpty(Address.AddressLine1))
			{
				Writer.WriteElementString("AddressLine1",Utility.SubString(Address.AddressLine1,0,35));
			}
			else
				bRet = false;
			if(!string.IsNullOrEmpty(Address.AddressLine2))
			{
				Writer.WriteElementString("AddressLine2",Utility.SubString(Address.AddressLine2,0,35));
			}
			if(!string.IsNullOrEmpty(Address.City))
			{
				Writer.WriteElementString("City",Utility.SubString(Address.City,0,35));
			}			
			if(!string.IsNullOrEmpty(Address.State))
			{
				Writer.WriteElementString("State",Utility.SubString(Address.State,0,2));
			}			
			if(!string.IsNullOrEmpty(Address.Zip))
			{
				Writer.WriteElementString("ZipCode",Utility.SubString(Address.Zip,0,11));
			}
			
			Writer.WriteEndElement();
			return bRet;
		}

		
		/// <summary>
		/// Writes a name node
		/// </summary>
		/// <param name="name">The name object</param>
		/// <returns>
		/// Returns true
		/// </returns>
		public bool WriteName(Name name)
		{
			return WriteName(name,"Name");
		}
		public void WriteProviderName(Name name, SureScriptsSettings settings)
		{
			if(settings!=null)
			{
				// Changes the caller's Name object in place. The stripped last name stays on the
				// object after the call.
				name.LastName = Utility.StripProviderCredentials(name.LastName, settings.ProviderSuffixes);
			}
			WriteName(name, "Name");
		}
		public bool WriteName(Name name, string csIDString)
		{
			bool bRet = false;
			// MiddleName, Suffix and Prefix are written only when a last or first name opened the
			// element. Otherwise they would land in the parent element.
			if(!string.IsNullOrEmpty(name.LastName)  || !string.IsNullOrEmpty(name.FirstName))// don't write anything for an empty element
			{
				Writer.WriteStartElement(csIDString);

				if(!string.IsNullOrEmpty(name.LastName))
				{
					Writer.WriteElementString("LastName",Utility.SubString(name.LastName,0,35));
				}
				if(!string.IsNullOrEmpty(name.FirstName))
				{
					Writer.WriteElementString("FirstName",Utility.SubString(name.FirstName,0,35));
				}	
				bRet = true;
			}
			if(bRet)
			{
				if(!string.IsNullOrEmpty(name.MiddleName)  )
				{
					Writer.WriteElementString("MiddleName",Utility.SubString(name.MiddleName,0,35));
				}
				if(!string.IsNullOrEmpty(name.SuffixName)  )
				{
					Writer.WriteElementString("Suffix",Utility.SubString(name.SuffixName,0,10));
				}
				if(!string.IsNullOrEmpty(name.PrefixName) )
				{
					Writer.WriteElementString("Prefix",Utility.SubString(name.PrefixName,0,10));
				}
				Writer.WriteEndElement();
			}
			
			return bRet;
		}

		/// <summary>
		/// Writes the email if it exists
		/// </summary>
		/// <param name="EmailAddress">The Email object</param>
		/// <returns>
		/// Returns true
		/// </returns>
		public bool WriteEmail(string EmailAddress)
		{
			if(!string.IsNullOrEmpty(EmailAddress))
			{
				Writer.WriteElementString("Email",Utility.SubString(EmailAddress,0,80));
			}

			return true;
		}

		/// <summary>
		/// Writes the DateOfBirth if it is non-null
		/// </summary>
		/// <param name="DateOfBirth">DateOfBirth object</param>
		/// <returns>
		/// Returns true
		/// </returns>
		public bool WriteDateOfBirth(DateTime DateOfBirth)
		{
				if(DateOfBirth > Utility.DefaultDate() )
				{
					Writer.WriteElementString("DateOfBirth", Utility.FormatDate(DateOfBirth,this.EnrollmentType));
				}
			return true;
		}

		/// <summary>
		/// Writes the Gender if not Unknown
		/// </summary>
		/// <param name="eGender">The enumSureScriptsGender object</param>
		/// <returns>
		/// Returns true
		/// </returns>
		public bool WriteGender(enumSureScriptsGender eGender)
		{
			// Any gender value other than these three writes no Gender element.
			if(eGender==enumSureScriptsGender.eFEMALE)
			{
				Writer.WriteElementString("Gender","F");
			}
			else if(eGender == enumSureScriptsGender.eMALE)
			{
				Writer.WriteElementString("Gender","M");
			}
			else if(eGender == enumSureScriptsGender.eUNKNOWN)
			{
				Writer.WriteElementString("Gender","U");
			}
			return true;
		}

		/// <summary>
		/// Writes the Identification node w/ any overloads
		/// </summary>
		/// <param name="IDList">The IdList to loop through</param>
		/// <returns>
		/// Returns true is idlist is not zero
		/// </returns>
		public bool WriteIdentification(IdentificationCollection IDList)
		{
			return WriteIdentification(IDList,"Identification");
		}

		public bool WriteIdentification(IdentificationCollection IDList, string csIDString)
		{
			if(csIDString.Length < 1)
				csIDString = "Identification";
			bool bRet = false;
			// IDList must not be null. For an empty list nothing is written and false is returned.
			if(IDList.Count > 0)
			{
				Writer.WriteStartElement(csIDString);
				// BEGIN LNT:0002189
				if(MessageType == enumSureScriptsMessageType.ProviderUpdate)
				{
					// first element is fixed at mutually defined
					Identification MutuallyDefined = new Identification(Utility.GetID(IDList,enumSureScriptsIDType.eMutuallyDefined),enumSureScriptsIDType.eMutuallyDefined);
					// For ProviderUpdate, exactly two elements are always written in a fixed
					// order, mutually defined then DEA, even when either value is empty. Other IDs
					// in the list are ignored.
					Writer.WriteElementString(MutuallyDefined.IDTypeString,GetIDString(MutuallyDefined));

					// second element is fixed at DEA
					Identification DEA = new Identification(Utility.GetID(IDList,enumSureScriptsIDType.eDEA_NUMBER),enumSureScriptsIDType.eDEA_NUMBER);
					Writer.WriteElementString(DEA.IDTypeString,GetIDString(DEA));
				}
				else if(MessageType == enumSureScriptsMessageType.UpdatePrescriberLocation)
				{
					// first element is fixed at SPI
					Identification SPI = new Identification(Utility.GetID(IDList,enumSureScriptsIDType.eSPI),enumSureScriptsIDType.eSPI);
					// The SPI is written raw, without GetIDString conversion, and even when empty.
					// DEA is written only when present.
					Writer.WriteElementString(SPI.IDTypeString,SPI.Id);

					// second element is fixed at DEA
					Identification DEA = new Identification(Utility.GetID(IDList,enumSureScriptsIDType.eDEA_NUMBER),enumSureScriptsIDType.eDEA_NUMBER);
					if(!string.IsNullOrEmpty(DEA.Id))
						Writer.WriteElementString(DEA.IDTypeString,GetIDString(DEA));
				}
				else
				{
				// END LNT:0002189
					foreach(Identification ID in IDList)
					{
						// IDs with an empty value are skipped. Only SureScripts writes each ID
						// whole; every other enrollment type splits the ID into chunks.
						if(!string.IsNullOrEmpty(ID.Id))
						{
							if(EnrollmentType== enumEnrollmentType.SureScripts)
							{
								Writer.WriteElementString(ID.IDTypeString, GetIDString(ID));
							}
							else
							{	//Will not accept more than 35 characters so we need to break down our string
								string csBigString = GetIDString(ID);
								// Splits the ID into 35-character chunks, each written as a
								// repeated element of the same type. Ceiling division: a
								// 80-character ID gives (80+34)/35 = 3 chunks of 35, 35 and 10. An
								// empty ID never reaches here because of the check above.
								string[] Strings = new string[(csBigString.Length+35-1)/35];
								// Every chunk but the last is a full 35 characters; the last takes
								// whatever remains, from 1 to 35 characters.
								for(int x=0;x<Strings.Length-1;x++)
								{
									Strings[x] = csBigString.Substring(x*35,35);
								}
								Strings[Strings.Length-1]=csBigString.Substring((Strings.Length-1)*35);
								for(int x=0;x<Strings.Length;x++)
								{
									Writer.WriteElementString(ID.IDTypeString,Strings[x]);
								}
							}
						}
					}
				}
				Writer.WriteEndElement();
				bRet = true;
			}

			return bRet;
		}

		/// <summary>
		/// Writes the phone number node
		/// </summary>
		/// <param name="ContactNumbers">The ContactNumbers object</param>
		/// <returns>
		/// Return true if the ContactNumbers is non-null
		/// </returns>
		public bool WriteContactNumbers(ContactNumberCollection ContactNumbers)
		{
			return WriteContactNumbers(ContactNumbers,"PhoneNumbers");
		}
		public bool WriteContactNumbers(ContactNumberCollection ContactNumbers,string csIDString )
		{
			if(csIDString.Length < 1)
				csIDString = "PhoneNumbers";
			bool bRet = false;
			// A null collection throws. Each phone number is stripped by PhoneStrip and then cut
			// to 25 characters.
			if(ContactNumbers.Count > 0)
			{
				Writer.WriteStartElement(csIDString);
				foreach(ContactNumber Phone in ContactNumbers)
				{
					Writer.WriteStartElement("Phone");
						// BEGIN LNT:0002189
					Writer.WriteElementString("Number",Utility.SubString(Utility.PhoneStrip(Phone.Number),0,25));
						// END LNT:0002189
					Writer.WriteElementString("Qualifier",Phone.TypeStr);
					Writer.WriteEndElement();
					bRet = true;
				}
				Writer.WriteEndElement();
			}
			return bRet;
		}

		/// <summary>
		/// Writes the Directory Information Node.
		/// </summary>
		/// <param name="DirectoryInfo">Passed in DirectoryInfo</param>
		public bool WriteDirectoryInformation(DirectoryInformation DirectoryInfo)
		{
			// All five children are always written, even if their values are empty.
			// ActiveStartTime and ActiveEndTime go through the same date-time formatting as the
			// header.
			Writer.WriteStartElement("DirectoryInformation");
			Writer.WriteStartElement("PortalID");
			Writer.WriteString(DirectoryInfo.PortalID);
			Writer.WriteEndElement();
			Writer.WriteStartElement("AccountID");
			Writer.WriteString(DirectoryInfo.AccountID);
			Writer.WriteEndElement();
			Writer.WriteStartElement("ServiceLevel");
			Writer.WriteString(DirectoryInfo.ServiceLevel);
			Writer.WriteEndElement();
			Writer.WriteStartElement("ActiveStartTime");
			Writer.WriteString(Utility.ToSSDateTime(DirectoryInfo.ActiveStartTime));
			Writer.WriteEndElement();
			Writer.WriteStartElement("ActiveEndTime");
			Writer.WriteString(Utility.ToSSDateTime(DirectoryInfo.ActiveEndTime));
			Writer.WriteEndElement();
			Writer.WriteEndElement();
			return true;

		}

		private bool WriteClinicName(string ClinicName)
		{
			if (!string.IsNullOrEmpty(ClinicName))
			{
				Writer.WriteStartElement("ClinicName");
				Writer.WriteString(Utility.SubString(ClinicName, 0, 35));
				Writer.WriteEndElement();
			}
			return true;
		}

		/// <summary>
		/// Sets the message params based on the message type
		/// </summary>
		/// <param name="MessageType">The type of message to set params for</param>
		private void SetMessageParameters(enumSureScriptsMessageType MessageType)
		{
			switch(MessageType)
			{
				case enumSureScriptsMessageType.AddPrescriber:
				case enumSureScriptsMessageType.AddPrescriberLocation:
				case enumSureScriptsMessageType.UpdatePrescriber:
				case enumSureScriptsMessageType.UpdatePrescriberLocation:
				case enumSureScriptsMessageType.ProviderUpdate:
				case enumSureScriptsMessageType.DirectoryDownloadFullPharmacy:
				case enumSureScriptsMessageType.DirectoryDownloadNightlyPharmacy:
				case enumSureScriptsMessageType.AddPrescriberResponse:
				case enumSureScriptsMessageType.AddPrescriberLocationResponse:
				case enumSureScriptsMessageType.UpdatePrescriberResponse:
				case enumSureScriptsMessageType.UpdatePrescriberLocationResponse:
					this.SSNameSpace = "http://www.surescripts.com/messaging";
					// Both branches set "Message", the same value the other cases use.
					if(this.EnrollmentType == enumEnrollmentType.SureScripts)
					{
						this.SSMessageNode = "Message";
					}
					else if(this.EnrollmentType == enumEnrollmentType.RxHub)
					{
						this.SSMessageNode = "Message";
					}
					this.SSTo = "dp";
					this.SSFrom = "dp";
					// Directory and prescriber-management messages use "ZZZ" qualifiers and the
					// PRVBRD schema. History and eligibility messages use "dp"/"spi" with the
					// SCRIPT schema. All other messages route from "spi" to "ncpdp" with the P/D
					// qualifiers.
					this.DefaultStatus = "Z";
					this.ToQualifier = "ZZZ";
					this.FromQualifier = "ZZZ";
					this.RxHubNamespace="http://www.rxhub.net/schema/PRVBRD";
					break;
				case enumSureScriptsMessageType.RxHistoryRequest:
				case enumSureScriptsMessageType.RxHistoryResponse:
				case enumSureScriptsMessageType.EligibilityRequest:
					this.SSNameSpace = "http://www.surescripts.com/messaging";
					this.SSMessageNode = "Message";
					this.SSTo = "dp";
					this.SSFrom = "spi";
					this.DefaultStatus = "Z";
					this.ToQualifier = "ZZZ";
					this.FromQualifier = "ZZZ";
					this.RxHubNamespace="http://www.ncpdp.org/schema/SCRIPT";
					break;
				default:
					this.SSNameSpace = "http://www.surescripts.com/messaging";
					this.SSMessageNode = "Message";
					this.SSTo = "ncpdp";
					this.SSFrom = "spi";
					this.DefaultStatus = "P";
					this.ToQualifier = "P";
					this.FromQualifier = "D";
					this.RxHubNamespace="http://www.ncpdp.org/schema/SCRIPT";
					break;
			}
		}

		public bool WriteBenefitsCoordination(BenefitsCoordination benefitsCoordination)
		{
			return WriteBenefitsCoordination(benefitsCoordination,true);
		}
		public bool WriteBenefitsCoordination(BenefitsCoordination benefitsCoordination, bool WriteConsent)
		{
			// With WriteConsent set, the element is always written, even when it has no payer
			// data.
			if(WriteConsent || benefitsCoordination.PayerName!=string.Empty || benefitsCoordination.CardholderID!=string.Empty || benefitsCoordination.GroupID!=string.Empty)
			{
				Writer.WriteStartElement("BenefitsCoordination");
				if(benefitsCoordination.PayerIDs.Count>0)
				{
					this.WriteIdentification(benefitsCoordination.PayerIDs,"PayerIdentification");
				}
				if(benefitsCoordination.PayerName!=string.Empty)
				{
					Writer.WriteElementString("PayerName",benefitsCoordination.PayerName);
				}
				if(benefitsCoordination.CardholderID!=string.Empty)
				{
					Writer.WriteElementString("CardholderID",	benefitsCoordination.CardholderID);
				}
				// CardholderName is written only when a CardholderID is present, not when the name
				// itself is.
				if(benefitsCoordination.CardholderID!=string.Empty)
				{
					Writer.WriteElementString("CardholderName",	benefitsCoordination.CardholderName);
				}
				if(benefitsCoordination.GroupID!=string.Empty)
				{
					Writer.WriteElementString("GroupID",	benefitsCoordination.GroupID);
				}
				if(benefitsCoordination.EffectiveDate > Utility.DefaultDate())
				{
					Writer.WriteElementString("EffectiveDate",Utility.FormatDate(benefitsCoordination.EffectiveDate,this.EnrollmentType));
				}
				if(benefitsCoordination.ExpirationDate>Utility.DefaultDate())
				{
					Writer.WriteElementString("ExpirationDate",Utility.FormatDate(benefitsCoordination.ExpirationDate,this.EnrollmentType));
				}
				if(WriteConsent)
				{
					//CONSENT is N,Y,I?
					string csConsent = string.Empty;
					if(EnrollmentType==enumEnrollmentType.RxHub)
					{
						// RxHub passes the consent value through upper-cased. SureScripts reduces
						// it to "N" for N, and "Y" for anything else, including an empty value.
						csConsent = benefitsCoordination.Consent.ToUpper();
					}
					else if(EnrollmentType == enumEnrollmentType.SureScripts)
					{
						if (benefitsCoordination.Consent.ToUpper() == "N")
							csConsent = "N";
						else csConsent = "Y";
					}
					Writer.WriteElementString("Consent", csConsent);
				}
				if(benefitsCoordination.PBMMemberID!=string.Empty)
				{
					Writer.WriteElementString("PBMMemberID",	benefitsCoordination.PBMMemberID);
				}				
				Writer.WriteEndElement();
			}
			return true;
		}
		private bool WriteRxHubSecurity(RoutingInfo Header)
		{
			bool bRet = false;
			Writer.WriteStartElement("Security");
			Writer.WriteStartElement("UsernameToken");
			// Writes an empty Username element. RxHub identifies parties through the Sender and
			// Receiver IDs that follow.
			Writer.WriteElementString("Username",string.Empty);
			Writer.WriteEndElement();
			Writer.WriteStartElement("Sender");
			// Sender and Receiver and their identification fields must not be null, or Trim
			// throws. Empty values skip their element.
			if(Header.Sender.SecondaryIdentification.Trim() != string.Empty)
				Writer.WriteElementString("SecondaryIdentification",Header.Sender.SecondaryIdentification);      
			if(Header.Sender.TertiaryIdentification.Trim() != string.Empty)
				Writer.WriteElementString("TertiaryIdentification",Header.Sender.TertiaryIdentification);
			Writer.WriteEndElement();
			Writer.WriteStartElement("Receiver");
			if(Header.Receiver.SecondaryIdentification.Trim() != string.Empty)
				Writer.WriteElementString("SecondaryIdentification",Header.Receiver.SecondaryIdentification);      
			if(Header.Receiver.TertiaryIdentification.Trim() != string.Empty)
				Writer.WriteElementString("TertiaryIdentification",Header.Receiver.TertiaryIdentification);
			Writer.WriteEndElement();
			Writer.WriteEndElement();
			// Always returns false, even though the block was written.
			return bRet;
		}

		private bool WriteTransactionSupport(string ServiceLevel)
		{
			int nServiceLevel = 0;
			bool bRet = false;
			try
			{
				// A value that cannot be parsed, or a null string, becomes 0, and then no
				// TransactionSupport element is written.
				nServiceLevel = Convert.ToInt32(ServiceLevel);			
			}
			catch
			{
				nServiceLevel=0;
			}
			if(nServiceLevel>0)
			{
				Writer.WriteStartElement("TransactionSupport");

				// Each bit adds one qualifier, in fixed order. For example, a service level of 5
				// gives NP then PC. Bits above 64 are ignored.
				if((nServiceLevel & 1)==1)
				{
					Writer.WriteElementString("SupportQualifier","NP");
				}
				if((nServiceLevel & 2)==2)
				{
					Writer.WriteElementString("SupportQualifier","PR");
				}
				if((nServiceLevel & 4)==4)
				{
					Writer.WriteElementString("SupportQualifier","PC");
				}
				if((nServiceLevel & 8)==8)
				{
					Writer.WriteElementString("SupportQualifier","RF");
				}
				if((nServiceLevel & 16)==16)
				{
					Writer.WriteElementString("SupportQualifier","CX");
				}
				if((nServiceLevel & 32)==32)
				{
					Writer.WriteElementString("SupportQualifier","MH");
				}
				if((nServiceLevel & 64)==64)
				{
					Writer.WriteElementString("SupportQualifier","EL");
				}
				Writer.WriteEndElement();
			}
			bRet =true;
			return bRet;
		}
		
		/// <summary>
		/// Creates a markedly "safe" password based on the plain text password
		/// </summary>
		/// <param name="Password">String plain text password</param>
		/// <returns>
		/// Eturns B64 encrypted markedly safe password
		/// </returns>
		private string EncryptPassword(string Password)
		{
			UnicodeEncoding ue = new UnicodeEncoding();
			// The digest is taken over the upper-cased, trimmed password in UTF-16 (little-endian)
			// bytes, so the receiving side must hash the same form. A null password throws here.
			byte[] EncodedPassword = ue.GetBytes(Password.ToUpper().Trim());
			SHA1 sha = new SHA1CryptoServiceProvider();
			// SHA-1 gives 20 bytes, which become a 28-character Base64 string.
			byte[] HashedPassword = sha.ComputeHash(EncodedPassword);
			return Convert.ToBase64String(HashedPassword);
		}

		/// <summary>
		/// Gets a "random" security nonce
		/// </summary>
		/// <returns>
		/// Returns the "random" security nonce
		/// </returns>
		private string GetNonce()
		{
			byte[] bytes = new byte[4];
			using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
			{
				rng.GetBytes(bytes);
			}
			// Yields a value from 0 to 9998. The header writes its own Nonce value rather than
			// calling this method.
			return (BitConverter.ToUInt32(bytes, 0) % 9999).ToString();
		}		

		private string GetIDString(Identification ID)
		{
			string csRet = string.Empty;
			switch(ID.IdType)
			{
				case enumSureScriptsIDType.eFILE_ID:
				case enumSureScriptsIDType.eSOCIAL_SECURITY:
				case enumSureScriptsIDType.eMutuallyDefined:
				case enumSureScriptsIDType.ePROVIDER_ID:
					// These ID types are passed through Utility.ToSSGuid. Every other type is
					// written unchanged.
					csRet = Utility.ToSSGuid(ID.Id);
					break;
				default:
					csRet = ID.Id;
					break;
			}
			return csRet;
		}
		#endregion

		#region Message Creation
		public bool StartCustomElement(string CustomElement)
		{			
			Writer.WriteStartElement(CustomElement);
			return true;
		}

		public bool EndCustomElement()
		{
			Writer.WriteEndElement();
			return true;
		}

		public bool WriteCustomElementText(string Text)
		{
			Writer.WriteString(Text);
			return true;
		}

		public bool WriteResponseStatus(ApprovalStatus Status)
		{
			Writer.WriteStartElement("Response");

			// A result that matches no branch still writes an empty Response element.
			if(Status.Approved)
			{
				if(Status.Response == enumSureScriptsRefillStatus.eAPPROVED)
				{
					Writer.WriteStartElement("Approved");
					if(!string.IsNullOrEmpty(Status.Note))
					{	
						Writer.WriteElementString("Note",Utility.SubString(Status.Note,0,70));
					}
					Writer.WriteEndElement();
				}
				else if(enumSureScriptsRefillStatus.eAPPROVED_WITH_CHANGES == Status.Response)
				{
					Writer.WriteStartElement("ApprovedWithChanges");
					if(!string.IsNullOrEmpty(Status.Note))	
					{
						Writer.WriteElementString("Note",Utility.SubString(Status.Note,0,70));
					}
					Writer.WriteEndElement();
				}
			}
			else
			{				
				if(enumSureScriptsRefillStatus.eDENIED == Status.Response)
				{
					if( enumSureScriptsDenyReason.eDENY_NEWRX_TO_FOLLOW==Status.DenyReason)
					{
						// This denial form is an empty element; the deny code and note are not
						// written.
						Writer.WriteElementString("DeniedNewPrescriptionToFollow","");
					}
					else
					{
						Writer.WriteStartElement("Denied");
							// With no deny reason, Denied can be written with no DenialReasonCode.
							// The note is cut to 70 characters, as in the approval branches.
							if(enumSureScriptsDenyReason.eNONE!=Status.DenyReason)
							{	
								Writer.WriteElementString("DenialReasonCode",Status.DenyString);
							}
							if(!string.IsNullOrEmpty(Status.Note))
							{	
								Writer.WriteElementString("DenialReason",Utility.SubString(Status.Note,0,70));
							}
						Writer.WriteEndElement();
					}
				}
			}
			Writer.WriteEndElement();
			return true;
		}
		#endregion
	}
}
