#region Using Directives

using System.Collections.Generic;

using System.ServiceModel;

using GalraNo.iFX.Contract;

using Cct = GalraNo.Contract.ClinicalChart;

#endregion

namespace GalraNo.Contract.Orders.Ordering
{
    /// <summary>
    /// Defines the methods required to order new items for the patient.
    /// </summary>
    [ServiceContract( Namespace = "http://www.galrano.example" )]
    public interface IPatientOrderManager
        : IService
    {
        #region Methods
        /// <summary>
        /// Gets a value that indicates if the provided order is either comleted or signed off; if so readonly.
        /// </summary>
        /// <param name="orderID">The order id to check.</param>
        /// <returns>true if the order is signed off or completed; otherwise returns false.</returns>
        [OperationContract]
        bool IsReadOnly( System.Guid orderID );

        /// <summary>
        /// Retrieves all the orders set up in MPN
        /// </summary>
        /// <returns>a collection of patient orders</returns>
        [OperationContract]
        IEnumerable<Cct::PatientOrder> Get();

        /// <summary>
        /// Gets the ordering settings.
        /// </summary>
        [OperationContract]
        Cct::PatientOrderSettings GetSettings();

        #endregion
    }
}
