namespace GalraNo.Engine.MedicationMaster
{
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;
    using GalraNo.Contract.MedicationMaster;

    /// <summary>
    /// The medication service.
    /// </summary>
    [ServiceContract(Namespace = "http://www.medsoft.example")]
    public interface IMedicationMasterEngine : iFX.Contract.IService
    {
        /// <summary>
        /// Gets the medication from search result.
        /// </summary>
        /// <param name="msd">
        /// The MSD.
        /// </param>
        /// <returns>
        /// Retrieve approved medication details for each available source.
        /// </returns>
        [OperationContract]
        MedicationMaster GetMedicationFromSearchResult(MedicationMasterSearchResult msd);

        /// <summary>
        /// Validates the dosing.
        /// </summary>
        /// <param name="providerId">
        /// The provider id.
        /// </param>
        /// <param name="criteria">
        /// The criteria.
        /// </param>
        /// <param name="customSig">
        /// The custom sig.
        /// </param>
        /// <returns>
        /// Valid string.
        /// </returns>
        [OperationContract]
        string ValidateDosing(Guid providerId, DosingCriteria criteria, CustomDosageOrder customSig = null);
      
        /// <summary>
        /// Gets the simple sig list.
        /// </summary>
        /// <param name="medId">
        /// The med id.
        /// </param>
        /// <param name="providerId">
        /// The provider id.
        /// </param>
        /// <returns>
        /// List of Sigs.
        /// </returns>
        [OperationContract]
        IEnumerable<Sig> GetSimpleSigList(int medId, Guid providerId);

        /// <summary>
        /// Gets the full sig list.
        /// </summary>
        /// <param name="gcnSeqNo">
        /// The gcn seq no.
        /// </param>
        /// <param name="providerId">
        /// The provider id.
        /// </param>
        /// <param name="currentProviderId">
        /// The current provider id.
        /// </param>
        /// <returns>
        /// List of Sigs.
        /// </returns>
        [OperationContract]
        IEnumerable<Sig> GetFullSigList(int gcnSeqNo, Guid providerId, Guid currentProviderId);

        /// <summary>
        /// Gets the dosing information.
        /// </summary>
        /// <param name="criteria">
        /// The criteria.
        /// </param>
        /// <returns>
        /// The dosing information.
        /// </returns>
        [OperationContract]
        string GetDosingInformation(DosingCriteria criteria);

        /// <summary>
        /// Gets the prn reason list.
        /// </summary>
        /// <returns>
        /// List of reasons.
        /// </returns>
        [OperationContract]
        IEnumerable<string> GetPrnReasonList();

        /// <summary>
        /// Gets the provider information list.
        /// </summary>
        /// <returns>
        /// Provider information list.
        /// </returns>
        [OperationContract]
        IEnumerable<ProviderInformation> GetProviderList();

        /// <summary>
        /// Gets the serve location list.
        /// </summary>
        /// <returns>
        /// Location list.
        /// </returns>
        [OperationContract]
        IEnumerable<LocationInformation> GetLocationList();

        /// <summary>
        /// Gets the sig unit list.
        /// </summary>
        /// <returns>
        /// Sig unit list.
        /// </returns>
        [OperationContract]
        IEnumerable<SigUnit> GetSigUnitList();

        /// <summary>
        /// Get only the custom sig units in the list.
        /// </summary>
        /// <returns>
        /// List of custom sig units.
        /// </returns>
        [OperationContract]
        IEnumerable<SigUnit> GetCustomSigUnitList();

        /// <summary>
        /// Gets the DEAID
        /// </summary>
        /// <param name="medId">
        /// The medId
        /// </param>
        /// <param name="gcnSeqNo">
        /// The gcn
        /// </param>
        /// <returns>
        /// Returns Dea class.
        /// </returns>
        [OperationContract]
        string GetDeaId(int medId, int gcnSeqNo);

        /// <summary>
        /// Calculates the dose & duration
        /// </summary>
        /// <param name="poeostrid">
        /// The poe dosage order id
        /// </param>
        /// <returns>
        /// Dosing & Quantity given the dosage order id.
        /// </returns>
        [OperationContract]
        DosingQuantityAndDuration CalculateDosingQuantityAndDurationFromDosageOrder(int poeostrid);

        /// <summary>
        /// Calculates the dose & duration
        /// </summary>
        /// <param name="customDosageOrder">
        /// The custom dosage order
        /// </param>
        /// <returns>
        /// Dosing & Quantity given the custom dosage order.
        /// </returns>
        [OperationContract]
        DosingQuantityAndDuration CalculateDosingQuantityAndDurationFromCustomDosageOrder(CustomDosageOrder customDosageOrder);

        /// <summary>
        /// Gets the custom dosage order from dosage order
        /// </summary>
        /// <param name="poeostrid">
        /// The poeostrid
        /// </param>
        /// <returns>
        /// Custom Dosage order.
        /// </returns>
        [OperationContract]
        CustomDosageOrder GetCustomDosageOrderFromDosageOrder(int poeostrid);

        /// <summary>
        /// Gets the custom dosage order
        /// </summary>
        /// <param name="id">
        /// Id of the custom dosage order
        /// </param>
        /// <param name="transactionId">
        /// Id of the transaction
        /// </param>
        /// <returns>
        /// Custom dosage order.
        /// </returns>
        [OperationContract]
        CustomDosageOrder GetCustomDosageOrderForId(Guid id, Guid transactionId);

        /// <summary>
        /// Gets the medication sig from custom dosage order
        /// </summary>
        /// <param name="customDosageOrder">
        /// Custom dosage order
        /// </param>
        /// <returns>
        /// Sig.
        /// </returns>
        [OperationContract]
        SigFromCustomDosageOrderResult GetSigFromCustomDosageOrder(CustomDosageOrder customDosageOrder);

        /// <summary>
        /// Gets the medication sig from dosage order
        /// </summary>
        /// <param name="dosageOrder">
        /// The dosage order
        /// </param>
        /// <returns>
        /// The SIG from dosage order.
        /// </returns>
        [OperationContract]
        string GetSigFromDosageOrder(DosageOrder dosageOrder);
    }
}
