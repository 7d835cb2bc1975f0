using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

using GalraNo.Contract.License;
using GalraNo.DataAccess.License;
using RenvoVo.Server;

namespace GalraNo.Engine.License
{
	/// <summary>
	/// Answers the licence checks. A product passes only with a key from license_mstr that decodes,
	/// lists the product and is in force; license_detail (the enterprises, practices, providers and
	/// users registered against a limit) is read only behind such a key. Products and limits are
	/// named in the tables as LicenseHelper's tables name them; values no slot holds go by their
	/// enum name.
	/// </summary>
	[InProcServiceBehavior, IxlaTra]
	public class LicenseEngine : InProcServiceBase, ILicenseEngine
	{
		private static readonly Product[] Products = LicenseHelper.InitializeProducts();
		private static readonly Limit[] Limits = LicenseHelper.InitializeLimits();

		[OperationBehavior(TransactionScopeRequired = false)]
		public Validation ValidateProduct(eProduct eProd)
		{
			Licenses licenses;
			return ReadKey(eProd, out licenses);
		}

		/// <summary>
		/// Behind the key, the product's enterprise and practice limits must list the enterprise and
		/// practice, and its user limits the user where the site licenses named users (sys_info).
		/// </summary>
		[OperationBehavior(TransactionScopeRequired = false)]
		public Validation AuthorizeUser(string userId, eProduct app, string enterpriseID, string practiceID)
		{
			Licenses licenses;
			Validation validation = ReadKey(app, out licenses);
			Product product = FindProduct(app);
			if (!validation.Valid || product == null || product.ProductLimits == null)
			{
				return validation;
			}
			bool namedUsers = Data(d => d.UseLimitedUserLicensing());
			foreach (Limit limit in product.ProductLimits.Select(FindLimit).Where(l => l != null))
			{
				string id = limit.LimitType == eLimitType.Enterprise ? enterpriseID
					: limit.LimitType == eLimitType.Practice ? practiceID
					: limit.LimitType == eLimitType.User && namedUsers ? userId : null;
				if (id != null && Data(d => d.GetLicenseDetail(product.ProductName, limit.LimitName, id)) == 0)
				{
					validation.Valid = false;
					validation.ErrorMessage = string.Format("{0} {1} is not licensed for {2}.", limit.LimitShortDescription, id, product.ProductDescription);
					break;
				}
			}
			return validation;
		}

		/// <summary>
		/// Behind the key, the count in use (workstations connected, or entries registered against
		/// the limit), plus one when bAddOne, must not pass the count the key licenses.
		/// </summary>
		[OperationBehavior(TransactionScopeRequired = false)]
		public Validation ValidateProductLimit(eProduct eProd, eLimit eLmt, bool bAddOne)
		{
			Licenses licenses;
			Validation validation = ReadKey(eProd, out licenses);
			if (!validation.Valid)
			{
				return validation;
			}
			Limit licensed = licenses.Definitions.Limits == null ? null : licenses.Definitions.Limits.FirstOrDefault(l => l.LimitID == eLmt);
			int allowed;
			if (licensed == null || !int.TryParse(licensed.LimitValue, out allowed))
			{
				allowed = 0;
			}
			Limit limit = FindLimit(eLmt);
			string product = ProductName(eProd), name = LimitName(eLmt);
			int used = limit != null && limit.LimitType == eLimitType.Workstation
				? Data(d => d.GetWorkstations(eProd))
				: Data(d => d.GetLimits(product)).Where(l => l.LimitName == name).Sum(l => l.CurrentCountValue);
			if (used + (bAddOne ? 1 : 0) > allowed)
			{
				validation.Valid = false;
				validation.ErrorMessage = string.Format("{0} {1} in use, {2} licensed.", used, limit != null ? limit.LimitDescription : name, allowed);
			}
			return validation;
		}

