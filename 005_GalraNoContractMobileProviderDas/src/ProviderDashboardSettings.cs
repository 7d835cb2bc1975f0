/*
 * Carries the result of GetSettings in IProviderDashboardManager as one serialized data contract:
 * permission flags for dashboard actions, the appointment, task and pending queue listings, and
 * the queue's access flag and abnormal count.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using GalraNo.Contract.Appointments;
using GalraNo.Contract.ClinicalTasking;
using GalraNo.Contract.Mobile.ProviderApprovalQueue;

namespace GalraNo.Contract.Mobile.ProviderDashboard
{
  /// <summary>
  /// The explicit Name and Namespace fix the wire contract, so renaming or moving the class leaves
  /// serialized messages unchanged.
  /// </summary>
  [DataContract(Namespace="GalraNo.Contract.Mobile.ProviderDashboard", Name="ProviderDashboardSettings")]
  public class ProviderDashboardSettings
  {
    [DataMember]
    public bool ViewAppointmentsByResources {get;set;}

    [DataMember]
    public bool ViewAppointmentsAllowed {get;set;}

    [DataMember]
    public bool AddMedicationAllowed {get;set;}

    /// <summary>
    /// No Name is given here, so the property name AddAllergyAllowd is the serialized element name,
    /// and renaming it changes the contract clients see.
    /// </summary>
    [DataMember]
    public bool AddAllergyAllowd {get;set;}

    [DataMember]
    public bool AddDiagnosisAllowed {get;set;}

    [DataMember]
    public bool AddProcedureAllowed {get;set;}

    [DataMember]
    public bool AddPatientAllowed {get;set;}

    [DataMember]
    public bool UpdatePatientAllowed {get;set;}

    [DataMember]
    public bool AddTelephoneCallAllowed {get;set;}

    [DataMember]
    public IEnumerable<Appointment> Appointments {get;set;}

    [DataMember]
    public IEnumerable<ToDoTask> Tasks {get;set;}

    [DataMember]
    public IEnumerable<QueueItemListing> PaqPendingItems { get; set; }

    [DataMember]
    public int PaqAbnormalCount { get; set; }

    [DataMember]
    public bool PaqAccessAllowed { get; set; }

    [DataMember]
    public bool PaqDisplayTestDesc { get; set; }
  }
}
