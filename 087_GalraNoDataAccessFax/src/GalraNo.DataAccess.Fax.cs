/*
 * Records outgoing faxes in the database and prepares the files that a fax queue reads.
 * AddToFaxResult inserts the fax_result row. AddToAudit writes an audit_fax_print row and, for a
 * Medication record, also marks that medication as sent. GenerateFaxReportAndFile exports a
 * medication report to <queue>\<faxResultId>.rpt through an ODBC DSN that it creates when missing.
 * Only if that step returns no errors does it write the matching <faxResultId>.fmi control file;
 * CreateFaxFile writes a control file on its own. User id and time zone come from the constructor
 * or, when empty, from the base session on first use, and are then kept in the instance.
 */
using GalraNo.Core;
using GalraNo.Core.Logging;
using GalraNo.Data;
using GalraNo.DataAccess.Fax;
using GalraNo.DataAccess.Fax.Crystal;
using GalraNo.DataAccess.Fax.DSN;
using GalraNo.Contract.ClinicalChart;
using GalraNo.Contract.Fax;
using GalraNo.iFX.Core;
using RenvoVo.Server;
using RenvoVo.Server.SessionManagement;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Resources;
using System.ServiceModel;
using System.Text;

namespace GalraNo.DataAccess.Fax
{
    [IxlaTra]
    [InProcServiceBehavior]
    public class FaxDataAccess : InProcServiceBase, IFaxDataAccess
    {
        /// <summary>
        /// Cover page file name written to the control file when a cover page is requested but no
        /// file name is supplied.
        /// </summary>
        private const string DEFAULT_COVER_PAGE = "cover1.pg";

        private readonly RenvoVo.Server.SessionManagement.Session _session = null;
        
        private string _enterpriseId = string.Empty;
        private string _practiceId = string.Empty;
        /// <summary>
        /// Sender id written as UserID in the control file. If it is still empty when
        /// GenerateFaxFile runs, it is filled from base.Session.UserId and kept for later calls.
        /// </summary>
        private string _userId = string.Empty;
        /// <summary>
        /// Time zone used to build the sent and audit timestamps. When empty, AddToFaxResult and
        /// AddToAudit fill it from base.Session.TimeZone (or leave it empty when there is no
        /// session) and store it back, so one instance keeps the first zone it resolved.
        /// </summary>
        private string _timezone = string.Empty;
        
        /// <summary>
        /// Parameterless constructor chosen by the StructureMap container. Every field stays empty,
        /// so user id and time zone are taken from base.Session when first needed.
        /// </summary>
        [StructureMap.DefaultConstructor]
        public FaxDataAccess()
        {
        }

        /// <summary>
        /// Copies enterprise, practice, user id and time zone from the session. A null session
        /// leaves them all empty, which gives the same lazy fallback as the parameterless
        /// constructor.
        /// </summary>
        public FaxDataAccess(Session session)
        {
            if (session != null)
            {
                _enterpriseId = session.User.EnterpriseId;
                _practiceId = session.User.PracticeId;
                _userId = Convert.ToString(session.User.UserId);
                _timezone = session.TimeZone;
            }
        }

        /// <summary>
        /// Leaves the time zone empty, so timestamps use the base session's zone, or an empty zone
        /// if there is no session.
        /// </summary>
        public FaxDataAccess(string enterpriseId, string practiceId, string userId)
        {
            _enterpriseId = enterpriseId;
            _practiceId = practiceId;
            _userId = userId;
        }

        /// <summary>
        /// Supplies every value up front, so no session lookup happens unless an argument is null
        /// or empty.
        /// </summary>
        public FaxDataAccess(string enterpriseId, string practiceId, string userId, string timezone)
        {
            _enterpriseId = enterpriseId;
            _practiceId = practiceId;
            _userId = userId;
            _timezone = timezone;
        }
        