		[OperationBehavior(TransactionScopeRequired = false)]
		public bool ValidateLicenseDetailExists(eProduct eProductIndex, eLimit eLimitIndex, string id)
		{
			Licenses licenses;
			return ReadKey(eProductIndex, out licenses).Valid
				&& Data(d => d.GetLicenseDetail(ProductName(eProductIndex), LimitName(eLimitIndex), id)) > 0;
		}

		/// <summary>
		/// The products of LicenseHelper's table that are shown (not Hide), each with the user's
		/// AuthorizeUser answer.
		/// </summary>
		[OperationBehavior(TransactionScopeRequired = false)]
		public List<LicensedUserProducts> ProductsForUser(string userId, string enterpriseID, string practiceID)
		{
			return Products.Where(p => p.ProductName != null && !p.Hide)
				.Select(p => new LicensedUserProducts { Product = p.ProductID, Valid = AuthorizeUser(userId, p.ProductID, enterpriseID, practiceID).Valid })
				.ToList();
		}

		/// <summary>
		/// The product's keys from license_mstr, decoded. Valid only for a key that decodes, lists the
		/// product and is in force today; otherwise ErrorMessage says why. LicenseKey is the key read.
		/// </summary>
		private Validation ReadKey(eProduct eProd, out Licenses licenses)
		{
			licenses = null;
			string name = ProductName(eProd);
			Validation validation = new Validation();
			eDecryptCodes code = eDecryptCodes.ngGeneralFailure;
			foreach (string key in Data(d => d.Key(name)))
			{
				validation.LicenseKey = key;
				if ((code = Decrypt(key, out licenses)) == eDecryptCodes.ngSuccess)
				{
					break;
				}
			}
			if (validation.LicenseKey == null)
			{
				validation.ErrorMessage = string.Format("No license key is on file for {0}.", name);
			}
			else if (code != eDecryptCodes.ngSuccess)
			{
				licenses = null;
				validation.ErrorMessage = string.Format("The license key for {0} could not be read ({1}).", name, code);
			}
			else if (licenses.Definitions == null || licenses.Definitions.Products == null
				|| !licenses.Definitions.Products.Any(p => p.ProductID == eProd && p.ValidLicense))
			{
				validation.ErrorMessage = string.Format("The license key does not cover {0}.", name);
			}
			else if (DateTime.Today < licenses.ActivationDate.Date || DateTime.Today > licenses.ExpirationDate.Date)
			{
				validation.ErrorMessage = string.Format("The license for {0} runs from {1:d} to {2:d}.", name, licenses.ActivationDate, licenses.ExpirationDate);
			}
			else
			{
				validation.Valid = true;
			}
			return validation;
		}

		/// <summary>
		/// The key format is the maker's own and no decoder ships with this program: every stored key
		/// reads as a failed decryption, so every check refuses.
		/// </summary>
		private static eDecryptCodes Decrypt(string key, out Licenses licenses)
		{
			licenses = null;
			return eDecryptCodes.ngFailedDecryption;
		}

		private T Data<T>(Func<ILicenseDataAccess, T> read)
		{
			using (ILicenseDataAccess dataAccess = CreateService<ILicenseDataAccess>())
			{
				return read(dataAccess);
			}
		}

		/// <summary>Table slots never filled have no name.</summary>
		private static Product FindProduct(eProduct eProd)
		{
			return Products.FirstOrDefault(p => p.ProductName != null && p.ProductID == eProd);
		}

		private static Limit FindLimit(eLimit eLmt)
		{
			return Limits.FirstOrDefault(l => l.LimitName != null && l.LimitID == eLmt);
		}

		private static string ProductName(eProduct eProd)
		{
			Product product = FindProduct(eProd);
			return product != null ? product.ProductName : eProd.ToString();
		}

		private static string LimitName(eLimit eLmt)
		{
			Limit limit = FindLimit(eLmt);
			return limit != null ? limit.LimitName : eLmt.ToString();
		}
	}
}
