/*
 * Holds what a procedure screen is given: the current location and provider, four permission
 * flags, a location list and service categories. Implementing IExtensibleDataObject lets
 * data-contract serialization keep unrecognized members in ExtensionData and write them back on a
 * round trip.
 */
using GalraNo.Contract.OrganizationalUnits;
using GalraNo.Contract.ProcedureMaster;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile.ClinicalChart
{
    [DataContract(Name = "PatientProcedureSettings", Namespace = "GalraNo.Contract.ClinicalChart")]
    public class PatientProcedureSettings : IExtensibleDataObject
    {
        #region IExtensibleDataObject Members
        public ExtensionDataObject ExtensionData { get; set; }
        #endregion

        [DataMember]
        public Boolean UseDentalProc { get; set; }

        [DataMember]
        public Guid CurrentLocationId { get; set; }

        [DataMember]
        public String CurrentLocationName { get; set; }

        [DataMember]
        public String CurrentProviderName { get; set; }

        /// <summary>
        /// The four Allowed flags default to false, so an unset flag reads as not allowed.
        /// </summary>
        [DataMember]
        public Boolean ViewAllowed { get; set; }

        [DataMember]
        public Boolean AddAllowed { get; set; }

        [DataMember]
        public Boolean DeleteAllowed { get; set; }

        [DataMember]
        public Boolean UpdateAllowed { get; set; }

        [DataMember]
        public IEnumerable<Location> Locations { get; set; }

        [DataMember]
        public IEnumerable<ServiceCategoryMaster> ServiceItemCategories { get; set; }
    }
}
