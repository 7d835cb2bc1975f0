/*
 * Implements the user security service for mobile clients by checking logins, practice membership,
 * PINs and password changes against the user_mstr table and the security group tables. Each
 * database method opens its own DatabaseClient from the main database settings and disposes it
 * before returning, so the methods share no state and can be called in any order. LoadPermissions
 * is the exception: it reads only the in-memory ListCache lists and merges the permission strings
 * of every group the user holds in the practice. Failed lookups show up as -1 or false, while
 * UpdatePassword throws ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ServiceModel;
using RenvoVo.Server;
using GalraNo.Core;
using GalraNo.iFX.Core;
using GalraNo.Data;
using GalraNo.iFX.Cache;
using GalraNo.iFX.PermissionSets;

namespace GalraNo.DataAccess.Mobile.UserSecurity
{
    /// <summary>
    /// Concrete implementation of IUserSecurityDataAccess.
    /// </summary>
    [InProcServiceBehavior]
    public class UserSecurityDataAccess : InProcServiceBase, IUserSecurityDataAccess
    {
        /// <summary>
        /// Authenticate the particular user.
        /// </summary>
        /// <param name="loginId">login id</param>
        /// <param name="encryptedPassword">encrypted password</param>
        /// <returns>user id</returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public int AuthenticateUser(string loginId, string encryptedPassword)
        {
            // Stays -1 unless a matching row is found, so callers treat -1 as "not authenticated".
            int userId = -1;
            using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                // A row whose delete_ind is NULL counts as 'N' and is not deleted. DISTINCT folds
                // duplicate rows for one user into a single row.
                using (var dt = new SmartDataTable(
                    "SELECT DISTINCT user_id FROM user_mstr WHERE login_id = @LoginId AND password = @EncryptedPassword AND ISNULL(delete_ind, 'N') = 'N'", dbClient,
                    new SmartParam("@LoginId", loginId),
                    new SmartParam("@EncryptedPassword", encryptedPassword)))
                {
                    if (dt.Count > 0)
                    {
                        // If several different users share this login and password, only the first
                        // returned row's user_id is used.
                        userId = dt[0]["user_id"].GetInt32Safe();
                    }
                }
            }
            return userId;
        }

        /// <summary>
        /// Update the password.
        /// </summary>
        /// <param name="userId">user id</param>
        /// <param name="originalEncyptedPassword">original encrypted password</param>
        /// <param name="updatedEncryptedPassword">updated encrypted password</param>
        [OperationBehavior(TransactionScopeRequired = false)]
        public void UpdatePassword(int userId, string originalEncyptedPassword, string updatedEncryptedPassword)
        {
            using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                // Loads the row with no delete_ind filter, so a deleted user's password can still
                // be changed here.
                using (var dt = new SmartDataTable("SELECT user_id, login_id, password FROM user_mstr WHERE user_id = @userId", dbClient,
                    new SmartParam("@userId", userId)))
                {
                    // A user id with no row is rejected before any comparison is made.
                    if (dt.Count == 0)
                    {
                        throw new ArgumentException("Invalid user id");
                    }

                    // The stored value is compared to the supplied encrypted string by exact,
                    // case-sensitive string equality. No decryption takes place here.
                    if (originalEncyptedPassword != dt[0]["password"].GetString())
                    {
                        throw new ArgumentException("Invalid password");
                    }

                    // The new value must be assigned to the row before Update(), because Update()
                    // writes the table's changed row back through the same dbClient.
                    dt[0]["password"] = new SmartValue(updatedEncryptedPassword);
                    dt.Update();
                }
            }
        }

        /// <summary>
        /// Authenticate the particular user within the practice.
        /// </summary>
        /// <param name="loginId">login id</param>
        /// <param name="encryptedPassword">encrypted password</param>
        /// <param name="practiceId">practice id</param>
        /// <returns>user id</returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public int AuthenticateUserPractice(string loginId, string encryptedPassword, string practiceId)
        {
            // Becomes a real id only when the row passes all three checks below; otherwise -1 is
            // returned.
            int userId = -1;
            using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                // The user must belong to at least one security group of this practice through
                // user_group_xref, in addition to matching the login, the password and the
                // not-deleted rule.
                using (var dt = new SmartDataTable(
                    "SELECT DISTINCT user_mstr.user_id, user_mstr.password_expires_ind, user_mstr.date_pwd_expires, user_mstr.deact_invalid_login_user_ind "
                    + "FROM security_groups, user_group_xref, user_mstr "
                    + "WHERE security_groups.group_id = user_group_xref.group_id AND user_mstr.user_id = user_group_xref.user_id "
                    + "AND security_groups.practice_id = @PracticeId "
                    + "AND user_mstr.login_id = @LoginId AND user_mstr.password = @EncryptedPassword AND ISNULL(user_mstr.delete_ind, 'N') = 'N'",
                    dbClient,
                    new SmartParam("@PracticeId", practiceId),
                    new SmartParam("@LoginId", loginId),
                    new SmartParam("@EncryptedPassword", encryptedPassword)))
                {
                    if (dt.Count > 0)
                    {
                        // The row is accepted if the password never expires ('Y' not set), or if
                        // its expiry date is now or later. For example, an expiry date of
                        // yesterday with indicator 'Y' fails here and gives -1.
                        if (dt[0]["password_expires_ind"].GetChar() != 'Y' || DateTime.Compare(dt[0]["date_pwd_expires"].GetDateTimeSafe(), DateTime.Now) >= 0)
                        {
                            // Only an exact 'N' lets the user through; any other character leaves
                            // userId at -1.
                            if (dt[0]["deact_invalid_login_user_ind"].GetChar() == 'N')
                            {
                                userId = dt[0]["user_id"].GetInt32Safe();
                            }
                        }
                    }
                }
            }

            return userId;
        }

        /// <summary>
        /// Validate the select practice.
        /// </summary>
        /// <param name="userId">user id</param>
        /// <param name="practiceId">practice id</param>
        /// <returns>valid practice for the user</returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public bool ValidateSelectPractice(int userId, string practiceId)
        {
            // The parameters are built ahead of time and passed as an array, which the query's
            // @UserId and @PracticeId placeholders consume.
            SmartParam[] parameters = new SmartParam[] {
                new SmartParam("@UserId", userId),
                new SmartParam("@PracticeId", practiceId)
            };
            using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance,
                Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                using (var dt = new SmartDataTable(
                    "SELECT DISTINCT user_mstr.user_id FROM security_groups, user_group_xref, user_mstr "
                    + "WHERE security_groups.group_id = user_group_xref.group_id AND user_mstr.user_id = user_group_xref.user_id "
                    + "AND user_mstr.user_id = @UserId AND security_groups.practice_id = @PracticeId AND ISNULL(user_mstr.delete_ind, 'N') = 'N'",
                    dbClient, parameters))
                {
                    // True as soon as one group of the practice links to this user who is not
                    // deleted.
                    return dt.Count > 0;
                }
            }
        }

        /// <summary>
        /// Load permissions of the particular user and practice.
        /// </summary>
        /// <param name="userId">user id</param>
        /// <param name="practiceId">practice id</param>
        /// <returns>permissions</returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<string> LoadPermissions(int userId, string practiceId)
        {
            // Stays null until the first group is seen, which lets that group's set act as the
            // base for merging.
            PermissionSet permSet = null;
            // Reads cached lists rather than the database. It joins the user's group memberships
            // to the groups and keeps the ids of groups in the requested practice.
            var groupIds = ListCache.Lists.UserGroupXrefs.Join(
                ListCache.Lists.SecurityGroups,
                ugx => ugx.GroupId,
                sg => sg.GroupId,
                (ugx, sg) => new { ugx, sg })
                .Where(u => u.ugx.UserId == userId && u.sg.PracticeId == practiceId)
                .Select(u => u.sg.GroupId)
                .ToList();
            foreach (var groupId in groupIds)
            {
                // Builds the group's permission set from its GroupPerms entries in SeqNo order, so
                // the order of strings depends on SeqNo.
                PermissionSet tmpPermSet = new PermissionSet(
                    ListCache.Lists.GroupPerms
                        .Where(gp => gp.GroupId == groupId)
                        .OrderBy(gp => gp.SeqNo)
                        .Select(gp => gp.Info)
                        .ToArray());
                if (permSet == null)
                {
                    permSet = tmpPermSet;
                }
                else
                {
                    // Merges every later group into the first one, string by string, rather than
                    // replacing it.
                    string[] permissions = tmpPermSet.GetPermissions();
                    for (int permSetNum = 0; permSetNum < permissions.Length; permSetNum++)
                    {
                        long recordOffset;
                        PermissionTokenType tokenType;
                        // The first four strings are merged as Search tokens at offsets 0 to 3.
                        // Every later string is an Update token whose offset restarts at 0. For
                        // example, index 5 becomes Update offset 1.
                        if (permSetNum < 4)
                        {
                            recordOffset = permSetNum;
                            tokenType = PermissionTokenType.Search;
                        }
                        else
                        {
                            recordOffset = permSetNum - 4;
                            tokenType = PermissionTokenType.Update;
                        }
                        permSet.MergePermissionString(recordOffset, tokenType, permissions[permSetNum]);
                    }
                }
            }
            // When the user has no group in the practice, an empty array is returned instead of
            // null.
            if (permSet == null)
            {
                return new string[0];
            }
            return permSet.GetPermissions();
        }

        /// <summary>
        /// Validate the pin for the particular user.
        /// </summary>
        /// <param name="userId">user id</param>
        /// <param name="encryptedPin">pin</param>
        /// <returns>true if valid pin, otherwise false</returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public bool ValidatePin(int userId, string encryptedPin)
        {
            using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                // The encryptedPin argument is matched against the pin_id column. The user must
                // also not be deleted.
                using (var dt = new SmartDataTable(
                    "SELECT DISTINCT user_id FROM user_mstr WHERE user_id = @userId "
                    + "AND pin_id = @pinId AND ISNULL(delete_ind, 'N') = 'N'",
                    dbClient,
                    new SmartParam("@userId", userId),
                    new SmartParam("@pinId", encryptedPin)))
                {
                    return dt.Count > 0;
                }
            }
        }

        /// <summary>
        /// Check whether the database connection is alive.
        /// </summary>
        /// <param name="userId">user id</param>
        /// <returns>true or false</returns>
        public bool Ping(int userId)
        {
            using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance,
                Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                // The query checks only that the user id exists. It ignores delete_ind, unlike the
                // authentication queries.
                using (var dt = new SmartDataTable("SELECT user_id FROM user_mstr WHERE user_id = @userId", dbClient,
                    new SmartParam("@userId", userId)))
                {
                    // True only if a row comes back, so a working connection with an unknown user
                    // id also yields false.
                    return dt.Count > 0;
                }
            }
        }
    }
}
