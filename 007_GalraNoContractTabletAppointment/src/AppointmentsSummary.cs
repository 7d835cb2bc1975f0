using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GalraNo.Contract.Tablet.Appointments
{
  /// <summary>
  /// Encapsulates a collection of appointments and related scheduling permissions.
  /// </summary>
  [DataContract]
  public class AppointmentsSummary
  {
    #region Public Properties
    /// <summary>
    /// If true, the user is permitted to view appointments.  If false, the user is not permitted to view appointments.
    /// </summary>
    [DataMember]
    public bool ViewAllowed { get; set; }

    /// <summary>
    /// Collection of appointment(s).
    /// </summary>
    [DataMember]
    public IEnumerable<Appointment> Appointments { get; set; }
    #endregion
  }
}
