/*
 * Declares the WCF service contract mobile clients use for telephone call encounters. Medical
 * questions, medication management, outgoing calls and other calls each have a detail read keyed
 * by encounter Guid and an update that returns TelephoneCallResult. Add takes the general
 * TelephoneCall type instead.
 */
namespace GalraNo.Contract.Mobile.ClinicalChart
{
	using GalraNo.iFX.Core;
	using System;
	using System.Collections.Generic;
	using System.ServiceModel;

	[ServiceContract(Namespace = "http://www.galrano.com")]
	public interface ITelephoneCallManager : GalraNo.iFX.Contract.IService
	{
		[OperationContract]
		TelephoneCallSummary GetSummary();

		[OperationContract]
		TelephoneCallSettings GetTelephoneCallSettings();

		[OperationContract]
		MedicalQuestion GetMedicalQuestionDetail(Guid encounterId);

		[OperationContract]
		TelephoneCallResult UpdateMedicalQuestion(MedicalQuestion medicalQuestion);
		
		[OperationContract]
		MedicationManagementSettings GetMedicationManagementSettings();
		
		[OperationContract]
		MedicationManagement GetMedicationManagementDetail(Guid encounterId);
		
		[OperationContract]
		TelephoneCallResult UpdateMedicationManagement(MedicationManagement medicationManagement);

		[OperationContract]
		OutgoingCall GetOutgoingCallDetail(Guid encounterId);
		
		[OperationContract]
		TelephoneCallResult UpdateOutgoingCall(OutgoingCall outgoingCall);

		[OperationContract]
		OtherCall GetOtherCallDetail(Guid encounterId);
		
		[OperationContract]
		TelephoneCallResult UpdateOtherCall(OtherCall otherCall);

		[OperationContract]
		TelephoneCallResult Add(TelephoneCall telephoneCall);

		/// <summary>
		/// Takes a reason string along with the encounter Guid, unlike the other encounter reads,
		/// which need only the Guid.
		/// </summary>
		[OperationContract]
		IEnumerable<ContactDetail> GetContactDetails(Guid encounterId, string strReason);
	}
}
