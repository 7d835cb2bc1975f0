/*
 * Exposes two service operations over the main database: a pharmacy search by zip code and radius,
 * and a check of whether a patient has a mail-order authorization. Each operation opens its own
 * DatabaseClient inside a using block, so no connection or other state is shared between calls and
 * nothing has to be called first. The search runs a stored procedure, maps each returned row to a
 * Pharmacy, then keeps one entry per PharmacyId. The permission check runs a parameterized query
 * and reports whether any matching row exists.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ServiceModel;
using GalraNo.Contract.Pharmacies;
using GalraNo.Core;
using GalraNo.Data;
using GalraNo.iFX.Core;
using RenvoVo.Server;

namespace GalraNo.DataAccess.Mobile.Pharmacy
{
    using Pharmacy = GalraNo.Contract.Pharmacies.Pharmacy;

    /// <summary>
    /// Service contract with two operations: the radius search and the mail-order permission check.
    /// </summary>
    [ServiceContract(Namespace = "http://www.galrano.com")]
    public interface IPharmacyDataAccess
    {
        [OperationContract]
        PharmacySearchResult getPharmacyByRadius(PharmacySearchCriteria filter);
        [OperationContract]
        bool PatientHasMailOrderPersmission(Guid patientId);
    }


    [InProcServiceBehavior, IxlaTra]
    public class PharmacyDataAccess : InProcServiceBase, IPharmacyDataAccess
    {
        /// <summary>
        /// Declares that the operation does not require a transaction scope, so the read runs
        /// without an ambient transaction.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public PharmacySearchResult getPharmacyByRadius(PharmacySearchCriteria filter)
        {
            string pSprocName = "ng_get_pharmacies_by_zipcode_radius";
            List<SmartParam> pParams = new List<SmartParam>();
            PharmacySearchResult Results = new PharmacySearchResult();

            // All four criteria values are passed as input parameters, each with an explicit CLR
            // type for the provider to map.
            pParams.Add(new SmartParam("uZipCode", filter.ZipCode, typeof(string), ParameterDirection.Input));
            pParams.Add(new SmartParam("radius", filter.Radius, typeof(int), ParameterDirection.Input));
            pParams.Add(new SmartParam("latitude", filter.Latitude, typeof(decimal), ParameterDirection.Input));
            // The parameter name reaches the stored procedure exactly as written; keep it
            // matching whatever name the procedure binds to.
            pParams.Add(new SmartParam("longitude", filter.longitude, typeof(decimal), ParameterDirection.Input));

            SmartParam[] sprocParams = pParams.ToArray();

            using (var dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                using (var dbCommand = dbClient.DBDriver.CreateCommand(CommandType.StoredProcedure))
                {
                    dbCommand.CommandText = pSprocName;
                    dbCommand.CommandTimeout = dbClient.SmartCommandTimeout;
                    dbCommand.Connection = dbClient.DBConnection;

                    var dbParams = new IDataParameter[sprocParams.Length];

                    for (int i = 0; i < sprocParams.Length; i++)
                    {
                        // GetDataParameter turns each SmartParam into a provider parameter created
                        // from this command and client; the parameter is then attached to the
                        // command.
                        var dbParam = sprocParams[i].GetDataParameter(dbCommand, dbClient);
                        dbParams[i] = dbParam;
                        dbCommand.Parameters.Add(dbParam);
                    }
                    IList<Pharmacy> pharmacies = new List<Pharmacy>();

                    using (IDataReader pResult = dbCommand.ExecuteReader())
                    {
                        while (pResult.Read())
                        {                            
                            // Text columns are read through ToString, so a DBNull value becomes an
                            // empty string rather than null. PharmacyID must parse as a Guid, or
                            // the Guid constructor throws. A missing enroll date becomes
                            // DateTime.MaxValue and a missing unenroll date becomes
                            // DateTime.MinValue. Distance is converted through its string form.
                            Pharmacy tempPharmacy = new Pharmacy
                            {
                                PharmacyId = new Guid(pResult["PharmacyID"].ToString()),
                                Name = pResult["Name"].ToString(),
                                AddressLine1 = pResult["AddressLine1"].ToString(),
                                AddressLine2 = pResult["AddressLine2"].ToString(),
                                City = pResult["City"].ToString(),
                                State = pResult["State"].ToString(),
                                Zip = pResult["Zip"].ToString(),
                                PhoneNumber = pResult["Phone"].ToString(),
                                AlternatePhoneNumber = pResult["AlternatePhone"].ToString(),
                                AlternatePhoneNumberDescription = pResult["AltPhoneDesc"].ToString(),
                                Fax = pResult["Fax"].ToString(),
                                NcpdpId = pResult["NcpdpId"].ToString(),
                                ChiefPharmName = pResult["ChiefPharmName"].ToString(),
                                RxByFaxInd = pResult["RxByFaxInd"].ToString(),
                                ActiveErxInd = pResult["ActiveErxInd"].ToString(),
                                SurescriptsEnrollDate = pResult["SurescriptsEnrollDate"] != DBNull.Value ? Convert.ToDateTime(pResult["SurescriptsEnrollDate"].ToString()) : DateTime.MaxValue,
                                SurescriptsUnenrollDate = pResult["SurescriptsUnenrollDate"] != DBNull.Value ? Convert.ToDateTime(pResult["SurescriptsUnenrollDate"].ToString()) : DateTime.MinValue,
                                Distance = Convert.ToDecimal(pResult["Distance"].ToString()),
                            };
                            pharmacies.Add(tempPharmacy);
                        }
                    }

                    Results.Succeeded = true;
                    // GroupBy keeps groups in first-seen order, and First keeps the earliest row
                    // of each group. For example, rows A(1.2), B(2.0), A(3.5) yield A(1.2),
                    // B(2.0). Succeeded is only ever set to true here, because any database or
                    // parse error throws before this point.
                    Results.Pharmacies = pharmacies.GroupBy(z => z.PharmacyId).Select(z => z.First()).ToList();
                    
                }
            }

            return Results;
        }

        [OperationBehavior(TransactionScopeRequired = false)]
        public bool PatientHasMailOrderPersmission(Guid patientId)
        {
            // Stays false unless the query returns at least one row.
            bool response = false;
            using (var mainDb = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                // Matches only eligibility rows whose mail-order indicator is exactly 'Y'. TOP 1
                // limits the result to a single row, because the answer only depends on whether a
                // row exists.
                string query = "Select TOP 1 person_id from patient_eligibility where person_id = @person_id and mail_order_authorized_ind ='Y'";
                SmartParam[] queryParams = new SmartParam[] { new SmartParam("person_id", patientId, typeof(Guid), ParameterDirection.Input) };
                // SmartDataTable runs the query with the person_id parameter bound, and its Count
                // gives the number of rows returned, here 0 or 1.
                using (var t = new SmartDataTable(query, mainDb, queryParams)) {
                    if (t.Count > 0) {
                        response = true;
                    }
                }                
            }
            
            return response;
        }

    }
}
