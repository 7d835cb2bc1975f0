/*
 * Loads a Crystal Reports file and points the main report and every subreport at one database
 * login. It then builds a record selection formula that narrows the report to one patient
 * medication, and optionally one fax result, before exporting it to disk. FillReportParameters
 * must run first: it creates the ReportDocument and stores the server, database, user and password
 * in fields that ApplyLoginInfo reads for each report and subreport. SetSelectionClause then
 * resets the formula to a stop-date filter, keeps it in _defaultQuery and hands off to
 * SetCrystalSelectionClause, which puts the medication and DEA clauses in front of it. Problems
 * come back as a returned string or list of messages, except login failures, which throw.
 */
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using System;
using System.Collections.Generic;

namespace GalraNo.DataAccess.Fax.Crystal
{
    public class IxlaTraCrystalReport : IIxlaTraCrystalReport, IDisposable
    {
        /// <summary>
        /// Connection values saved by FillReportParameters; ApplyLoginInfo reads them for the main
        /// report and for each subreport.
        /// </summary>
        private string m_sServerName = string.Empty;
        private string m_sDatabaseName = string.Empty;
        private string m_sPassword = string.Empty;
        private string m_sDBUserID = string.Empty;
        /// <summary>
        /// Created anew by each FillReportParameters call; the other public methods dereference it,
        /// so calling them before FillReportParameters throws NullReferenceException.
        /// </summary>
        private ReportDocument _reportDocument;
        /// <summary>
        /// Stop-date filter captured by SetSelectionClause and appended last to the formula built
        /// in SetCrystalSelectionClause.
        /// </summary>
        private string _defaultQuery;

        public string FillReportParameters(string fileName, string DSNName, string databaseName, string userId, string password)
        {
            _reportDocument = new ReportDocument();
            m_sServerName = DSNName;
            m_sDatabaseName = databaseName;
            m_sDBUserID = userId;
            m_sPassword = password;
            // Returns an empty string on success or an error message, but the login steps below
            // run either way and throw ApplicationException on failure, so callers must handle
            // both outcomes.
            var initializeReport = InitializeReport(fileName, DSNName, databaseName, userId, password);
            ApplyLoginInfo(_reportDocument);
            // Subreports carry their own connections, so each one receives the same stored
            // credentials.
            foreach (ReportDocument subRpt in _reportDocument.Subreports)
            {
                ApplyLoginInfo(subRpt);
            }
            return initializeReport;
        }

        public List<string> SetSelectionClause(string medUniqueId, string enterpriseId, string practiceId, string personId,
            Guid? faxResultId, bool includeDestinationAddress, int deaLevelForFax)
        {
            _reportDocument.RecordSelectionFormula = string.Empty;
            // Keeps rows whose stop date is empty, written as Date (0,0,0), or falls on today or
            // later.
            _reportDocument.RecordSelectionFormula = @"(({@Stop Date} = Date (0,0,0)) or ({@Stop Date} >= CurrentDate))";
            _defaultQuery = _reportDocument.RecordSelectionFormula;
            // A null faxResultId becomes an empty string, which the fax_result clause then
            // compares against when includeDestinationAddress is true.
            var faxId = faxResultId != null && faxResultId != Guid.NewGuid() ? faxResultId.Value.ToString() : string.Empty;
            var result = SetCrystalSelectionClause(medUniqueId, enterpriseId, practiceId, personId, faxId, includeDestinationAddress, deaLevelForFax);
            return result;
        }

        public void Export(string fileName)
        {
            _reportDocument.ExportToDisk(ExportFormatType.CrystalReport, fileName);
        }

        private string InitializeReport(string fileName, string DSNName, string databaseName, string user, string password)
        {
            _reportDocument.Load(fileName);
            var connectionInfo = new ConnectionInfo {ServerName = DSNName, DatabaseName = databaseName, UserID = user, Password = password};
            if (SetDBLogonForReport(connectionInfo, _reportDocument))
            {
                return string.Empty;
            }
            else
            {
                return @"Unable to initialize report database connection";
            }
        }

