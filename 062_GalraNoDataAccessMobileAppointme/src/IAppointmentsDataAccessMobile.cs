/*
 * Declares a WCF service contract for mobile and tablet appointment reads: provider appointments
 * by day, range or next-and-last, resource appointments by range, the user's provider and resource
 * ids, a string map, practice providers and resources, and conversion of a provider appointment
 * into two other appointment types.
 */
using System; 
using System.Collections.Generic;
using System.ServiceModel;
using GalraNo.iFX.Contract;
using GalraNo.Contract.Appointments;
using GalraNo.Contract.Mobile.Appointments;
using GalraNo.Contract.Tablet.Appointments;

namespace GalraNo.DataAccess.Mobile.Appointments
{
    /// <summary>
    /// The namespace sets the XML namespace of the contract's messages, so changing it breaks
    /// clients built against the current one.
    /// </summary>
    [ServiceContract(Namespace = "http://www.galrano.com")]
    public interface IAppointmentsDataAccessMobile : IService
    {
        [OperationContract]
        IEnumerable<ProviderAppointment> GetProviderAppointments(IEnumerable<Guid> providers, Guid providerId, DateTime apptDate, bool showCancelled, bool onlyForCurrentProvider);

        [OperationContract]
        IEnumerable<ProviderAppointment> GetProviderAppointmentsByRange(IEnumerable<Guid> providers, Guid providerId, DateTime startDate, DateTime stopDate, bool showCancelled, bool onlyForCurrentProvider);

        /// <summary>
        /// Appointment is fully qualified here and below because two imported namespaces both
        /// define it.
        /// </summary>
        [OperationContract]
        IEnumerable<GalraNo.Contract.Tablet.Appointments.Appointment> GetResourceAppointmentsByRange(IEnumerable<Guid> resources, DateTime startDate, DateTime endDate, bool ehrDetailOverride, bool showCancelled);

        [OperationContract]
        IEnumerable<Guid> GetUserProviders();

        [OperationContract]
        IEnumerable<Guid> GetUserResources();

        [OperationContract]
        IEnumerable<Guid> GetUserResourceForCurrentProvider(Guid providerId);

        [OperationContract]
        Dictionary<string, string> GetStatusColorMap();

        [OperationContract]
        GalraNo.Contract.Appointments.Appointment ConvertProviderAppointment(ProviderAppointment appt);

        [OperationContract]
        GalraNo.Contract.Tablet.Appointments.Appointment ConvertProviderAppointmentForTablet(ProviderAppointment appt);

        /// <summary>
        /// Unlike the other provider queries, this takes a personId and no date or range.
        /// </summary>
        [OperationContract]
        IEnumerable<ProviderAppointment> GetNextAndLastProviderAppointments(IEnumerable<Guid> providers, Guid providerId, Guid personId, bool showCancelled, bool onlyForCurrentProvider);

        [OperationContract]
        IEnumerable<PracticeProvider> GetPracticeProviders();

        [OperationContract]
        IEnumerable<PracticeProvider> GetPracticeResources();
    }
}
