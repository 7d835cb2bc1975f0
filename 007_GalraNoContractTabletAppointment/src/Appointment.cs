/*
 * Carries one appointment, with its patient, address, provider, location and resource fields, as a
 * WCF data contract in the namespace and name set below. Most properties are paired with a column
 * name through the Column attribute, while the rest carry no column name and are serialized only.
 * ExtensionData lets the DataContractSerializer keep members it does not recognise, so they can
 * survive a round trip.
 */
using System;
using System.Runtime.Serialization;

using GalraNo.iFX.Data.Entity;

namespace GalraNo.Contract.Tablet.Appointments
{
  /// <summary>
  /// A single scheduled appointment, including patient, provider, location and resource details.
  /// </summary>
  [DataContract(Namespace = "GalraNo.Contract.Appointments", Name = "Appointment")]
  public class Appointment : IExtensibleDataObject
  {
    #region Public Properties
    [Column("appt_id")]
    [DataMember]
    public Guid UniqueId { get; set; }

    [DataMember]
    [Column("event_id")]
    public Guid EventId { get; set; }

    /// <summary>
    /// The date is held as a string here. ApptDate below holds a DateTime that has no column name.
    /// </summary>
    [DataMember]
    [Column("appt_date")]
    public string ApptDateShort { get; set; }

    [DataMember]
    [Column("begintime")]
    public string BeginTime { get; set; }

    [Column("endtime")]
    [DataMember]
    public string EndTime { get; set; }

    [Column("duration")]
    [DataMember]
    public int Duration { get; set; }

    /// <summary>
    /// Property names often differ from their column names. Here Reason maps to details, Subject to
    /// event, and ProviderId further down to rendering_provider_id.
    /// </summary>
    [Column("details")]
    [DataMember]
    public string Reason { get; set; }

    [Column("event")]
    [DataMember]
    public string Subject { get; set; }

    [Column("workflow_room")]
    [DataMember]
    public string Room { get; set; }

    [Column("workflow_status")]
    [DataMember]
    public string Status { get; set; }

    /// <summary>
    /// The cancel_ind column is typed as a bool, while the incl_ind and excl_ind indicators further
    /// down are kept as strings.
    /// </summary>
    [Column("cancel_ind")]
    [DataMember]
    public bool Cancelled { get; set; }

    [Column("person_id")]
    [DataMember]
    public Guid PersonId { get; set; }

    [Column("last_name")]
    [DataMember]
    public string PersonLastName { get; set; }

    [Column("first_name")]
    [DataMember]
    public string PersonFirstName { get; set; }

    [Column("middle_name")]
    [DataMember]
    public string PersonMiddleName { get; set; }

    [DataMember]
    [Column("date_of_birth")]
    public string PersonDateOfBirth { get; set; }

    [DataMember]
    [Column("address_line_1")]
    public string AddressLine1 { get; set; }

    [DataMember]
    [Column("address_line_2")]
    public string AddressLine2 { get; set; }

    [Column("city")]
    [DataMember]
    public string City { get; set; }

    [Column("state")]
    [DataMember]
    public string State { get; set; }

    [Column("zip")]
    [DataMember]
    public string Zip { get; set; }

    [Column("home_phone")]
    [DataMember]
    public string HomePhone { get; set; }

    [DataMember]
    [Column("day_phone")]
    public string DayPhone { get; set; }

    [DataMember]
    [Column("image_id")]
    public Guid ImageId { get; set; }

    /// <summary>
    /// ImageData has no column name. Only ImageId comes from a column, so the bytes stay unset
    /// unless some other code assigns them.
    /// </summary>
    [DataMember]
    public byte[] ImageData { get; set; }

    [DataMember]
    [Column("rendering_provider_id")]
    public Guid ProviderId { get; set; }

    [DataMember]
    [Column("location_id")]
    public Guid LocationId { get; set; }

    [DataMember]
    [Column("resource_id")]
    public Guid ResourceId { get; set; }

    [Column("description")]
    [DataMember]
    public string ResourceDescription { get; set; }

    [Column("privacy_level")]
    [DataMember]
    public int PrivacyLevel { get; set; }

    [Column("incl_ind")]
    [DataMember]
    public string IncludeInd { get; set; }

    [Column("excl_ind")]
    [DataMember]
    public string ExcludeInd { get; set; }

    /// <summary>
    /// ApptDate, DisplayColorString and Restricted carry no Column attribute, so whatever code
    /// builds this object has to set them itself.
    /// </summary>
    [DataMember]
    public DateTime ApptDate { get; set; }

    [DataMember]
    public string DisplayColorString { get; set; }

    [DataMember]
    public bool Restricted { get; set; }

    [DataMember]
    [Column("location_name")]
    public string Location { get; set; }

    [DataMember]
    [Column("person_gender")]
    public string PersonGender { get; set; }

    /// <summary>
    /// ExtensionData has no DataMember attribute. It is the IExtensibleDataObject slot for
    /// unrecognised members.
    /// </summary>
    public ExtensionDataObject ExtensionData { get; set; }
    #endregion
  }
}
