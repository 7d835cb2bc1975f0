/*
 * Carries the clinical tasking configuration that a mobile client receives as a WCF data contract:
 * lists of priorities, tabs, workgroups and favorites, plus display flags. Implementing
 * IExtensibleDataObject lets members unknown to this version round-trip through ExtensionData
 * instead of being dropped.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using GalraNo.Contract.ClinicalTasking;

namespace GalraNo.Contract.Mobile.ClinicalTasking
{
    /// <summary>
    /// The explicit Namespace and Name fix the wire contract, so renaming the class or its
    /// namespace does not change what clients see.
    /// </summary>
    [DataContract(Namespace = "GalraNo.Contract.Mobile.ClinicalTasking", Name = "ClinicalTaskingSettings")]
    public class ClinicalTaskingSettings : IExtensibleDataObject
    {
        /// <summary>
        /// Implementation of IExtensibleDataObject::ExtensionData
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        [DataMember]
        public IEnumerable<TaskPriority> Priorities { get; set; }
        [DataMember]
        public IEnumerable<TaskTab> Tabs { get; set; }
        [DataMember]
        public IEnumerable<TaskWorkgroup> Workgroups { get; set; }
        [DataMember]
        public IEnumerable<TaskFavorite> Favorites { get; set; }
        [DataMember]
        public bool ShowCompleted { get; set; }
        [DataMember]
        public Guid AllTasksTabId { get; set; }
        [DataMember]
        public bool ViewAttachmentsAllowed { get; set; }
    }
}
