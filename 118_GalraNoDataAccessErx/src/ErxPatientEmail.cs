using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace GalraNo.DataAccess.Erx
{
    /// <summary>
    ///     ErxPatientEmail DataContract which is used to send patient Details for prescription processing remotely
    /// </summary>
    [DataContract]
    [SuppressMessage(category: "Microsoft.Maintainability", checkId: "CA1506:AvoidExcessiveClassCoupling", Justification = "Class contains lot of attribute which has be specified")]
    public class ErxPatientEmail
    {
        /// <summary>
        ///     Enterprise Property
        /// </summary>
        [DataMember]
        public string Enterprise { get; set; }

        /// <summary>
        ///     Practice Property
        /// </summary>
        [DataMember]
        public string Practice { get; set; }

        /// <summary>
        ///     PersonId Property
        /// </summary>
        [DataMember]
        public Guid PersonId { get; set; }

        /// <summary>
        ///     EncounterId Property
        /// </summary>
        [DataMember]
        public Guid EncounterId { get; set; }
        
        /// <summary>
        ///     EmailId Property
        /// </summary>
        [DataMember]
        public Guid EmailId { get; set; }
        
        /// <summary>
        ///     EmailFilePath Property
        /// </summary>
        [DataMember]
        public string EmailFilePath { get; set; }
        
        /// <summary>
        ///     UserId Property
        /// </summary>
        [DataMember]
        public int UserId { get; set; }


        /// <summary>
        ///     StoreAsBlob Property
        /// </summary>
        [DataMember]
        public Boolean StoreAsBlob { get; set; }

        /// <summary>
        ///     BlobDSN Property
        /// </summary>
        [DataMember]
        public string BlobDSN { get; set; }

        
    }
}
