/*
 * Holds a caller's identity (user, enterprise and practice ids with display names) as a data
 * contract, and answers permission checks by passing them to an attached PermissionSet. The
 * three-argument constructor fills each display name from its id through Formatter, while the
 * parameterless one leaves everything unset. Permissions has no DataMember attribute, so it is not
 * part of the serialized contract and has to be assigned on the receiving side before
 * HasPermission or OperationAllowed is called.
 */
using System;
using System.Runtime.Serialization;
using GalraNo.iFX.Formatter;
using Formatter = GalraNo.iFX.Formatter.Formatter;
using GalraNo.iFX.PermissionSets;

namespace RenvoVo.Server.Security
{
    [DataContract]
    public sealed class User
    {
        [DataMember]
        public string EnterpriseId { get; set; }

        [DataMember]
        public string EnterpriseName { get; set; }

        [DataMember]
        public string PracticeId { get; set; }

        [DataMember]
        public string PracticeName { get; set; }

        [DataMember]
        public int UserId { get; set; }

        [DataMember]
        public string UserName { get; set; }       
        
        [DataMember]
        public bool ClientCachedPermissions { get; set; }

        public PermissionSet Permissions { get; set; }

        public User() { }
        
        public User(int userId, string enterpriseId, string practiceId)
        {
            UserId = userId;
            UserName = Formatter.ToUserName(userId);

            EnterpriseId = enterpriseId;
            EnterpriseName = Formatter.ToEnterpriseName(enterpriseId);

            PracticeId = practiceId;
            PracticeName = Formatter.ToPracticeName(practiceId);
        }

        public bool OperationAllowed(long index) { return Permissions.OperationAllowed(index); }

        /// <summary>
        /// Converts the PermPos enum to its integer value and hands off to the int overload, so
        /// both overloads share one set of checks.
        /// </summary>
        public bool HasPermission(PermissionType requestedPermission, PermissionTokenType tokenType, PermPos permPos)
        {
            return HasPermission(requestedPermission, tokenType, (int)permPos);
        }

        public bool HasPermission(PermissionType requestedPermission, PermissionTokenType tokenType, int permPos)
        {
            bool hasPermission = false;

            if (Permissions == null)
            {
                // A missing permission set raises an error here rather than returning false, so a
                // user whose Permissions were never assigned is not treated as a plain denial.
                throw new InvalidOperationException(Resources.ExceptionCannotCheckPermissions);
            }
            else
            {
                switch (requestedPermission)
                {
                    case PermissionType.Add:
                        hasPermission = Permissions.AddPermission(tokenType, permPos);
                        break;
                    case PermissionType.Delete:
                        hasPermission = Permissions.DeletePermission(tokenType, permPos);
                        break;
                    case PermissionType.Print:
                        hasPermission = Permissions.PrintPermission(tokenType, permPos);
                        break;
                    case PermissionType.Update:
                        hasPermission = Permissions.UpdatePermission(tokenType, permPos);
                        break;
                    case PermissionType.View:
                        hasPermission = Permissions.ViewPermission(tokenType, permPos);
                        break;
                    // All, and any value not listed above, require all five individual
                    // permissions; && stops at the first denial, so Add true and Delete false
                    // gives false without calling Print, Update or View.
                    case PermissionType.All:
                    default:
                        if (Permissions.AddPermission(tokenType, permPos) && Permissions.DeletePermission(tokenType, permPos) && Permissions.PrintPermission(tokenType, permPos) && Permissions.UpdatePermission(tokenType, permPos) && Permissions.ViewPermission(tokenType, permPos)) {hasPermission = true;}                       
                        break;
                }
            }

            return hasPermission;
        } 
    }
}
