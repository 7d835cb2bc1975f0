/*
 * Service contract through which other components call the fax data access. Each operation matches
 * a public method of FaxDataAccess with the same parameters. The enum parameter types are nested
 * in FaxDataAccess, so this contract and that class must change together.
 */
using GalraNo.Contract.ClinicalChart;
using GalraNo.Contract.Fax;
using GalraNo.iFX.Contract;
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace GalraNo.DataAccess.Fax
{
    [ServiceContract(Namespace = "http://contracts.example")]
    public interface IFaxDataAccess : IService
    {
        [OperationContract]
        void AddToFaxResult(Guid faxResultId, String enterpriseId, String practiceId, Guid locationId, int userId,
            String toName, String toCompany, String toFax, String toComments, String faxStatus, String docType,
            String toAddressLine1, String toAddressLine2, String city, String state, String zip, Guid personId, bool dial1Indicator,
            bool coverPage, Guid encounterId, String recordId);

        [OperationContract]
        void AddToAudit(Guid personId, int userId, String toComments, String docType, String toName,
            String enterpriseId, String practiceId, String toFax, Guid encounterId, String recordId);

        /// <summary>
        /// Returns the report errors as strings. An empty sequence means both the report and the
        /// control file were written.
        /// </summary>
        [OperationContract]
        IEnumerable<string> GenerateFaxReportAndFile(Guid faxResultId, bool includeDestAddressInFax,
            string faxReportPath, string faxQueuePath, string faxCoverPageFile, int deaLimit, FaxDetails faxDetails,
            PatientMedication patientMedication, string comments);

        [OperationContract]
        void CreateFaxFile(Guid faxResultId, string faxQueuePath, string faxCoverPageFileName,
            FaxDetails faxDetails, FaxDataAccess.EnumFaxFileType enumFaxFileType, FaxDataAccess.EnumFaxRecordType faxRecordType,
            string comments, Guid recordID);
    }
}
