/*
 * Forwards license checks to a license engine: each operation creates a fresh ILicenseEngine
 * client through CreateService, passes its arguments through unchanged and returns the engine's
 * result. Nothing is kept between calls, so the operations can be called in any order.
 */
using System;
using System.Collections.Generic;

using GalraNo.Contract.License;
using GalraNo.Engine.License;
using GalraNo.iFX.Contract;
using RenvoVo.Server;

using System.ServiceModel;

namespace GalraNo.Manager.License {
	[IntranetServiceBehavior]
	public class LicenseManager : ServiceBase, ILicenseManager {
		[OperationBehavior(TransactionScopeRequired = false)]
		public Validation AuthorizeUser(string userId, eProduct app, string enterpriseId, string practiceId) {
			ILicenseEngine _client = CreateService<ILicenseEngine>();
			// If the client does not implement IDisposable, the as-cast gives null and using skips
			// disposal. Otherwise the client is disposed right after the engine returns its
			// result.
			using (_client as IDisposable) {
				return _client.AuthorizeUser(userId, app, enterpriseId, practiceId);
			}
		}

		public Validation ValidateProduct(eProduct eProd) {
			ILicenseEngine _client = CreateService<ILicenseEngine>();
			using (_client as IDisposable) {
				return _client.ValidateProduct(eProd);
			}
		}

		public Validation ValidateProductLimit(eProduct eProd, eLimit eLmt, bool bAddOne) {
			ILicenseEngine _client = CreateService<ILicenseEngine>();
			using (_client as IDisposable) {
				return _client.ValidateProductLimit(eProd, eLmt, bAddOne);
			}
		}

		public List<LicensedUserProducts> ProductsForUser(string userId, string enterpriseId, string practiceId) {
			ILicenseEngine _client = CreateService<ILicenseEngine>();
			using (_client as IDisposable) {
				return _client.ProductsForUser(userId, enterpriseId, practiceId);
			}
		}
	}
}
