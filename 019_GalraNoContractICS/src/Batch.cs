/*
 * Data contract for a batch of Document objects, with its status, lock state and owning enterprise
 * and practice. Most setters set IsDirty so a caller can tell the batch was changed locally.
 * OnBatchDeserializing raises the _deserializing flag before members are read, and
 * OnBatchDeserialized clears it afterwards. This keeps those same setters from raising IsDirty
 * while the serializer fills the object.
 */
namespace GalraNo.Contract.ICS
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [DataContract(Namespace = "GalraNo.Contract.ICS", Name = "Batch")]
    public class Batch : Base
    {
        private Guid _ID;
        private int _nbr;
        private string _description;
        private string _stationID;

        private BatchStatus _status;

        private BatchLockState _lockState;

        private int _lockedUserID;

        private string _enterpriseID;

        private string _practiceID;

        private IEnumerable<Document> _documents;

        /// <summary>
        /// Not a data member, so it is false whenever code outside the serializer's callbacks runs
        /// a setter.
        /// </summary>
        private bool _deserializing;

        public ExtensionDataObject ExtensionData { get; set; }

        [DataMember]
        public Guid ID
        {
            get
            {
                return _ID;
            }

            // Every tracked setter marks the batch dirty, even when the value is unchanged.
            // Deserialization goes through these setters too, but they leave IsDirty as it was
            // received from the wire.
            set
            {
                _ID = value;
                if (!_deserializing) IsDirty = true;
            }
        }

        [DataMember]
        public int Nbr
        {
            get
            {
                return _nbr;
            }

            set
            {
                _nbr = value;
                if (!_deserializing) IsDirty = true;
            }
        }

        [DataMember]
        public string Description
        {
            get
            {
                return _description;
            }

            // For example, if a batch arrives with IsDirty false and code assigns Description its
            // current text, IsDirty becomes true.
            set
            {
                _description = value;
                if (!_deserializing) IsDirty = true;
            }
        }

        [DataMember]
        public string StationID
        {
            get
            {
                return _stationID;
            }

            set
            {
                _stationID = value;
                if (!_deserializing) IsDirty = true;
            }
        }

        [DataMember]
        public BatchStatus Status
        {
            get
            {
                return _status;
            }

            set
            {
                _status = value;
                if (!_deserializing) IsDirty = true;
            }
        }

        [DataMember]
        public BatchLockState LockState
        {
            get
            {
                return _lockState;
            }

            set
            {
                _lockState = value;
                if (!_deserializing) IsDirty = true;
            }
        }

        [DataMember]
        public int LockedByUserID
        {
            get
            {
                return _lockedUserID;
            }

            set
            {
                _lockedUserID = value;
                if (!_deserializing) IsDirty = true;
            }
        }

        [DataMember]
        public string EnterpriseID
        {
            get
            {
                return _enterpriseID;
            }

            set
            {
                _enterpriseID = value;
                if (!_deserializing) IsDirty = true;
            }
        }

        [DataMember]
        public string PracticeID
        {
            get
            {
                return _practiceID;
            }

            set
            {
                _practiceID = value;
                if (!_deserializing) IsDirty = true;
            }
        }

        /// <summary>
        /// ExpectedDocCount, ExpectedPageCount, SkippedPageCount and Note are plain
        /// auto-properties, so changing them leaves IsDirty untouched. The counts are short,
        /// limited to 32767.
        /// </summary>
        [DataMember]
        public short ExpectedDocCount { get; set; }

        [DataMember]
        public short ExpectedPageCount { get; set; }

        [DataMember]
        public short SkippedPageCount { get; set; }

        [DataMember]
        public string Note { get; set; }

        /// <summary>
        /// Only replacing the whole sequence marks the batch dirty. Adding items or editing a
        /// Document inside it never passes through this setter.
        /// </summary>
        [DataMember]
        public IEnumerable<Document> Documents
        {
            get
            {
                return _documents;
            }

            set
            {
                _documents = value;
                if (!_deserializing) IsDirty = true;
            }
        }

        /// <summary>
        /// The serializer calls this before it reads any member, so every setter call it makes sees
        /// the flag set.
        /// </summary>
        [OnDeserializing]
        private void OnBatchDeserializing(StreamingContext context)
        {
            _deserializing = true;
        }

        /// <summary>
        /// Called after all members are set; clearing the flag returns later setter calls to dirty
        /// tracking.
        /// </summary>
        [OnDeserialized]
        private void OnBatchDeserialized(StreamingContext context)
        {
            _deserializing = false;
        }
    }
}
