using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using GalraNo.iFX.Cache;
using RenvoVo.Server.SessionManagement;


namespace GalraNo.Contract.Mobile
{
    [DataContract()]
    public class MobileContext
    {
        /// <summary>
        /// Not a data member, so it is never serialized; after deserialization it is rebuilt from
        /// LocationId on first read.
        /// </summary>
        private Location m_location;
        private Provider m_provider;

        public MobileContext()
        {
            TimeZoneSettings = null;
        }
        /// <summary>
        /// Constructs a MobileContext object based on a session
        /// </summary>
        private MobileContext(Session session)
        {
            TimeZoneSettings = null;
            this.ConfirmationItemType = ConfirmationItemType.None;
            // Only this constructor starts the message list; the public one leaves
            // ConfirmationMessages null.
            ConfirmationMessages = new List<ConfirmationMessage>();

        }

        [DataMember()]
        public Guid LocationId { get; set; }

        [DataMember()]
        public Guid ProviderId { get; set; }

        [DataMember()]
        public Guid PersonId { get; set; }

        [DataMember()]
        public UserTimeZone.TimeZoneSettings TimeZoneSettings { get; set; }

        /// <summary>
        /// Represents the location to be used on the server when accessing or filling information in the server methods
        /// </summary>
        public Location Location
        {
            get
            {
                // The cached location is refreshed whenever LocationId has changed since the last
                // lookup, so setting LocationId alone is enough to move the context to another
                // location.
                if ((m_location == null && LocationId != Guid.Empty)
                   || (m_location != null && LocationId != m_location.LocationId))
                {
                    if (LocationId == Guid.Empty)
                    {
                        m_location = null;
                    }
                    else
                    {
                        // SingleOrDefault gives null when no cached location matches and throws if
                        // more than one matches the id.
                        m_location = ListCache.Lists.Locations.Where(ll => ll.LocationId == LocationId).SingleOrDefault();
                    }
                }

                return m_location;
            }
        }

        /// <summary>
        /// Represents the provider to be used on the server when accessing or filling information in the server methods
        /// </summary>
        public Provider Provider
        {
            get
            {
                // Same refresh rule as Location: a change of ProviderId makes the next read look
                // the provider up again.
                if ((m_provider == null && ProviderId != Guid.Empty)
                   || (m_provider != null && ProviderId != m_provider.ProviderId))
                {
                    if (ProviderId == Guid.Empty)
                    {
                        m_provider = null;
                    }
                    else
                    {
                        // Returns null for an id not found in the cached provider list.
                        m_provider = ListCache.Lists.Providers.Where(pl => pl.ProviderId == ProviderId).SingleOrDefault();
                    }
                }

                return m_provider;
            }
        }

        /// <summary>
        /// The type of item the confirmation messages refer to
        /// </summary>
        [DataMember()]
        public ConfirmationItemType ConfirmationItemType { get; set; }

        /// <summary>
        /// Allows the server to send back a message describing the status of the requested action
        /// </summary>
        [DataMember()]
        public IEnumerable<ConfirmationMessage> ConfirmationMessages { get; set; }
    }
}
