using System;
using System.Linq;
using RenvoVo.Server;
using GalraNo.iFX.Cache;
using System.ServiceModel;
using GalraNo.DataAccess.Charge;
using GalraNo.Contract.ClinicalChart;
using GalraNo.DataAccess.ClinicalChart;
using GalraNo.iFX.Contract;

namespace GalraNo.Engine.ProcedureCharge
{   
    [ServiceContract(Namespace = "http://www.vendor.example")]
    public interface IProcedureChargeEngine : IService
    {
        /// <summary>
        /// Add a new patient procedure record, and add a pending charge to the Charges module
        /// </summary>
        /// <param name="procedure">Patient procedure details</param>
        /// <param name="smartTransactionId">Transaction id</param>
        [OperationContract]
        void Add(PatientProcedure procedure, Guid smartTransactionId);

        /// <summary>
        /// Updates a tatient procedure record in the PatientProcedure table
        /// </summary>
        /// <param name="procedure">Patient procedure details</param>
        /// <param name="smartTransactionId">Transaction id</param>
        [OperationContract]
        void Update(PatientProcedure procedure, Guid smartTransactionId);

        /// <summary>
        /// Deletes a tatient procedure record from the PatientProcedure table
        /// </summary>
        /// <param name="personId">Person Id</param>
        /// <param name="procedureUniqueId">Unique Id of procedure</param>
        /// <param name="smartTransactionId">Transaction id</param>
        [OperationContract]
        void Delete(Guid personId, Guid procedureUniqueId, Guid smartTransactionId);

        /// <summary>
        /// Returns the practice's default diagnosis code library id
        /// </summary>
        /// <param name="procedure">PatientProcedure instance</param>
        /// <returns>Diagnosis code library id</returns>
        [OperationContract]
        Guid GetDiagnosisCodeLibId(PatientProcedure procedure);
    }

    [InProcServiceBehavior]
    [IxlaTra]
    public class ProcedureChargeEngine : InProcServiceBase, IProcedureChargeEngine
    {
        [OperationBehavior(TransactionScopeRequired = false)]
        public void Add(PatientProcedure procedure, Guid smartTransactionId)
        {
            // Every write below is handed this id instead of running in a WCF transaction scope.
            // An empty id is rejected before any data access starts.
            if (smartTransactionId == Guid.Empty)
            {
                throw new ArgumentException("A transaction Id is mandatory for this service call");
            }

            // The procedure must be saved first. FillInWhatsMissing gives it a UniqId when none
            // was sent, and the pending charge below takes that id as its own UniqueId. Reversing
            // the order would queue the charge with an empty id.
            AddPatientProcedure(procedure, smartTransactionId);
      
            // SuppressBillingInd is not 'Y'?
            if (!string.IsNullOrWhiteSpace(procedure.SuppressBillingInd) && procedure.SuppressBillingInd.ToUpper() == "Y")
            {
                // The procedure is still saved when billing is suppressed. Only the pending charge
                // is skipped.
                return;
            }

            // The save and the charge use the same transaction id. If this throws, the procedure
            // row has already been written under that id.
            AddPendingCharge(procedure, smartTransactionId);
        }

        [OperationBehavior(TransactionScopeRequired = false)]
        public void Update(PatientProcedure procedure, Guid smartTransactionId)
        {
            if (smartTransactionId == Guid.Empty)
            {
                throw new ArgumentException("A transaction Id is mandatory for this service call");
            }

            // Unlike Add, this does not fill in defaults, reset CreatedBy or ModifiedBy, or touch
            // the pending charge. The record is written exactly as sent.
            UpdatePatientProcedure(procedure, smartTransactionId);
        }

        [OperationBehavior(TransactionScopeRequired = false)]
        public void Delete(Guid personId, Guid procedureUniqueId, Guid smartTransactionId)
        {
            if (smartTransactionId == Guid.Empty)
            {
                throw new ArgumentException("A transaction Id is mandatory for this service call");
            }

            // The pending charge is deleted by the procedure's unique id because Add stores that
            // same id as the charge's UniqueId. This call is made even for procedures added with
            // billing suppressed, which never had a charge.
            DeletePatientProcedure(personId, procedureUniqueId, smartTransactionId);
            DeletePendingCharge(procedureUniqueId, smartTransactionId);
        }

