using System;
using System.Linq;
using System.Text;

namespace GalraNo.iFX.PermissionSets
{
    /// <summary>
    /// A user's permissions: the permission strings of the user's security groups, in order (see
    /// PermissionTokenType for what each string holds). Each character of a string is the rights at that
    /// position as a base-32 digit ('0'-'9', 'A'-'V', either case) whose bits are View 1, Add 2, Update 4,
    /// Delete 8 and Print 16: '0' grants nothing, 'V' everything. A position past the end of its string, a
    /// missing string or any other character grants nothing.
    /// </summary>
    public class PermissionSet
    {
        private const int View = 1, Add = 2, Update = 4, Delete = 8, Print = 16;

        private const string Digits = "0123456789ABCDEFGHIJKLMNOPQRSTUV";

        private string[] permissions;

        public PermissionSet(string[] permissions)
        {
            this.permissions = (permissions ?? new string[0]).Select(p => p ?? string.Empty).ToArray();
        }

        /// <summary>The permission strings, in order.</summary>
        public string[] GetPermissions()
        {
            return (string[])permissions.Clone();
        }

        /// <summary>
        /// Adds another group's rights to the string at index tokenType + recordOffset: the rights at each
        /// position become the union of both.
        /// </summary>
        public void MergePermissionString(long recordOffset, PermissionTokenType tokenType, string permissionString)
        {
            long index = (long)tokenType + recordOffset;
            if (index < 0)
            {
                throw new ArgumentOutOfRangeException("recordOffset");
            }
            if (index >= permissions.Length)
            {
                Array.Resize(ref permissions, (int)index + 1);
                for (int i = 0; i < permissions.Length; i++)
                {
                    permissions[i] = permissions[i] ?? string.Empty;
                }
            }
            var current = permissions[index];
            var other = permissionString ?? string.Empty;
            var merged = new StringBuilder();
            for (int position = 0; position < Math.Max(current.Length, other.Length); position++)
            {
                merged.Append(Digits[Rights(current, position) | Rights(other, position)]);
            }
            permissions[index] = merged.ToString();
        }

        public bool ViewPermission(PermissionTokenType tokenType, long permPos) { return Has(tokenType, permPos, View); }

        public bool AddPermission(PermissionTokenType tokenType, long permPos) { return Has(tokenType, permPos, Add); }

        public bool UpdatePermission(PermissionTokenType tokenType, long permPos) { return Has(tokenType, permPos, Update); }

        public bool DeletePermission(PermissionTokenType tokenType, long permPos) { return Has(tokenType, permPos, Delete); }

        public bool PrintPermission(PermissionTokenType tokenType, long permPos) { return Has(tokenType, permPos, Print); }

        /// <summary>True when the operation string grants any right at the operation's index.</summary>
        public bool OperationAllowed(long index)
        {
            return index >= 0 && Rights(String(PermissionTokenType.Operation), index) != 0;
        }

        private bool Has(PermissionTokenType tokenType, long permPos, int right)
        {
            return permPos >= 0 && (Rights(String(tokenType), permPos) & right) == right;
        }

        private string String(PermissionTokenType tokenType)
        {
            int index = (int)tokenType;
            return index < permissions.Length ? permissions[index] : string.Empty;
        }

        private static int Rights(string permissionString, long position)
        {
            if (position >= permissionString.Length)
            {
                return 0;
            }
            int rights = Digits.IndexOf(char.ToUpperInvariant(permissionString[(int)position]));
            return rights < 0 ? 0 : rights;
        }
    }
}
