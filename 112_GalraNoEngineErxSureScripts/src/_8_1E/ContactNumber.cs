/*
 * Pairs a number or address with its kind and maps the kind to a two-letter type code.
 * ContactNumberCollection is a typed list of these objects.
 */
using System;
using GalraNo.Erx.Objects;

namespace GalraNo.Engine.Erx.SureScripts._8_1E
{
	/// <summary>
	/// Summary description for ContactNumber.
	/// </summary>
	public class ContactNumber
	{
		#region Constructors

		public ContactNumber()
		{
			this.Number = string.Empty;
			this.Type = enumSureScriptsCNType.eUNKNOWN;
		}

		/// <summary>
		/// Stores the arguments as given. A null number stays null, unlike the parameterless
		/// constructor, which uses an empty string.
		/// </summary>
		public ContactNumber(string PhoneNumber, enumSureScriptsCNType type)
		{
			this.Number = PhoneNumber;
			this.Type = type;
		}

		#endregion

		#region Properties
		/// <summary>
		/// Contact Number
		/// </summary>
		public string Number { get; set; }

		/// <summary>
		/// Type of number (cell, home, etc)
		/// </summary>
		public enumSureScriptsCNType Type { get; set; }

		/// <summary>
		/// String representing the contact number type per the Surescripts spec
		/// </summary>
		public string TypeStr
		{
			// eTELEPHONE and ePRIMARY_CONTACT both give "TE", so the code alone cannot tell them
			// apart. eUNKNOWN, the parameterless default, and any unlisted value give "??".
			get
			{
				string typeStr;
				switch (this.Type)
				{
					case enumSureScriptsCNType.eCELL:
						typeStr = "CP";
						break;

					case enumSureScriptsCNType.ePAGER:
						typeStr = "BN";
						break;

					case enumSureScriptsCNType.eEMAIL:
						typeStr = "EM";
						break;

					case enumSureScriptsCNType.eFAX:
						typeStr = "FX";
						break;

					case enumSureScriptsCNType.eHOME_PHONE:
						typeStr = "HP";
						break;

					case enumSureScriptsCNType.eNIGHT_PHONE:
						typeStr = "NP";
						break;

					case enumSureScriptsCNType.eTELEPHONE:
						typeStr = "TE";
						break;

					case enumSureScriptsCNType.eWORK_PHONE:
						typeStr = "WP";
						break;

					case enumSureScriptsCNType.ePRIMARY_CONTACT:
						typeStr = "TE";
						break;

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
	/// ArgumentNullException through CollectionBase validation, and removing an item that is not in
	/// the list throws ArgumentException.
	/// </summary>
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
			get { return (ContactNumber)this.List[index]; }
		}

		/// <summary>
		/// Each ArrayList element is cast to ContactNumber. An element of another type throws
		/// InvalidCastException partway through, and the items before it stay added.
		/// </summary>
		public void AddRange(System.Collections.ArrayList ContactNumbers)
		{
			foreach (ContactNumber cn in ContactNumbers)
			{
				this.Add(cn);
			}
		}
	}
}
