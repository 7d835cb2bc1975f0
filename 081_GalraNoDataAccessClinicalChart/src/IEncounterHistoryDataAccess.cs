/*
 * WCF contract for a person's encounters. Add, update, delete, lock and unlock change them, and
 * the add and update calls take a transaction id. The reads return one encounter, today's unlocked
 * encounter, the person ids of a group, or the whole history keyed by Guid.
 */
using GalraNo.Contract.ClinicalChart;
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace GalraNo.DataAccess.ClinicalChart
{
    [ServiceContract(Namespace = "http://www.galrano.com")]
    public interface IEncounterHistoryDataAccess
    {
        [OperationContract]
        PatientEncounter Add(PatientEncounter encounter, EncounterAddSettings addSettings , Guid smartTransactionId);

        /// <summary>
        /// Delete, Lock and Unlock each name both the encounter and the person, and they return a
        /// ClinicalChartResult instead of the encounter.
        /// </summary>
        [OperationContract]
        ClinicalChartResult Delete(Guid personId, Guid encounterId);

        [OperationContract]
        ClinicalChartResult Update(PatientEncounter encounter, Guid smartTransactionId);

        [OperationContract]
        ClinicalChartResult Lock(Guid encounterId, Guid personId);

        [OperationContract]
        ClinicalChartResult Unlock(Guid encounterId, Guid personId);

        [OperationContract]
        List<Guid> GetGroupsPersonIds(Guid groupId);

        [OperationContract]
        PatientEncounter GetEncounter(Guid encounterId);

        [OperationContract]
        PatientEncounter GetUnlockedEncounterForToday(Guid personId);

        [OperationContract]
        Dictionary<Guid, PatientEncounter> GetHistory(Guid personId, bool enterpriseChart);
    }

    /// <summary>
    /// Internal audit kinds whose names match the Lock, Unlock and Delete operations. With no
    /// explicit values they are 0, 1 and 2.
    /// </summary>
    internal enum enumEncounterAudit
    {
        LOCK,
        UNLOCK,
        DELETE
    }


}
