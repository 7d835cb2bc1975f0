/*
 * WCF contract for a person's medications and their notes. It reads all medications or one, adds,
 * renews and updates a medication, reads a note or the type of the last note, adds a note, and
 * sets a no-active-medications indicator.
 */
using GalraNo.Contract.ClinicalChart;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using GalraNo.iFX.Contract;

namespace GalraNo.DataAccess.ClinicalChart
{
    [ServiceContract(Namespace = "http://www.galrano.com")]
    public interface IPatientMedicationDataAccess : IService
    {

        /// <summary>
        /// Get is the only read here without a transaction id.
        /// </summary>
        [OperationContract]
        Dictionary<Guid, PatientMedication> Get(Guid personId, bool enterpriseChart);

        [OperationContract]
        PatientMedication GetByUniqueId(Guid medicationUniqueId, Guid smartTransactionId);

        [OperationContract]
        RxNote GetNoteByUniqueId(Guid noteId, Guid smartTransactionId);

        [OperationContract]
        Boolean Update(PatientMedication medication, Guid transactionId);

        /// <summary>
        /// Add returns a Boolean while Renew returns a Guid. Both take a canCreateEncounter flag
        /// and the user id as a string.
        /// </summary>
        [OperationContract]
        Boolean Add(PatientMedication medication, bool canCreateEncounter, string userId, Guid transactionId);

        [OperationContract]
        Guid Renew(PatientMedication medication, bool canCreateEncounter, string userId, Guid transactionId);

        [OperationContract]
        RxNoteType GetLastNote(Guid uniqueId, Guid personId);

        [OperationContract]
        void AddNote(RxNote note, Guid transactionId);

        /// <summary>
        /// The indicator is passed as a string flag together with a practice id.
        /// </summary>
        [OperationContract]
        void SetNoActiveMedsInd(Guid personId, string practiceId, string flag, Guid transactionid);
    }

}