        /// <summary>
        /// Inserts one fax_result row for a fax, keyed by faxResultId, with recordId stored as
        /// doc_id. Null or empty strings are stored as empty strings, and userId fills user_id,
        /// created_by and modified_by.
        /// </summary>
        public void AddToFaxResult(Guid faxResultId, String enterpriseId, String practiceId, Guid locationId, int userId,
            String toName, String toCompany, String toFax, String toComments, String faxStatus, String docType,
            String toAddressLine1, String toAddressLine2, String city, String state, String zip, Guid personId, bool dial1Indicator,
            bool coverPage, Guid encounterId, String recordId)
        {
            var strBuilder = new StringBuilder();

            strBuilder.Append("INSERT INTO fax_result ");
            strBuilder.Append("(fax_result_id, enterprise_id, practice_id, location_id, user_id, to_name, to_company, to_fax, to_comments, fax_status, year_sent, month_sent, day_sent, hour_sent, minute_sent, second_sent, doc_id, doc_type, created_by, modified_by, to_address_line_1, to_address_line_2, to_city, to_state, to_zip, person_id, toll_ind, coverpage_ind, create_timestamp_tz, modify_timestamp_tz, enc_id) ");
            strBuilder.Append("VALUES (@fax_result_id, @enterprise_id, @practice_id, @location_id, @user_id, @to_name, @to_company, @to_fax, @to_comments, @fax_status, @year_sent, @month_sent, @day_sent, @hour_sent, @minute_sent, @second_sent, @doc_id, @doc_type, @created_by, @modified_by, @to_address_line_1, @to_address_line_2, @to_city, @to_state, @to_zip, @person_id, @toll_ind, @coverpage_ind, @create_timestamp_tz, @modify_timestamp_tz, @enc_id);");

            List<SmartParam> smartParams = new List<SmartParam>();
            smartParams.Add(new SmartParam("@fax_result_id", faxResultId, ParameterDirection.Input));
            smartParams.Add(new SmartParam("@enterprise_id", enterpriseId.IsNullOrEmpty() ? String.Empty : enterpriseId, ParameterDirection.Input));
            smartParams.Add(new SmartParam("@practice_id", practiceId.IsNullOrEmpty() ? String.Empty : practiceId, ParameterDirection.Input));
            smartParams.Add(new SmartParam("@location_id", locationId, ParameterDirection.Input));
            smartParams.Add(new SmartParam("@user_id", userId, ParameterDirection.Input));
            smartParams.Add(new SmartParam("@to_name", toName.IsNullOrEmpty() ? String.Empty : toName, ParameterDirection.Input));
            smartParams.Add(new SmartParam("@to_company", toCompany.IsNullOrEmpty() ? String.Empty : toCompany, ParameterDirection.Input));
            smartParams.Add(new SmartParam("@to_fax", toFax.IsNullOrEmpty() ? String.Empty : toFax, ParameterDirection.Input));
            smartParams.Add(new SmartParam("@fax_status", faxStatus.IsNullOrEmpty() ? String.Empty : faxStatus, ParameterDirection.Input));
            smartParams.Add(new SmartParam("@doc_id", recordId.IsNullOrEmpty() ? String.Empty : recordId, ParameterDirection.Input));
            smartParams.Add(new SmartParam("@doc_type", docType.IsNullOrEmpty() ? String.Empty : docType, ParameterDirection.Input));
            smartParams.Add(new SmartParam("@created_by", userId, ParameterDirection.Input));
            smartParams.Add(new SmartParam("@modified_by", userId, ParameterDirection.Input));
            smartParams.Add(new SmartParam("@to_address_line_1", toAddressLine1.IsNullOrEmpty() ? String.Empty : toAddressLine1, ParameterDirection.Input));
            smartParams.Add(new SmartParam("@to_address_line_2", toAddressLine2.IsNullOrEmpty() ? String.Empty : toAddressLine2, ParameterDirection.Input));
            smartParams.Add(new SmartParam("@to_city", city.IsNullOrEmpty() ? String.Empty : city, ParameterDirection.Input));
            smartParams.Add(new SmartParam("@to_state", state.IsNullOrEmpty() ? String.Empty : state, ParameterDirection.Input));
            smartParams.Add(new SmartParam("@to_zip", zip.IsNullOrEmpty() ? String.Empty : zip, ParameterDirection.Input));
            smartParams.Add(new SmartParam("@person_id", personId, ParameterDirection.Input));
            // dial1Indicator is stored in toll_ind as 'Y' or 'N'.
            string sOut = dial1Indicator ? "Y" : "N";            
            smartParams.Add(new SmartParam("@toll_ind", sOut.IsNullOrEmpty() ? String.Empty : sOut, ParameterDirection.Input));
            string sOut1 = "Y";
            // Without a cover page, coverpage_ind is 'N' and to_comments is stored empty even when
            // comments were passed. With a cover page it is 'Y' and the comments are kept.
            if (!coverPage)
            {
                sOut1 = "N";
                toComments = String.Empty;
            }
            smartParams.Add(new SmartParam("@coverpage_ind", sOut1, ParameterDirection.Input));
            smartParams.Add(new SmartParam("@to_comments", toComments.IsNullOrEmpty() ? String.Empty : toComments, ParameterDirection.Input));
            smartParams.Add(new SmartParam("@enc_id", encounterId, ParameterDirection.Input));
            
            
            using (DatabaseClient _dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                // Resolves the time zone before building the timestamp. The resolved value is
                // written back to _timezone and reused by later calls on this instance.
                _timezone = _timezone.IsNullOrEmpty()?((base.Session != null)? base.Session.TimeZone: string.Empty): _timezone;
                // The sent time is the database server's current time, taken through the
                // connection's time zone helper with the resolved zone. Its parts fill the
                // separate year_sent to second_sent columns; for example, 2:05:09 PM gives hour
                // 14, minute 5 and second 9.
                ServerDateTime localDTM = new ServerDateTime(_dbClient.TimeZoneDbHelper, _dbClient.TimeZoneDbHelper.ServerNow, _timezone);  
                smartParams.Add(new SmartParam("@year_sent", localDTM.ServerTime.Year, ParameterDirection.Input));
                smartParams.Add(new SmartParam("@month_sent", localDTM.ServerTime.Month, ParameterDirection.Input));
                smartParams.Add(new SmartParam("@day_sent", localDTM.ServerTime.Day, ParameterDirection.Input));
                smartParams.Add(new SmartParam("@hour_sent", localDTM.ServerTime.Hour, ParameterDirection.Input));
                smartParams.Add(new SmartParam("@minute_sent", localDTM.ServerTime.Minute, ParameterDirection.Input));
                smartParams.Add(new SmartParam("@second_sent", localDTM.ServerTime.Second, ParameterDirection.Input));
                // Both the create and modify time zone columns get the same ReferenceId, because
                // the row is new.
                smartParams.Add(new SmartParam("@create_timestamp_tz", localDTM.ReferenceId, ParameterDirection.Input));                
                smartParams.Add(new SmartParam("@modify_timestamp_tz", localDTM.ReferenceId, ParameterDirection.Input));
                _dbClient.ExecuteNonQuery(strBuilder.ToString(), smartParams.ToArray());

                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("inserting fax_result_id '{0}' into fax_result", faxResultId);
                Trace.WriteLine(sb.ToString());
            }            
        }

