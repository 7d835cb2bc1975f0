/*
 * WCF contract for telephone calls. It lists summaries, checks whether viewing calls is allowed
 * and reads settings. For each call kind (medical question, medication management, outgoing,
 * other) it reads the details by encounter id and saves changes. Add creates a call, and
 * GetContactDetails lists the contacts for an encounter.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using GalraNo.Contract.Mobile.ClinicalChart;
using GalraNo.iFX.Contract;

namespace GalraNo.DataAccess.ClinicalChart
{
    [ServiceContract(Namespace = "http://www.galrano.com")]
    public interface ITelephoneCallDataAccess : IService
    {
        /// <summary>
        /// GetSummary, ViewTelephoneCallsAllowed and the settings reads take no person or encounter
        /// id.
        /// </summary>
        [OperationContract]
        IEnumerable<TelephoneCallListing> GetSummary();

        [OperationContract]
        bool ViewTelephoneCallsAllowed();

        [OperationContract]
        TelephoneCallSettings GetTelephoneCallSettings();

        //Medical Questions
        [OperationContract]
        MedicalQuestion GetMedicalQuestionDetail(Guid encounterId);

        /// <summary>
        /// Every Update operation and Add return a TelephoneCallResult.
        /// </summary>
        [OperationContract]
        TelephoneCallResult UpdateMedicalQuestion(MedicalQuestion medicalQuestion);

        //Medication Management
        [OperationContract]
        MedicationManagementSettings GetMedicationManagementSettings();

        [OperationContract]
        MedicationManagement GetMedicationManagementDetail(Guid encounterId);

        [OperationContract]
        TelephoneCallResult UpdateMedicationManagement(MedicationManagement medicationManagement);

        //Outgoing Call
        [OperationContract]
        OutgoingCall GetOutgoingCallDetail(Guid encounterId);

        [OperationContract]
        TelephoneCallResult UpdateOutgoingCall(OutgoingCall outgoingCall);

        //Other Call
        [OperationContract]
        OtherCall GetOtherCallDetail(Guid encounterId);

        [OperationContract]
        TelephoneCallResult UpdateOtherCall(OtherCall otherCall);

        [OperationContract]
        TelephoneCallResult Add(TelephoneCall telephoneCall);

        /// <summary>
        /// Contacts are read per encounter together with a reason string.
        /// </summary>
        [OperationContract]
        IEnumerable<ContactDetail> GetContactDetails(Guid encounterId, string reason);
    }
}
