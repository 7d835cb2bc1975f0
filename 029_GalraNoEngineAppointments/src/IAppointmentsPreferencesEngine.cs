/*
 * Declares the service contract for a user's appointment-screen preferences that
 * AppointmentsPreferencesEngine implements: the show-cancelled flag, the refresh interval, the
 * open-template flag, the status color map and the list of selected resources, each as a Get and
 * Update pair.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using GalraNo.Contract.Appointments;
using GalraNo.iFX.Contract;

namespace GalraNo.Engine.Appointments
{
    [ServiceContract(Namespace = "http://www.galrano.com")]
    public interface IAppointmentsPreferencesEngine : IService
    {
        [OperationContract]
        bool GetShowCancelled();

        [OperationContract]
        void UpdateShowCancelled(bool showCancelled);

        [OperationContract]
        int GetRefreshInterval();

        [OperationContract]
        void UpdateRefreshInterval(int interval);

        [OperationContract]
        bool GetOpenTemplate();

        [OperationContract]
        void UpdateOpenTemplate(bool openTemplate);

        [OperationContract]
        IEnumerable<StatusColor> GetStatusColors();

        /// <summary>
        /// The set passed in replaces the stored map as a whole; colors with fewer than three
        /// comma-separated parts are dropped.
        /// </summary>
        [OperationContract]
        void UpdateStatusColors(IEnumerable<StatusColor> statusColors);

        [OperationContract]
        IEnumerable<Guid> GetUserResources();

        [OperationContract]
        void UpdateUserResources(IEnumerable<Guid> resources);
    }
}