        /// <summary>
        /// Writes an audit_fax_print row under a fresh GUID, storing toComments as description,
        /// docType as operation_type and toName as send_to. For a Medication record it then marks
        /// that medication as sent and links it to the new audit row.
        /// </summary>
        public void AddToAudit(Guid personId, int userId, String toComments, String docType, String toName,
            String enterpriseId, String practiceId, String toFax, Guid encounterId, String recordId)
        {
            var strBuilder = new StringBuilder();

            strBuilder.Append("INSERT INTO audit_fax_print ");
            strBuilder.Append("(uniq_id, person_id, user_id, enc_id, file_id, description, operation_type, send_to, enterprise_id, practice_id, fax_number, audit_timestamp, audit_timestamp_tz)");
            strBuilder.Append("VALUES (@uniq_id, @person_id, @user_id, @enc_id, @file_id, @description, @operation_type, @send_to, @enterprise_id, @practice_id, @fax_number, @audit_timestamp, @tz_audit_timestamp);");

            List<SmartParam> smartParams = new List<SmartParam>();
            Guid guid = Guid.NewGuid();
            smartParams.Add(new SmartParam("@uniq_id", guid, ParameterDirection.Input));
            smartParams.Add(new SmartParam("@person_id", personId, ParameterDirection.Input));            
            smartParams.Add(new SmartParam("@user_id", userId, ParameterDirection.Input));
            smartParams.Add(new SmartParam("@enc_id", encounterId, ParameterDirection.Input));
            // recordId is passed as given, whereas the string fields below turn null or empty into
            // an empty string.
            smartParams.Add(new SmartParam("@file_id", recordId, ParameterDirection.Input));
            smartParams.Add(new SmartParam("@description", toComments.IsNullOrEmpty() ? String.Empty : toComments, ParameterDirection.Input));
            smartParams.Add(new SmartParam("@operation_type", docType.IsNullOrEmpty() ? String.Empty : docType, ParameterDirection.Input));
            smartParams.Add(new SmartParam("@send_to", toName.IsNullOrEmpty() ? String.Empty : toName, ParameterDirection.Input));
            smartParams.Add(new SmartParam("@enterprise_id", enterpriseId.IsNullOrEmpty() ? String.Empty : enterpriseId, ParameterDirection.Input));
            smartParams.Add(new SmartParam("@practice_id", practiceId.IsNullOrEmpty() ? String.Empty : practiceId, ParameterDirection.Input));
            smartParams.Add(new SmartParam("@fax_number", toFax.IsNullOrEmpty() ? String.Empty : toFax, ParameterDirection.Input));
            // The time zone is resolved once here, before either connection opens, and is reused
            // for both the audit timestamp and the medication update.
            _timezone = _timezone.IsNullOrEmpty() ? ((base.Session != null) ? base.Session.TimeZone : string.Empty) : _timezone;

            using (DatabaseClient _dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                ServerDateTime localDTM = new ServerDateTime(_dbClient.TimeZoneDbHelper, _dbClient.TimeZoneDbHelper.ServerNow, _timezone);
                // audit_timestamp stores the whole server time value, not the split parts that
                // fax_result uses.
                smartParams.Add(new SmartParam("@audit_timestamp", localDTM.ServerTime, ParameterDirection.Input));
                smartParams.Add(new SmartParam("@tz_audit_timestamp", localDTM.ReferenceId, ParameterDirection.Input));
                _dbClient.ExecuteNonQuery(strBuilder.ToString(), smartParams.ToArray());

                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("inserting uniq_id '{0}' into audit_fax_print", guid);
                Trace.WriteLine(sb.ToString());
            }
            
            // Compares against the enum member's name, so docType must be exactly "Medication",
            // with that case, for the medication row to be updated.
            if (docType == EnumFaxRecordType.Medication.ToString())
            {
                smartParams = new List<SmartParam>();
                strBuilder = new StringBuilder();
                
                // A second connection is opened here. The audit row from the first connection is
                // already written and stays written if this update throws.
                using (DatabaseClient _dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
                {
                    ServerDateTime localDTM = new ServerDateTime(_dbClient.TimeZoneDbHelper, _dbClient.TimeZoneDbHelper.ServerNow, _timezone);
                    strBuilder.Append("UPDATE patient_medication ");
                    // modify_timestamp comes from the database's getdate(), while the time zone
                    // reference comes from localDTM. last_audit_type is set to 'F' and
                    // send_audit_id to the new audit id.
                    strBuilder.Append("SET send_audit_id = @paramAuditId, last_audit_type = 'F', modify_timestamp = getdate(), modified_by = @paramUserId, modify_timestamp_tz = @paramModifyTz ");
                    strBuilder.Append("WHERE uniq_id = @paramUniqId");
                    smartParams.Add(new SmartParam("@paramAuditId", guid));
                    smartParams.Add(new SmartParam("@paramUserId", userId));
                    // recordId must be a GUID string here. new Guid throws FormatException on any
                    // other text and ArgumentNullException on null, and by then the audit insert
                    // has already run.
                    smartParams.Add(new SmartParam("@paramUniqId", new Guid(recordId)));
                    smartParams.Add(new SmartParam("@paramModifyTz", localDTM.ReferenceId));
                    _dbClient.ExecuteNonQuery(strBuilder.ToString(), smartParams.ToArray());

                    StringBuilder sb = new StringBuilder();
                    // Logs the new audit GUID that was stored in send_audit_id.
                    sb.AppendFormat("updating patient_medication uniq_id '{0}' as sent", guid);
                    Trace.WriteLine(sb.ToString());
                }
            }
        }

        /// <summary>
        /// Returns the errors from report generation; an empty result means both the .rpt report
        /// and the .fmi control file were written. The control file always uses file type RPT,
        /// record type Medication and the medication's UniqueId as its record id.
        /// </summary>
        public IEnumerable<string> GenerateFaxReportAndFile(Guid faxResultId, bool includeDestAddressInFax,
            string faxReportPath, string faxQueuePath, string faxCoverPageFile, int deaLimit, FaxDetails faxDetails,
            PatientMedication patientMedication, string comments)
        {
            // Generate fax report file
            List<string> errors = GenerateCrystalReport(faxResultId, includeDestAddressInFax, faxReportPath,
                    faxQueuePath, deaLimit, patientMedication);
            // On any report error no control file is written, so the queue gets no .fmi file for
            // this fax result.
            if (errors.Count > 0)
            {
                return errors;
            }

            // Generate fax control file
            GenerateFaxFile(faxResultId, faxQueuePath, faxCoverPageFile, faxDetails, EnumFaxFileType.RPT,
                EnumFaxRecordType.Medication, comments, patientMedication.UniqueId);

            // Here errors is the empty list returned by GenerateCrystalReport.
            return errors;
        }

        /// <summary>
        /// Public wrapper over GenerateFaxFile that accepts any file and record type. The true
        /// result is dropped, and write failures reach the caller as exceptions.
        /// </summary>
        public void CreateFaxFile(Guid faxResultId, string faxQueuePath, string faxCoverPageFileName,
            FaxDetails faxDetails, EnumFaxFileType enumFaxFileType, EnumFaxRecordType faxRecordRecordType, string comments,
            Guid recordID)
        {
            GenerateFaxFile(faxResultId, faxQueuePath, faxCoverPageFileName, faxDetails, enumFaxFileType, 
                faxRecordRecordType, comments, recordID);
        }
        
        /// <summary>
        /// This method creates the DSN needed for the medications fax.
        /// Creates and load the Crystal Report to generate the report to fax.
        /// Export the Report Data to the selected file on disk.
        /// </summary>
        /// <param name="faxResultId"></param>        
        /// <param name="includeDestAddressInFax"></param>
        /// <param name="faxReportPath"></param>
        /// <param name="faxQueuePath"></param>
        /// <param name="deaLimit"></param>
        /// <param name="patientMedication"></param>
        /// <returns></returns>
        private List<string> GenerateCrystalReport(Guid faxResultId, bool includeDestAddressInFax,
            string faxReportPath, string faxQueuePath, int deaLimit,
            PatientMedication patientMedication)
        {
            // Every connection detail starts empty. With no main connection string, the report is
            // filled with empty server, database and login values and with the FaxDSN setting as
            // given.
            List<String> errors = new List<string>();
            string server = string.Empty;
            string dbName = string.Empty;
            string userId = string.Empty;
            string password = string.Empty;
            string dsn = string.Empty;
            string connETN = string.Empty;

            connETN = Settings.MainDbConnectionString;
            dsn = Settings.FaxDSN;

            // Parses the main connection string to pull out the server, database and login used
            // for the DSN and the report.
            SqlConnectionStringBuilder builder =
                new SqlConnectionStringBuilder(Settings.MainDbConnectionString);

            // Copy of the connection string for logging, with every occurrence of the password
            // text replaced by "****". The replacement is skipped when there is no password.
            string safeConnETN = connETN;
            if (!string.IsNullOrEmpty(safeConnETN) && !string.IsNullOrEmpty(builder.Password))
            {
                safeConnETN = safeConnETN.Replace(builder.Password, "****");
            }

            Logger.Trace("Value of Main connectionstring found in app.config: '" + safeConnETN + "'");
            Logger.Trace("Value of FaxDSN connectionstring found in app.config: '" + dsn + "'");

            if (!string.IsNullOrEmpty(connETN))
            {
                server = builder.DataSource;
                dbName = builder.InitialCatalog;
                userId = builder.UserID;
                password = builder.Password;

                Logger.Trace("server: '" + server + "'");
                Logger.Trace("database: '" + dbName + "'");
                Logger.Trace("user id: '" + userId + "'");
                Logger.Trace("password: '" + (string.IsNullOrEmpty(password) ? string.Empty : "****") + "'");

                // Without a FaxDSN setting the DSN name is server.database; for example, server
                // DBHOST and database Clinic give "DBHOST.Clinic".
                if (dsn.IsNullOrEmpty())
                {
                    dsn = server + "." + dbName;
                }
                // DSN names are cut to their first 32 characters, so a 40-character
                // server.database name keeps only characters 0 to 31.
                if (dsn.Length > 32)
                {
                    dsn = dsn.Substring(0, 32);
                }

                // The description resource is formatted with the database as {0} and the server as
                // {1}.
                string descFmt = Resources.FAX_DSN_DESC;
                string desc = string.Format(descFmt, dbName, server);

                // The DSN is created only when missing. An existing DSN of that name is used as it
                // is, whatever server or database it points to.
                if (!DSN.ODBCManager.DSNExists(dsn))
                {
                    Logger.Trace("Trying to create DSN using the name: " + desc);
                    DSN.ODBCManager.CreateDSN(dsn, desc, server, "SQL Server", false, dbName);
                    Logger.Trace("Created DSN: " + desc);
                }
            }

            // Create and load the Crystal Report
            String medicationrpt = String.Empty;
            // The using block disposes the report on every path, including the early return on
            // selection errors.
            using (IxlaTraCrystalReport ngMbleCrystalReport = new IxlaTraCrystalReport())
            {
                // The report logs in through the DSN using the parsed database, user and password.
                ngMbleCrystalReport.FillReportParameters(faxReportPath, dsn, dbName, userId, password);
                // Filters the report to this medication, enterprise, practice, person and fax
                // result, and passes the destination address flag and the DEA limit. A non-empty
                // error list stops the export.
                errors = ngMbleCrystalReport.SetSelectionClause(patientMedication.UniqueId.ToString(),
                    patientMedication.EnterpriseId, patientMedication.PracticeId,
                    patientMedication.PersonId.ToString(), faxResultId,
                    includeDestAddressInFax, deaLimit);
                if (errors.Count > 0)
                {
                    return errors;
                }
                // The export is named after the fax result id, giving <queue>\<id>.rpt. This
                // matches the .fmi control file that GenerateFaxFile writes for the same id.
                medicationrpt = faxQueuePath + "\\" + faxResultId.ToString() + ".rpt";
                ngMbleCrystalReport.Export(medicationrpt);
            }

            return errors;
        }

        /// <summary>
        /// This method generates the file that will be placed in the Queue directory for later
        /// processing by the external Fax Service.
        /// </summary>
        /// <param name="faxResultId"></param>
        /// <param name="faxQueuePath"></param>
        /// <param name="faxCoverPageFile"></param>
        /// <param name="faxDetails"></param>
        /// <param name="enumFaxFileType"></param>
        /// <param name="comments"></param>
        /// <param name="faxRecordType"></param>
        /// <param name="recordID"></param>        
        private bool GenerateFaxFile(Guid faxResultId, string faxQueuePath, string faxCoverPageFile,
                                        FaxDetails faxDetails, EnumFaxFileType enumFaxFileType,
                                        EnumFaxRecordType faxRecordType, string comments, Guid recordID)
        {
            // The method either returns true after the whole file is written or throws, so this
            // initial false never reaches the caller.
            bool generated = false;

            var strBuilder = new StringBuilder();
            StreamWriter sw = null;

            // Takes the sender id from base.Session.UserId when none was supplied and keeps it in
            // _userId for later calls. With no session, UserID is written as empty.
            _userId = _userId.IsNullOrEmpty() ? ((base.Session != null)? base.Session.UserId.ToString() : string.Empty) : _userId;            

            try
            {
                // Write the configuration to the file
                strBuilder.Append("[Fax]\r\n");
                // The file is INI-style: [Fax], [From], [To] and [PatientRecord] sections of
                // key=value lines ending in CRLF, with a blank line after each of the first three
                // sections.
                strBuilder.Append(String.Format("UniqueId={0}\r\n", faxResultId));

                // Cover page must only be included if the user has requested it.
                if (faxDetails.IncludeCoverPage)
                {
                    // A null or empty cover page name falls back to cover1.pg.
                    string coverPageFile = faxCoverPageFile.IsNullOrEmpty() ? DEFAULT_COVER_PAGE : faxCoverPageFile;
                    strBuilder.Append(String.Format("CoverPage={0}\r\n", coverPageFile));
                }

                // Write File Type
                strBuilder.Append(String.Format("FileType={0}\r\n\r\n", enumFaxFileType.ToString()));
                strBuilder.Append("[From]\r\n");

                // Write user info
                strBuilder.Append(String.Format("UserID={0}\r\n", _userId));
                strBuilder.Append(String.Format("UserCompany={0}\r\n", faxDetails.FromEnterprise));
                strBuilder.Append(String.Format("UserName={0}\r\n\r\n", faxDetails.FromName));

                // Write fax config
                strBuilder.Append("[To]\r\n");
                strBuilder.Append(String.Format("FaxCompany={0}\r\n", faxDetails.PharmacyName));
                strBuilder.Append(String.Format("FaxName={0}\r\n", faxDetails.PharmacyChiefName));
                strBuilder.Append(String.Format("FaxNumber={0}\r\n", faxDetails.DestinationFaxNo));
                // Comments must stay on one line of the file. Carriage returns become spaces and
                // line feeds are dropped, so "Call\r\nback" is written as "Call back".
                strBuilder.Append(String.Format("FaxComments={0}\r\n", comments.IsNullOrEmpty()? string.Empty: comments.Replace("\r", " ").Replace("\n", string.Empty)));
                // Prefix1ForFax is written as DialAreaCode, and UseAreaCodeRules under its own
                // key, both as 'Y' or 'N'.
                strBuilder.Append(String.Format("DialAreaCode={0}\r\n", faxDetails.Prefix1ForFax ? "Y" : "N"));
                strBuilder.Append(String.Format("UseAreaCodeRules={0}\r\n\r\n", faxDetails.UseAreaCodeRules ? "Y" : "N"));

                // Write patient data record info
                strBuilder.Append("[PatientRecord]\r\n");
                // RecordType is the enum member name, such as Medication, and RecordID is the GUID
                // in its default hyphenated form.
                strBuilder.Append(String.Format("RecordType={0}\r\n", faxRecordType));
                strBuilder.Append(String.Format("RecordID={0}\r\n", recordID));

                // Generate the file
                string faxCtrlFile = faxQueuePath + "\\" + faxResultId + ".fmi";
                // File.CreateText overwrites any existing file of the same name and writes UTF-8
                // text.
                sw = File.CreateText(faxCtrlFile);
                sw.Write(strBuilder.ToString());
                sw.Flush();
                generated = true;
            }
            catch (Exception ex)
            {
                // Logs the target path and rethrows, so the caller still receives the exception.
                Logger.Error("GenerateFaxFile - An error occurred generating fax file {0}",
                    faxQueuePath + "\\" + faxResultId + ".fmi");
                throw ex;
            }
            finally
            {
                // The writer is closed on success and failure alike; sw is still null if creating
                // the file failed.
                if (sw != null)
                {
                    sw.Close();
                }
            }
            return generated;
        }

        /// <summary>
        /// Member names are written verbatim as FileType in the control file, so renaming one
        /// changes what the file contains.
        /// </summary>
        public enum EnumFaxFileType
        {
            RPT,
            HIGHEDIT,
            RTF,
            WORD,
            TIF,
            PDF,
            MULTI,
            HTML,
            // Document faxes of the electronic content library (Word files).
            Doc
        }
        
        /// <summary>
        /// Member names are written verbatim as RecordType, and AddToAudit compares docType with
        /// Medication's name, so renaming a member affects both.
        /// </summary>
        public enum EnumFaxRecordType
        {
            All,
            Medication,
            Document,
            Note,
            Accessory,
            Eyeglass,
            Contact,
            Image,
            ICS_Image,
            Report,
            MultiDocument,
            Order_Req,
            Lab_Results,
            Erx,
            // The tables the electronic content library faxes from: documents, images, ICS pages.
            DMRMasterTable,
            ImageMasterTable,
            ICSSDTable
        }
    }
}
