/*
 * Number of batches in each BatchStatus value, with one int per status from NewCount through
 * ClosedCount.
 */
namespace GalraNo.Contract.ICS
{
    using System.Runtime.Serialization;

    [DataContract(Namespace = "GalraNo.Contract.ICS", Name = "Batch")]
    public class BatchSummary
    {
        /// <summary>
        /// This property is not marked DataMember, so the serializer never writes or reads it.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        [DataMember]
        public int NewCount 
		{ 
		   get;
		   set; 
		}

        [DataMember]
        public int ScannedCount
		{
		   get;
		   set;
		}

        [DataMember]
        public int FilingCount 
		{
		    get;
		    set;
		}

        [DataMember]
        public int AppendCount 
		{
		   get;
		   set;
		}

        [DataMember]
        public int CancelledCount 
		{
		   get;
		   set;
		}

        [DataMember]
        public int ClosedCount 
		{
		    get;
		    set;
		}
    }
}
