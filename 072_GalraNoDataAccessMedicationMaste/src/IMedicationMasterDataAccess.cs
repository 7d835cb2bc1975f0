#region Namespaces

using System;
using System.Collections.Generic;
using System.ServiceModel;
using GalraNo.Contract.MedicationMaster;
using GalraNo.Contract.ClinicalChart;
using GalraNo.iFX.Contract;

#endregion Namespaces

namespace GalraNo.DataAccess.MedicationMaster
{
    /// <summary>
    /// Service contract for the medication master data access
    /// </summary>
    [ServiceContract(Namespace = "http://contracts.example")]
    public interface IMedicationMasterDataAccess : IService
    {
        #region Basic definitions

        /// <summary>
        /// Gets a medication by its ndc id
        /// </summary>
        /// <param name="ndcId">Ndc id of a medciation</param>
        /// <returns>Medication Master with the given Ndc id</returns>
        [OperationContract]
        GalraNo.Contract.MedicationMaster.MedicationMaster GetMedicationByNdcId(string ndcId);

        /// <summary>
        /// Checks if fax transmission is allowed for the medication with the given med id.
        /// </summary>
        [OperationContract]
        bool IsFaxAllowed(int medId);

        /// <summary>
        /// Checks if ERx transmission is allowed
        /// </summary>
        [OperationContract]
        bool IsErxAllowed(int medId);

        /// <summary>
        /// Converts the MedicationMasterSearchResult to a MedicationMaster object
        /// </summary>
        /// <param name="msd">Med Master search result</param>
        /// <returns><see cref="GalraNo.Contract.MedicationMaster.MedicationMaster" /></returns>
        [OperationContract]
        GalraNo.Contract.MedicationMaster.MedicationMaster GetMedicationFromSearchResult(MedicationMasterSearchResult msd);

        /// <summary>
        /// Loads the dosing information for a drug
        /// </summary>
        /// <param name="gcnSeqNo">GCN number</param>
        [OperationContract]
        IEnumerable<DosingInformation> GetDosingInformation(int gcnSeqNo);

        /// <summary>
        /// Loads the pediatric dosing information for a drug by its GCN sequence number. It returns
        /// a collection, so a drug can have several entries.
        /// </summary>
        [OperationContract]
        IEnumerable<PediatricDosingInformation> GetPediatricDosingInformation(int gcnSeqNo);

        /// <summary>
        /// Loads the geriatric dosing information for a drug by its GCN sequence number. It returns
        /// a collection, so a drug can have several entries.
        /// </summary>
        [OperationContract]
        IEnumerable<GeriatricDosingInformation> GetGeriatricDosingInformation(int gcnSeqNo);

        /// <summary>
        /// Determines if a provider is authorized to write an order for a medication due to DEA schedule
        /// </summary>
        /// <param name="providerId">Id of the provider</param>
        /// <param name="ndcId">Ndc code</param>
        /// <returns>Providers DEA schedule checker indicator</returns>
        [OperationContract]
        bool GetDeaCheckIndicator(Guid providerId, string ndcId);

        /// <summary>
        /// Loads the basic order detail of all the defined system and custom orders (based on the privacy constraint)
        /// </summary>
        /// <param name="medId">Medication Identifier</param>
        /// <param name="providerId">Provider Identifier</param>
        /// <returns>List of basic order detail(GCN/system or custom) based on the privacy constraint.</returns>
        [OperationContract]
        IEnumerable<DosageOrder> GetBasicDefaultOrderList(int medId, Guid providerId);

        /// <summary>
        /// Loads the default dosage order detail
        /// </summary>
        /// <param name="gcnSeqNo">GCN sequence number</param>
        /// <returns>Default dosage order detail</returns>
        [OperationContract]
        DosageOrder GetDefaultOrder(int gcnSeqNo);

        /// <summary>
        /// Loads the non default dosage order detail
        /// </summary>
        /// <param name="gcnSeqNo">GCN sequence number</param>
        /// <returns>Non default dosage order detail</returns>
        [OperationContract]
        IEnumerable<DosageOrder> GetNonDefaultOrders(int gcnSeqNo);

