/*
 * Records a new encounter, registered with the base under "Encounter", passing the person, then
 * the encounter id and number in the id and name arguments that follow, and no trail.
 */
using System;
using GalraNo.Contract.Audit.Common;

namespace GalraNo.Audit.Client
{
    /// <summary>Events about a patient's encounters.</summary>
    public sealed class EncounterEvents : AuditEvents
    {
        internal EncounterEvents(AuditContext context) : base(context, "Encounter") { }

        public void NewEncounterCreated(Guid personId, Guid encounterId, string personName, string encounterNumber) => Record(personId, personName, encounterId, encounterNumber, null);
    }
}
