/*
 * Declares the pharmacy service contract: a general search, an electronic-prescribing search that
 * can include mail-order pharmacies, and a per-patient mail-order permission check.
 */
using System;
using System.ServiceModel;
using GalraNo.iFX.Contract;
using GalraNo.Contract.Pharmacies;

namespace GalraNo.Engine.Pharmacies
{
	[ServiceContract(Namespace = "http://www.vendor.example")]
    public interface IPharmacyEngine : IService
    {
		[OperationContract]
		PharmacySearchResult Search(PharmacySearchCriteria filter);
		[OperationContract]
		PharmacySearchResult SearchERX(PharmacySearchCriteria filter, bool includeMailOrder);
        [OperationContract]
        bool MailOrderPermssion(Guid patientId);
    }
}
