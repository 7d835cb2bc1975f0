using System.ServiceModel;

namespace GalraNo.Engine.ClinicalTasking
{
    /// <summary>
    /// Interface for user preference engine.
    /// </summary>
    [ServiceContract(Namespace = "http://www.galrano.com")]
    public interface IClinicalTaskingPreferencesEngine : GalraNo.iFX.Contract.IService
    {
        /// <summary>
        /// Check if user has setup show completed task preference.
        /// </summary>
        /// <returns>Show completed tasks preference.</returns>
        [OperationContract]
        bool GetShowCompleted();

        /// <summary>
        /// Updates show completed tasks preferences.
        /// </summary>
        /// <param name="showCompleted">Indicator of if completed tasks should be shown.</param>
        [OperationContract]
        void UpdateShowCompleted(bool showCompleted);

        /// <summary>
        /// Check if user has setup show deleted task preference.
        /// </summary>
        /// <returns>Show deleted tasks preference.</returns>
        [OperationContract]
        bool GetShowDeleted();

        /// <summary>
        /// Updates show deleted tasks preferences.
        /// </summary>
        /// <param name="showDeleted">Indicator of if deleted tasks should be shown.</param>
        [OperationContract]
        void UpdateShowDeleted(bool showDeleted);

        /// <summary>
        /// Check if user has setup show tasks assigned to other tasks preference.
        /// </summary>
        /// <returns>Show tasks assigned to other tasks preference.</returns>
        [OperationContract]
        bool GetShowAssignedToOthers();

        /// <summary>
        /// Updates show tasks assgined to others tasks preferences.
        /// </summary>
        /// <param name="showAssignedToOthers">Indicator of if tasks assigned to other tasks should be shown.</param>
        [OperationContract]
        void UpdateShowAssignedToOthers(bool showAssignedToOthers);

        /// <summary>
        /// Check if user has setup open task list preference and whether or not to refresh on open.
        /// </summary>
        /// <param name="refreshOnOpen">Indicator of if task should refresh on open.</param>
        /// <param name="refreshTimeout">Auto refresh timeout value.</param>
        [OperationContract]
        void GetRefreshDisplay(ref bool refreshOnOpen, ref int refreshTimeout);

        /// <summary>
        /// Updates refresh dislpay preferences.
        /// </summary>
        /// <param name="refreshOnOpen">Indicator of if task should refresh on open.</param>
        /// <param name="refreshTimeout">Auto refresh timeout value.</param>
        [OperationContract]
        void UpdateRefreshDisplay(bool refreshOnOpen, int refreshTimeout);
    }
}
