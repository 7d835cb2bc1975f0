using System.Collections.Generic;
using System.ServiceModel;

using GalraNo.Contract.License;
using GalraNo.iFX.Contract;


namespace GalraNo.Engine.License
{
	/// <summary>
	/// WCF contract for license checks. The Namespace value becomes the XML namespace of the
	/// messages, so changing it breaks clients built against the current contract.
	/// </summary>
	[ServiceContract(Namespace = "http://www.galrano.example")]
	public interface ILicenseEngine : IService
	{
		/// <summary>
		/// Method to verify whether a given user has the right to access
		/// a product in a given practice.
		/// </summary>
		/// 
		/// <param name="userId">
		/// Id of the user to authorize
		/// </param>
		///
		/// <param name="app">
		/// Application to authorize against
		/// </param>
		///
		/// <param name="practiceID">
		/// Practice ID to authorize against
		/// </param>
		///
		/// <returns>
		/// Validation structure.
		/// </returns>
		[OperationContract()]
		Validation AuthorizeUser(
										string userId,
									eProduct app,
								string enterpriseID,
								  string practiceID
								);

		/// <summary>
		/// Method to validate a product.
		/// </summary>
		/// 
		/// <param name="eProd">
		/// eProduct value
		/// </param>
		///
		/// <returns>
		/// Validate structure.
		/// </returns>
		[OperationContract()]
		Validation ValidateProduct(eProduct eProd);


		/// <summary>
		/// The name bAddOne suggests the check counts one more use on top of current usage. That
		/// meaning is not confirmed by the contract itself.
		/// </summary>
		[OperationContract()]
		Validation ValidateProductLimit(eProduct eProd, eLimit eLmt, bool bAddOne);

		/// <summary>
		/// Returns a plain bool rather than a Validation structure. The id is checked for the given
		/// product and limit pair.
		/// </summary>
		[OperationContract()]
		bool ValidateLicenseDetailExists(eProduct eProductIndex, eLimit eLimitIndex, string id);

		/// <summary>
		/// Method to retrieve all products a user has permission to.
		/// </summary>
		/// 
		/// <param name="userId">
		/// Id of the user to authorize
		/// </param>
		///
		/// <param name="practiceID">
		/// Practice ID to authorize against
		/// </param>
		///
		/// <returns>
		/// List of LicensedUserProducts
		/// </returns>

		[OperationContract()]
		List<LicensedUserProducts> ProductsForUser(
			string userId,
			string enterpriseID,
			string practiceID
							);

    }
}
