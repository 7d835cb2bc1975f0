/*
 * Defines the data contracts and two service contracts for looking up procedure (service item)
 * records and service categories. ProcedureMaster carries a service item's id, CPT4 code and
 * description, and its by-location subtype adds a location id and a count. SearchCriteria is the
 * single input to Search, and its string fields start out empty rather than null. Each data member
 * is tagged with a column name, and ExtensionData holds unknown serialized members across round
 * trips.
 */
using GalraNo.iFX.Contract;
using GalraNo.iFX.Data.Entity;
using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace GalraNo.Contract.ProcedureMaster
{

    #region [ Entity ]

    [DataContract(Name = "ProcedureMaster", Namespace = "GalraNo.Contract.ProcedureMaster")]
    [KnownType(typeof(ProcedureMasterByLocation))]
    public class ProcedureMaster : IExtensibleDataObject
    {
        [DataMember]
        [Column("service_item_id")]
        public string ServiceItemId { get; set; }

        [Column("cpt4_code_id")]
        [DataMember]
        public string CPT4CodeId { get; set; }

        [Column("service_item_desc")]
        [DataMember]
        public string ServiceItemDescription { get; set; }


        /// <summary>
        /// This property has no DataMember attribute, so it is not serialized as a field of its
        /// own.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }
    }

    [DataContract(Name = "ProcedureMasterByLocation", Namespace = "GalraNo.Contract.ProcedureMaster")]
    public class ProcedureMasterByLocation : ProcedureMaster
    {
        [Column("location_id")]
        [DataMember]
        public Guid LocationId { get; set; }

        [Column("count")]
        [DataMember]
        public int Count { get; set; }

    }

    [DataContract(Name = "ServiceCategoryMaster", Namespace = "GalraNo.Contract.ProcedureMaster")]
    public class ServiceCategoryMaster : IExtensibleDataObject
    {
        [DataMember]
        [Column("svc_category_id")]
        public Guid ServiceCategoryId { get; set; }

        [Column("description")]
        [DataMember]
        public string Description { get; set; }

        public ExtensionDataObject ExtensionData { get; set; }
    }

    [DataContract(Name = "SearchCriteria", Namespace = "GalraNo.Contract.ProcedureMaster")]
    public class SearchCriteria : IExtensibleDataObject
    {
        [Column("service_item_id")]
        [DataMember]
        public string ServiceItemId
        {
            get { return _service_item_id; }
            set { _service_item_id = value; }
        }
        /// <summary>
        /// The initializer runs only when the object is built in code, because
        /// DataContractSerializer skips constructors when it deserializes.
        /// </summary>
        private string _service_item_id = string.Empty;

        [Column("service_item_desc")]
        [DataMember]
        public string ServiceItemDescription
        {
            get { return _ServiceItemDescription; }
            set { _ServiceItemDescription = value; }
        }
        private string _ServiceItemDescription = string.Empty;

        [Column("svc_category_id")]
        [DataMember]
        public Guid ServiceCategoryId
        {
            get { return _ServiceCategoryId; }
            set { _ServiceCategoryId = value; }
        }
        /// <summary>
        /// Guid cannot be null, so this field starts as Guid.Empty rather than being left unset.
        /// </summary>
        private Guid _ServiceCategoryId = Guid.Empty;

        /// <summary>
        /// Unlike the other criteria, LocationId has no Column tag and no backing field, and it
        /// defaults to Guid.Empty.
        /// </summary>
        [DataMember]
        public Guid LocationId { get; set; }

        public ExtensionDataObject ExtensionData { get; set; }
    }
    #endregion [ Entity ]

    [ServiceContract(Namespace = "http://www.galrano.com")]
    public interface IProcedureMasterManager : IService
    {
        [OperationContract]
        System.Collections.Generic.IEnumerable<ServiceCategoryMaster> Load();

        [OperationContract]
        System.Collections.Generic.IEnumerable<ProcedureMaster> Search(SearchCriteria searchCriteria);
    }


    [ServiceContract(Namespace = "http://www.galrano.com")]
    public interface IServiceCategoryMaster : IService
    {
        [OperationContract]
        System.Collections.Generic.IEnumerable<ServiceCategoryMaster> Get();
    }
}
