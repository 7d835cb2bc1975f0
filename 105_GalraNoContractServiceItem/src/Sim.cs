using System;
using System.Runtime.Serialization;

namespace GalraNo.Contract.ServiceItem
{
  /// <summary>
  /// The contract name and namespace are fixed here, so renaming the class or moving it does not
  /// change the wire format for existing clients.
  /// </summary>
  [DataContract(Name = "Sim", Namespace = "GalraNo.Contract.ServiceItem")]
  public class Sim : IExtensibleDataObject
	{
		#region INITIALIZE OBJECT...
		// Implement this interface so that you can round-trip unknown data.
		public ExtensionDataObject ExtensionData { get; set; }

		#region Properties

    // The Sim ITEM's IDs (yes, two ids: (1) SimLibraryId and (2) ServiceItemId

    [DataMember]
    public System.Guid SimLibraryId { set; get; }

    /// <summary>
    /// Each DataMember takes its wire name from the property, so renaming a property breaks callers
    /// that still send or expect the old name.
    /// </summary>
    [DataMember]
    public System.String ServiceItemId { set; get; }

    [DataMember]
    public System.String Description { set; get; }



    [DataMember]
    public System.String PlaceOfService { set; get; }

    [DataMember]
    public System.String CPT4Code { set; get; }

    [DataMember]
    public Decimal NonFacilityPrice { set; get; }

    [DataMember]
    public Decimal FacilityPrice { set; get; }


    /// <summary>
    /// Unset dates serialize as DateTime.MinValue rather than null.
    /// </summary>
    [DataMember]
    public System.DateTime EffectiveDate { set; get; }


    [DataMember]
    public System.DateTime ExpirationDate { set; get; }


    [DataMember]
    public Decimal Price { set; get; }


    [DataMember]
    public Int32 DefQuantity { set; get; }



    [DataMember]
    public System.String ModifierId1 { set; get; }

    [DataMember]
    public System.String ModifierId2 { set; get; }




    /// <summary>
    /// A bool to indicate if this is a member of a group for
    /// parent/child group-type relationships.
    /// </summary>
    [DataMember]
    public System.Boolean SimGroupMember { set; get; }
    #endregion
		#endregion
	}
}
