/*
 * Marks a method with a permission requirement made of an operation kind, a token type and a
 * position, the same three values User.HasPermission takes; AllowMultiple lets one method carry
 * several requirements.
 */
using System;
using GalraNo.iFX.Core;
using GalraNo.iFX.PermissionSets;

namespace RenvoVo.Server.Security
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class PermissionAttribute : Attribute
    {
        public PermissionType Type { get; set; }
        public PermissionTokenType TokenType { get; set; }
        public PermPos PermPos { get; set; }

        public PermissionAttribute(PermissionType type, PermissionTokenType tokenType, PermPos permPos)
        {
            Type = type;
            TokenType = tokenType;
            PermPos = permPos;
        }
    }
}
