/*
 * Pairs a contact value with its kind and maps that kind to a two-letter code.
 * ContactNumberCollection keeps an ordered, typed list of these on top of CollectionBase.
 */
using System;

namespace GalraNo.Engine.Erx.SureScripts._10_6
{
	public class ContactNumber
	{
		public ContactNumber()
		{
			Number = string.Empty;
			Type = enumSureScriptsCNType.eUNKNOWN;
		}
		/// <summary>
		/// Stores both values as given with no check, so a null PhoneNumber stays null, unlike the
		/// empty string the parameterless constructor sets.
		/// </summary>
		public ContactNumber(string PhoneNumber, enumSureScriptsCNType type)
		{
			Number = PhoneNumber;
			Type = type;
		}
		public string Number
		{
			get;
			set;
		}
		public enumSureScriptsCNType Type
		{
			get;
			set;
		}
		/// <summary>
		/// Maps each kind to a two-letter code. eTELEPHONE and ePRIMARY_CONTACT both give "TE", so
		/// the code cannot be turned back into the original kind. eUNKNOWN and any unlisted value
		/// give "??".
		/// </summary>
		public string TypeStr
		{
			get
			{
				string sType = null;
				switch (Type)
				{
					case enumSureScriptsCNType.eCELL:
						sType = "CP";
						break;
					case enumSureScriptsCNType.ePAGER:
						sType = "BN";
						break;
					case enumSureScriptsCNType.eEMAIL:
						sType = "EM";
						break;
					case enumSureScriptsCNType.eFAX:
						sType = "FX";
						break;
					case enumSureScriptsCNType.eHOME_PHONE:
						sType = "HP";
						break;
					case enumSureScriptsCNType.eNIGHT_PHONE:
						sType = "NP";
						break;
					case enumSureScriptsCNType.eTELEPHONE:
						sType = "TE";
						break;
					case enumSureScriptsCNType.eWORK_PHONE:
						sType = "WP";
						break;
					case enumSureScriptsCNType.ePRIMARY_CONTACT:
						sType = "TE";
						break;
					default:
						sType = "??";
						break;
				}
				return sType;
			}
		}
	}

	public class ContactNumberCollection : System.Collections.CollectionBase
	{
		public void Add(ContactNumber cn)
		{
			this.List.Add(cn);
		}
		public void Remove(ContactNumber cn)
		{
			this.List.Remove(cn);
		}
		public ContactNumber this[int index]
		{
			get
			{
				return ((ContactNumber)this.List[index]);
			}
		}

		/// <summary>
		/// Casts each element as it goes, so an element that is not a ContactNumber throws
		/// InvalidCastException after the earlier ones have already been added.
		/// </summary>
		public void AddRange(System.Collections.ArrayList ContactNumbers)
		{
			foreach (ContactNumber cn in ContactNumbers)
			{
				Add(cn);
			}
		}
	}
}