        [OperationBehavior(TransactionScopeRequired = false)]
        public Guid GetDiagnosisCodeLibId(PatientProcedure procedure)
        {
            // When the session's practice has no preference entry, this returns Guid.Empty.
            var diagnosisCodeLibId = Guid.Empty;

            // SingleOrDefault throws if more than one entry matches the session's practice id.
            var practicePreference = PreferenceCache.Groups.Practice.SingleOrDefault(p => p.PracticeId == Session.PracticeId);
            if (practicePreference != null)
            {
                diagnosisCodeLibId = practicePreference.Preference<Guid>(PracticePreferenceKey.DEFAULT_ICD_LIB_ID);
            }

            return diagnosisCodeLibId;
        }

        /// <summary>
        /// Add a pending charge to the Charges module
        /// </summary>
        /// <param name="procedure"></param>
        /// <param name="transactionId"></param>
        /// <returns></returns>
        private bool AddPendingCharge(PatientProcedure procedure, Guid transactionId)
        {
            bool retval;

            try
            {
                IChargeDataAccess chargesService = CreateService<IChargeDataAccess>();
                using (chargesService as IDisposable)
                {
                    // UniqueId links the charge to its procedure, and Delete relies on this to
                    // find the charge. The practice and the users come from the session, not from
                    // the procedure.
                    var pendingCharge = new PendingCharge
                    {
                        UniqueId = procedure.UniqId,
                        PracticeId = Session.PracticeId,
                        EncounterId = procedure.EncounterId,
                        CreatedBy = Session.UserId,
                        ModifiedBy = Session.UserId
                    };

                    retval = chargesService.AddPendingCharge(pendingCharge, transactionId);
                }
            }
            catch (Exception)
            {
                throw;
            }

            return retval;
        }