        /// <summary>
        /// Loads the custom orders created by a provider
        /// </summary>
        /// <param name="gcnSeqNo">GCN sequence number</param>
        /// <param name="providerId">Id of the provider for whom to fetch the custom orders</param>
        /// <returns>Custom dosage order detail</returns>
        [OperationContract]
        IEnumerable<DosageOrder> GetCustomOrdersForProvider(int gcnSeqNo, Guid providerId);
        /// <summary>
        /// Loads the most used orders for a medication and a provider
        /// </summary>
        /// <param name="gcnSeqNo">GCN sequence number</param>
        /// <param name="providerId">Provider id</param>
        /// <returns>Collection of the most used orders</returns>
        [OperationContract]
        IEnumerable<DosageOrder> GetMostUsedOrders(int gcnSeqNo, Guid providerId);
        /// <summary>
        /// Gets all sig units.
        /// </summary>
        [OperationContract]
        IEnumerable<SigUnit> GetAllSigUnits();
        /// <summary>
        /// Gets the custom sig units. These come back as the same SigUnit type as GetAllSigUnits,
        /// from a separate operation.
        /// </summary>
        [OperationContract]
        IEnumerable<SigUnit> GetAllCustomSigUnits();
        /// <summary>
        /// Gets the DEA id for a medication. Both the med id and the GCN sequence number are part
        /// of the lookup key.
        /// </summary>
        [OperationContract]
        string GetDeaId(int medId, int gcnSeqNo);
        /// <summary>
        /// Saves a provider's custom dosage order and returns a Guid for it. The Guid pairs with
        /// the customDosageOrderId parameter of GetCustomDosageOrder. Callers pass their own
        /// transactionId so the save can be grouped with other calls that take the same id.
        /// </summary>
        [OperationContract]
        Guid SaveCustomDosageOrder(CustomDosageOrder order, Guid transactionId);
        /// <summary>
        /// To Get Dosage Order Detail for a given po master id
        /// </summary>
        /// <returns>DosageOrder object containing Order Information</returns>
        [OperationContract]
        DosageOrder GetDosageOrderFromPoeostrid(int poeostrid);

        /// <summary>
        /// Loads a custom dosage order by the id that SaveCustomDosageOrder returns. The
        /// transactionId is part of the contract, so callers need one here as well as on the save.
        /// </summary>
        [OperationContract]
        DosageOrder GetCustomDosageOrder(Guid customDosageOrderId, Guid transactionId);

        /// <summary>
        /// Loads a provider order by its Guid id.
        /// </summary>
        [OperationContract]
        ProviderOrder GetProviderOrderForId(Guid providerOrderId);

        /// <summary>
        /// Check the availablity of medication
        /// </summary>
        /// <param name="medId">Med Id of med</param>
        /// <returns>Availablity Status</returns>
        [OperationContract]
        bool MedicationAvailablityCheck(int medId);

        /// <summary>
        /// Gets the generic medication med id
        /// </summary>
        /// <returns>Genergic med id</returns>
        [OperationContract]
        int GetGenericMedId(int medId);

        /// <summary>
        /// Gets the rx unit for a given ndc code
        /// </summary>
        /// <param name="ndcId">Ndc Code</param>
        /// <returns>Rx unit</returns>
        [OperationContract]
        string GetRxUnitCodeByNdcId(string ndcId);

        /// <summary>
        /// To Get PRN Reasons
        /// </summary>
        /// <returns>IList of type Strings</returns>
        [OperationContract]
        IList<string> GetPRNReasons();

        /// <summary>
        /// Gets list of medication strengths
        /// </summary>
        [OperationContract]
        IList<MedicationStrength> GetMedicationStregths(int medId);

        /// <summary>
        /// Loads the list of all generic medication for the med id
        /// </summary>
        [OperationContract]
        IList<GalraNo.Contract.MedicationMaster.MedicationMaster> GetGenericMeds(int medId);

        /// <summary>
        /// Gets med information for the given Med_ID. This method gets the default unit of measure for each Form_ID
        /// from the order route table. This method provides a instance of MedicationMasterSearchResult on which binding
        /// can be applied.
        /// </summary>
        /// <param name="medId">MedId</param>
        /// <returns>Medication Master search object instance on which binding can occur</returns>
        [OperationContract]
        IList<MedicationMasterSearchResult> GetMedicationMaster(int medId);

        /// <summary>
        /// To get the Medication name
        /// </summary>
        [OperationContract]
        string GetMedicationName(int medId, int GCNSeqNo);

        /// <summary>
        /// Checks if the generic is available to the med id
        /// </summary>
        /// <param name="medid">medid</param>
        /// <returns>true/false</returns>
        [OperationContract]
        bool GenericAvailable(int medid);
        /// <summary>
        /// Loads a dosage order by its poeostrid. GetDosageOrderFromPoeostrid takes the same kind
        /// of key and also returns a DosageOrder, so check which of the two a caller relies on
        /// before changing either.
        /// </summary>
        [OperationContract]
        DosageOrder GetOrderByPoeostrid(int poeostrid);

        /// <summary>
        /// Saves the prescriber sig details carried on the given patient medication. No value comes
        /// back, so callers learn of a failure only through a fault raised by the service call.
        /// </summary>
        [OperationContract]
        void SaveProviderSigDetails(PatientMedication patientMedication, Guid transactionId);
        /// <summary>
        /// Tells the caller if standard sig is enabled. It takes no arguments, so the answer does
        /// not depend on a medication or a provider.
        /// </summary>
        [OperationContract]
        bool EnableStandardSig();
        #endregion    
    }
}