        /// <summary>
        /// Returns false instead of throwing when anything in the loop fails, and InitializeReport
        /// turns that into its error message.
        /// </summary>
        private bool SetDBLogonForReport(ConnectionInfo connectionInfo, ReportDocument reportDocument)
        {
            try
            {
                var tables = reportDocument.Database.Tables;
                foreach (CrystalDecisions.CrystalReports.Engine.Table table in tables)
                {
                    table.LogOnInfo.ConnectionInfo = connectionInfo;
                    var logonInfo = table.LogOnInfo;
                    table.ApplyLogOnInfo(logonInfo);

                    // Qualifies each table location with the database and dbo schema unless the
                    // table is named Command, no database name is given, the table has no name, or
                    // the prefix is already present; for database Rx and location
                    // patient_medication the result is Rx.dbo.patient_medication.
                    if (table.Name != "Command" && connectionInfo.DatabaseName != string.Empty &&
                        table.Name != string.Empty &&
                        !table.Location.StartsWith(connectionInfo.DatabaseName + @".dbo."))
                    {
                        table.Location = connectionInfo.DatabaseName + @".dbo." + table.Location;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside the single-quoted literal of the
        /// formula; null passes through and concatenates as an empty string.
        /// </summary>
        private static string EscapeFormulaValue(string value)
        {
            if (value == null)
            {
                return null;
            }
            return value.Replace("'", "''");
        }

        /// <summary>
        /// Reports problems as messages instead of throwing; an empty list means no problem was
        /// found.
        /// </summary>
        private List<string> SetCrystalSelectionClause(string medUniqueId, string enterpriseId, string practiceId, string personId, string uniqueFaxID,
            bool includeDestinationAddress, int deaLevelForFax)
        {
            var listOfErrors = new List<string>();
            try
            {
                // personId and medUniqueId are upper-cased before comparison; a null in either
                // throws, and the outer catch reports it as a setup failure.
                var medSelectionClause = " {patient_medication.prescribed_else_ind} = 'N' AND " +
                                      " {patient_medication.enterprise_id} = '" + EscapeFormulaValue(enterpriseId) + @"' AND " +
                                      @"{patient_medication.practice_id} = '" + EscapeFormulaValue(practiceId) + @"'   AND " +
                                      @"{patient_medication.person_id} = '" + EscapeFormulaValue(personId.ToUpper()) + @"' AND " +
                                      @"{patient_medication.uniq_id} = '" + EscapeFormulaValue(medUniqueId.ToUpper()) + "' ";
                // A missing fax_result table or fax_result_id field is recorded, but the fax
                // clause is still appended; only an exception while inspecting the table returns
                // early.
                if (includeDestinationAddress)
                {
                    try
                    {
                        var table = _reportDocument.Database.Tables["fax_result"];
                        if (table != null)
                        {
                            if (table.Fields["fax_result_id"] == null)
                            {
                                listOfErrors.Add(Resources.FAX_RESULT_ID_FIELD_MISSING_IN_RPT);
                            }
                        }
                        else
                        {
                            listOfErrors.Add(Resources.FAX_RESULT_ID_FIELD_MISSING_IN_RPT);
                        }
                    }
                    catch (Exception)
                    {
                        listOfErrors.Add(Resources.FAX_RESULT_ID_FIELD_MISSING_IN_RPT);
                        return listOfErrors;
                    }
                    medSelectionClause += @" AND {fax_result.fax_result_id} = '" + EscapeFormulaValue(uniqueFaxID) + "' ";
                }

                // Both parameters are set to 0 when the report declares them; SetParameterValue
                // skips names the report lacks.
                SetParameterValue("RxReferenceNumber", "0");
                SetParameterValue("IncludeCoupon", "0");

                var deaClause = @"";


                // Level 1 and anything above 5 are rejected with a message and leave deaClause
                // empty, yet the formula is still built and applied without a DEA filter.
                if (deaLevelForFax == 1 || deaLevelForFax > 5)
                {
                    listOfErrors.Add("SureScript DEA Level for Send FAX is set incorrectly.\r\nPlease contact System Administrator if you wish to change this.");
                }
                else
                {
                    // Level 2 adds no DEA filter and level 0 keeps only dea_id '0'. The rest (3 to
                    // 5, or negatives) keep dea_id at or above the level or equal to '0', so level
                    // 3 gives AND ({fdb_medication.dea_id} >= '3' OR {fdb_medication.dea_id} =
                    // '0'). These compare quoted string values.
                    switch (deaLevelForFax)
                    {
                        case 2:
                            deaClause = "";
                            break;
                        case 0:
                            deaClause = " AND {fdb_medication.dea_id}='0' ";
                            break;
                        default:
                            deaClause = @" AND ({fdb_medication.dea_id} >= '" + deaLevelForFax + "'";
                            deaClause += @" OR {fdb_medication.dea_id} = '0')";
                            break;
                    }


                }


                // Joins the medication, DEA and stop-date parts, adding AND only when the
                // stop-date part is non-empty.
                var formula = string.Format("{0}{1}{2}{3}", medSelectionClause, deaClause, _defaultQuery == string.Empty ? "" : " AND ", _defaultQuery);
                // The formula is reassigned only when it differs from the one already on the
                // report.
                if (!_reportDocument.RecordSelectionFormula.Equals(formula))
                {
                    _reportDocument.RecordSelectionFormula = string.Empty;
                    _reportDocument.RecordSelectionFormula = formula;
                }
            }
            catch (Exception)
            {
                listOfErrors.Add(@"Failed to setup medication selection clause.");
            }
            return listOfErrors;
        }

        /// <summary>
        /// Matches parameter names case-sensitively and sets the first match; when no name matches,
        /// nothing happens.
        /// </summary>
        private void SetParameterValue(string Name, string Value)
        {
            for (int iCounter = 0; iCounter < _reportDocument.ParameterFields.Count; iCounter++)
            {
                if (_reportDocument.ParameterFields[iCounter].Name.Equals(Name) == true)
                {
                    _reportDocument.SetParameterValue(Name, Value);
                    break;
                }
            }
        }


        /// <summary>
        /// Applies the stored credentials three ways: through SetDatabaseLogon, on each data source
        /// connection (also as Data Source and Initial Catalog logon properties), and on each
        /// table's logon info.
        /// </summary>
        private void ApplyLoginInfo(ReportDocument reportDocument)
        {
            TableLogOnInfo tliDestination = null;
            try
            {
                tliDestination = new TableLogOnInfo();
                tliDestination.ConnectionInfo.AllowCustomConnection = true;
                tliDestination.ConnectionInfo.ServerName = m_sServerName;
                tliDestination.ConnectionInfo.DatabaseName = m_sDatabaseName;
                tliDestination.ConnectionInfo.Password = m_sPassword;
                tliDestination.ConnectionInfo.UserID = m_sDBUserID;
                reportDocument.SetDatabaseLogon(tliDestination.ConnectionInfo.UserID, tliDestination.ConnectionInfo.Password, tliDestination.ConnectionInfo.ServerName, tliDestination.ConnectionInfo.DatabaseName, false);

                // setup the connection information for the data source connections
                foreach (IConnectionInfo subRptConnInfo in reportDocument.DataSourceConnections)
                {
                    subRptConnInfo.SetConnection(m_sServerName, m_sDatabaseName, m_sDBUserID, m_sPassword);
                    subRptConnInfo.SetLogon(m_sDBUserID, m_sPassword);
                    subRptConnInfo.LogonProperties.Set("Data Source", m_sServerName);
                    subRptConnInfo.LogonProperties.Set("Initial Catalog", m_sDatabaseName);
                }
                foreach (CrystalDecisions.CrystalReports.Engine.Table crTable in reportDocument.Database.Tables)
                {
                    var tableLogOnInfo = crTable.LogOnInfo;
                    tableLogOnInfo.ConnectionInfo = tliDestination.ConnectionInfo;
                    crTable.ApplyLogOnInfo(tableLogOnInfo);
                    var connectionSuccessful = crTable.TestConnectivity();
                    if (!connectionSuccessful)
                    {
                        new Exception(@"Failed to apply log in info for Crystal Report");
                    }
                }
                // Logon failures from verification are swallowed; any other exception reaches the
                // outer catch.
                try
                {
                    reportDocument.VerifyDatabase();
                }
                catch (CrystalDecisions.CrystalReports.Engine.LogOnException)
                {
                    //ignore logon exception;
                }
            }
            catch (Exception ex)
            {
                // Every failure in this method surfaces as ApplicationException carrying the
                // original message, not the original exception type.
                throw new ApplicationException(@"Failed to apply login information to the report - " + ex.Message);
            }
        }

        /// <summary>
        /// Closes the report before disposing it; does nothing if FillReportParameters never ran.
        /// </summary>
        public void Dispose()
        {
            if (_reportDocument != null)
            {
                _reportDocument.Close();
                _reportDocument.Dispose();
            }
        }
    }

    /// <summary>
    /// Dispose is declared on this interface as well as coming from IDisposable on the class.
    /// </summary>
    public interface IIxlaTraCrystalReport
    {
        string FillReportParameters(string fileName, string DSNName, string databaseName, string userId, string password);
        List<string> SetSelectionClause(string medUniqueId, string enterpriseId, string practiceId, string personId,
                Guid? faxResultId, bool includeDestinationAddress, int deaLevelForFax);
        void Export(string exportPath);
        void Dispose();
    }
}