        /// <summary>
        /// Add a patient procedure record to the PatientProcedure table
        /// </summary>
        /// <param name="procedure">Patient procedure details</param>
        /// <param name="transactionId">Transaction id</param>
        /// <returns>None</returns>
        private void AddPatientProcedure(PatientProcedure procedure, Guid transactionId)
        {
            try
            {
                // Properties are set on the caller's object rather than a new object being
                // assigned. So the generated UniqId and the defaults are also visible to Add when
                // it queues the charge.
                FillInWhatsMissing(ref procedure);

                var patientProcedureService = CreateService<IPatientProcedureDataAccess>();
                using (patientProcedureService as IDisposable)
                {
                    patientProcedureService.Add(procedure, transactionId);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Update a patient procedure record to the PatientProcedure table
        /// </summary>
        /// <param name="procedure">Patient procedure details</param>
        /// <param name="transactionId">Transaction id</param>
        /// <returns>None</returns>
        private void UpdatePatientProcedure(PatientProcedure procedure, Guid transactionId)
        {
            try
            {
                var patientProcedureService = CreateService<IPatientProcedureDataAccess>();
                using (patientProcedureService as IDisposable)
                {
                    patientProcedureService.Update(procedure, transactionId);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Deletes a patient procedure record from the PatientProcedure table
        /// </summary>
        /// <param name="personId">Person Id</param>
        /// <param name="procedureUniqueId">Unique Id of procedure</param>
        /// <param name="transactionId">Transaction id</param>
        /// <returns>None</returns>
        private void DeletePatientProcedure(Guid personId, Guid procedureUniqueId, Guid transactionId)
        {
            try
            {
                var patientProcedureService = CreateService<IPatientProcedureDataAccess>();
                using (patientProcedureService as IDisposable)
                {
                    patientProcedureService.Delete(personId, procedureUniqueId, transactionId);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Deletes a pending charge record from the Charges module
        /// </summary>
        /// <param name="procedureUniqueId">Unique Id of procedure</param>
        /// <param name="transactionId">Transaction id</param>
        /// <returns>None</returns>
        private void DeletePendingCharge(Guid procedureUniqueId, Guid transactionId)
        {
            try
            {
                var chargesService = CreateService<IChargeDataAccess>();
                using (chargesService as IDisposable)
                {
                    chargesService.DeletePendingCharge(procedureUniqueId, transactionId);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Fill in the missing parameters
        /// </summary>
        /// <param name="procedure">Patient procedure details</param>
        private void FillInWhatsMissing(ref PatientProcedure procedure)
        {
            // The diagnosis library ids are filled in only on this branch. When the caller
            // supplies a ServiceItemLibId, the DiagnosisCodeLibId fields are left exactly as sent.
            if (NotValued(procedure.ServiceItemLibId))
            {
                var practicePreference = PreferenceCache.Groups.Practice.SingleOrDefault(p => p.PracticeId == Session.PracticeId);
                procedure.ServiceItemLibId = practicePreference == null
                                                 ? Guid.Empty
                                                 : practicePreference.Preference<Guid>(PracticePreferenceKey.DEFAULT_PROCEDURE_LIB_ID);
                PopulateDiagnosisCodeLibId(procedure);
            }

            // A caller-supplied UniqId is kept, so adding the same procedure twice reuses its id.
            if (NotValued(procedure.UniqId))
            {
                procedure.UniqId = Guid.NewGuid();          // Generate a new unique id for the procedure
            }

            if (NotValued(procedure.EnterpriseId))
            {
                procedure.EnterpriseId = Session.EnterpriseId;
            }

            if (NotValued(procedure.PracticeId))
            {
                procedure.PracticeId = Session.PracticeId;
            }

            // Only null or empty counts as missing. A whitespace-only value is kept as it is, and
            // Add does not treat it as suppressed.
            if (NotValued(procedure.SuppressBillingInd))
            {
                procedure.SuppressBillingInd = "N";
            }

            // These are always overwritten with the session user, whatever the caller sent.
            procedure.CreatedBy = Session.UserId;
            procedure.ModifiedBy = Session.UserId;
        }

        // Diagnosis code library id
        // ---------------------------------------------------------------------
        // For each populated diagnosis code ID (up to 8), assign the practice's
        // default diagnosis code library id; unpopulated ones get an empty id
        // ---------------------------------------------------------------------
        private void PopulateDiagnosisCodeLibId(PatientProcedure procedure)
        {
            // Every populated slot gets the same practice default library.
            var diagnosisCodeLibId = GetDiagnosisCodeLibId(procedure);

            // Each slot is handled separately, so the slots can be sparse. For example, codes in
            // slots 1 and 3 give library ids in 1 and 3 and Guid.Empty in slot 2. A slot with an
            // empty code also has its existing library id cleared.
            procedure.DiagnosisCodeLibId1 = string.IsNullOrEmpty(procedure.DiagnosisCodeId1) ? Guid.Empty : diagnosisCodeLibId;
            procedure.DiagnosisCodeLibId2 = string.IsNullOrEmpty(procedure.DiagnosisCodeId2) ? Guid.Empty : diagnosisCodeLibId;
            procedure.DiagnosisCodeLibId3 = string.IsNullOrEmpty(procedure.DiagnosisCodeId3) ? Guid.Empty : diagnosisCodeLibId;
            procedure.DiagnosisCodeLibId4 = string.IsNullOrEmpty(procedure.DiagnosisCodeId4) ? Guid.Empty : diagnosisCodeLibId;
            procedure.DiagnosisCodeLibId5 = string.IsNullOrEmpty(procedure.DiagnosisCodeId5) ? Guid.Empty : diagnosisCodeLibId;
            procedure.DiagnosisCodeLibId6 = string.IsNullOrEmpty(procedure.DiagnosisCodeId6) ? Guid.Empty : diagnosisCodeLibId;
            procedure.DiagnosisCodeLibId7 = string.IsNullOrEmpty(procedure.DiagnosisCodeId7) ? Guid.Empty : diagnosisCodeLibId;
            procedure.DiagnosisCodeLibId8 = string.IsNullOrEmpty(procedure.DiagnosisCodeId8) ? Guid.Empty : diagnosisCodeLibId;
        }

        // =====================================================================
        // Utilities
        // =====================================================================

        private bool NotValued(Guid obj)
        {
            if (obj.Equals(Guid.Empty))
            {
                return true;
            }
            return false;
        }

        private bool NotValued(string obj)
        {
            // Whitespace counts as valued here, unlike the IsNullOrWhiteSpace check in Add.
            if (obj == null || obj.Equals(string.Empty))
            {
                return true;
            }
            return false;
        }

        private bool NotValued(DateTime obj)
        {
            // DateTime.MinValue is the value a DateTime field holds when it was never set, so it
            // is treated as missing.
            if (obj.Equals(DateTime.MinValue))
            {
                return true;    
            }
            return false;
        }
    }
}
