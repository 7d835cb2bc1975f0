/*
 * Reads the delegate authorizations granted to the session user: one list for other users who let
 * this user act for them, and one for providers who do. Both methods follow the same path. Each
 * builds a fixed SQL query, binds the session's practice and user IDs, and copies every row of a
 * SmartDataTable into a contract object. The list is returned only after the client and table are
 * disposed. The methods share no fields, so they can be called in either order. Each row's
 * out-of-office state is reported twice: as a flag from a database function and as a status chosen
 * from two indicator columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using GalraNo.Contract.ClinicalTasking;
using GalraNo.Core;
using GalraNo.Data;
using GalraNo.iFX.Core;
using GalraNo.iFX.Cache;
using RenvoVo.Server;
using GalraNo.Contract.Providers;
using Provider = GalraNo.Contract.Providers.Provider;

namespace GalraNo.DataAccess.ClinicalTasking
{
    /// <summary>
    /// Clinical Tasking DataAccess Service to handle provider/user delegate authorizations.
    /// </summary>
    [InProcServiceBehavior]
    [IxlaTra]
    public class DelegateDataAccess : InProcServiceBase, IDelegateDataAccess
    {
        /// <summary>
        /// Get user delegate authorization permissions.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<UserDelegateAuthorizer> GetUserDelegateAuthorizers()
        {
            // Filled in full before the method returns, so callers never iterate while the query's
            // connection is still open.
            var dels = new List<UserDelegateAuthorizer>();

            // Filters on delegate_user_id, so each row is a user (d.user_id) who lets the session
            // user act for them. The LEFT OUTER JOIN keeps users who have no out-of-office record.
            const string selectSql = "SELECT " +
                                        "d.user_id, d.workflow_use_always_ind, d.tasks_ind, " +
                                        "u.last_name, u.first_name, u.mi, " +
                                        "dbo.fn_is_user_out_of_office(d.practice_id, d.user_id) AS out_of_office_status, " +
                                        "o.out_of_office_ind, o.scheduled_ind " +
                                    "FROM workflow_user_delegates d " +
                                    "INNER JOIN user_mstr u ON u.user_id = d.user_id " +
                                    "LEFT OUTER JOIN sched_user_out_of_office o ON o.practice_id = d.practice_id AND o.user_id = d.user_id " +
                                    "WHERE d.practice_id = @practice_id AND d.delegate_user_id = @delegate_user_id ";

            using (var client = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            using (var table = new SmartDataTable(selectSql, client,
                new SmartParam("@practice_id", Session.PracticeId),
                new SmartParam("@delegate_user_id", Session.UserId)))
            {
                foreach (var row in table)
                {
                    var del = new UserDelegateAuthorizer();
                    // This is the authorizing user from d.user_id, not the session user.
                    del.UserAuth = new SimpleUser
                    {
                        UserId = row["user_id"].GetInt32(),
                        LastName = row["last_name"].GetString(),
                        FirstName = row["first_name"].GetString(),
                        MiddleInitial = row["mi"].GetString()
                    };

                    del.WorkflowUseAlways = row["workflow_use_always_ind"].GetBoolean();
                    del.TasksAllowed = row["tasks_ind"].GetBoolean();
                    // Comes from the database function for this practice and user, separately from
                    // the two indicator columns read below.
                    del.IsOutOfOffice = row["out_of_office_status"].GetBoolean();

                    // These columns come from the LEFT OUTER JOIN and are NULL when the user has
                    // no out-of-office row. They are read with GetBooleanSafe, unlike the columns
                    // above.
                    var indefinite = row["out_of_office_ind"].GetBooleanSafe();
                    var scheduled = row["scheduled_ind"].GetBooleanSafe();

                    // Indefinite wins: a row with out_of_office_ind and scheduled_ind both true
                    // yields Indefinite, and only both false yields None.
                    if (indefinite)
                        del.OfficeStatus = OutOfOfficeStatus.Indefinite;
                    else if (scheduled)
                        del.OfficeStatus = OutOfOfficeStatus.Scheduled;
                    else
                        del.OfficeStatus = OutOfOfficeStatus.None;

                   dels.Add(del);
                }
            }

            return dels;
        }

        /// <summary>
        /// Get provider delegate authorization permissions.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<ProviderDelegateAuthorizer> GetProviderDelegateAuthorizers()
        {
            var dels = new List<ProviderDelegateAuthorizer>();

            // Links each provider to a user account through user_provider_xref under the 'self'
            // relationship. All joins are inner, so a provider without that link, a provider_mstr
            // row or a provider_practice_mstr row for this practice is left out. The practice ID
            // appears under two parameter names, and both are bound to the same session value.
            const string selectSql = "SELECT " +
                                        "d.provider_id, d.workflow_use_always_ind, d.paq_use_always_ind, " +
                                        "d.display_workflow_ind, d.display_paq_ind, d.tasks_ind, " +
                                        "u.user_id, u.last_name AS user_last_name, u.first_name AS user_first_name, u.mi AS user_middle_name, " +
                                        "p.last_name AS provider_last_name, p.first_name AS provider_first_name, " +
                                        "p.middle_name AS provider_middle_name, p.degree AS provider_degree, " +
                                        "d.documents_ind, d.images_ind, d.notes_ind, d.ics_ind, d.labs_ind, d.reports_ind, d.hie_documents_ind, " +
                                        "dbo.fn_is_provider_out_of_office(@practice_id1, d.provider_id) AS out_of_office_status, " +
                                        "pp.out_of_office_ind, pp.scheduled_ind " +
                                    "FROM workflow_prov_delegates d " +
                                    "INNER JOIN user_provider_xref x ON d.practice_id = x.practice_id AND d.provider_id = x.provider_id AND x.relationship_id = @relationship_id " +
                                    "INNER JOIN user_mstr u ON x.user_id = u.user_id " +
                                    "INNER JOIN provider_mstr p ON p.provider_id = d.provider_id " +  
                                    "INNER JOIN provider_practice_mstr pp ON pp.practice_id = d.practice_id AND pp.provider_id = d.provider_id " +
                                    "WHERE d.practice_id = @practice_id2 AND d.delegate_user_id = @delegate_user_id ";

            // Finds the 'self' relationship ID in the cached list, ignoring case. Single throws if
            // no entry or more than one entry matches, so the query only runs with exactly one ID.
            Guid relationshipId = ListCache.Lists.UserProviderRelationships.Where(r => r.RelationshipDesc.ToLower() == "self").Select(r => r.RelationshipId).Single();       

            using (var client = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            using (var table = new SmartDataTable(selectSql, client,
                new SmartParam("@practice_id1", Session.PracticeId),
                new SmartParam("@relationship_id", relationshipId),
                new SmartParam("@practice_id2", Session.PracticeId),
                new SmartParam("@delegate_user_id", Session.UserId)))
            {
                foreach (var row in table)
                {
                    var del = new ProviderDelegateAuthorizer();

                    // The provider ID is read as a GUID, while the linked user's ID below is an
                    // int.
                    del.ProviderAuth = new Provider
                    {
                        ProviderId = row["provider_id"].GetSysGuid(),
                        LastName = row["provider_last_name"].GetString(),
                        FirstName = row["provider_first_name"].GetString(),
                        MiddleName = row["provider_middle_name"].GetString(),
                        Degree = row["provider_degree"].GetString()
                    };

                    del.UserAuth = new SimpleUser
                    {
                        UserId = row["user_id"].GetInt32(),
                        LastName = row["user_last_name"].GetString(),
                        FirstName = row["user_first_name"].GetString(),
                        MiddleInitial = row["user_middle_name"].GetString()
                    };

                    del.WorkflowUseAlways = row["workflow_use_always_ind"].GetBoolean();
                    del.PAQUseAlways = row["paq_use_always_ind"].GetBoolean();
                    del.DisplayInWorkflow = row["display_workflow_ind"].GetBoolean();
                    del.DisplayInPAQ = row["display_paq_ind"].GetBoolean();
                    del.TasksAllowed = row["tasks_ind"].GetBoolean();
                    del.DocumentsAllowed = row["documents_ind"].GetBoolean();
                    del.ImagesAllowed = row["images_ind"].GetBoolean();
                    del.NotesAllowed = row["notes_ind"].GetBoolean();
                    // ICSImagesAllowed is read from ics_ind and OrdersAllowed from labs_ind; the
                    // column names differ from the property names, so keep these pairings when
                    // either side changes.
                    del.ICSImagesAllowed = row["ics_ind"].GetBoolean();
                    del.OrdersAllowed = row["labs_ind"].GetBoolean();
                    del.ReportsAllowed = row["reports_ind"].GetBoolean();
                    del.HIEDocumentsAllowed = row["hie_documents_ind"].GetBoolean();
                    del.IsOutOfOffice = row["out_of_office_status"].GetBoolean();

 
                    // provider_practice_mstr is inner-joined, so these flags come from a row that
                    // exists for every returned provider. The precedence below matches the user
                    // method: Indefinite, then Scheduled, then None.
                    var indefinite = row["out_of_office_ind"].GetBooleanSafe();
                    var scheduled = row["scheduled_ind"].GetBooleanSafe();

                    if (indefinite)
                        del.OfficeStatus = OutOfOfficeStatus.Indefinite;
                    else if (scheduled)
                        del.OfficeStatus = OutOfOfficeStatus.Scheduled;
                    else
                        del.OfficeStatus = OutOfOfficeStatus.None;

                    dels.Add(del);
                }
            }

            return dels;
        }

    }
}
