/*
 * Checks how PermissionSet reads rights from its permission strings. A digit's value is a sum of
 * rights, for example '3' = View 1 + Add 2, which has Add but not Update. Positions past a
 * string's end, token types without a string, negative positions and characters that are not
 * digits all grant nothing. Merging combines rights per position and grows the string array as
 * needed.
 */
using GalraNo.iFX.PermissionSets;
using Xunit;

namespace GalraNo.Tests.Framework
{
    /// <summary>Rights are base-32 digits (View 1, Add 2, Update 4, Delete 8, Print 16) at each position.</summary>
    public class PermissionSetTests
    {
        [Fact]
        public void RightsAreGrantedOnlyWhereTheirBitIsSet()
        {
            // At EMR position 2 the digit is '3', so Add (2) is set and Update (4) is not. The
            // third string "01" holds the operations, which gives operation 1 but not operation 0.
            var set = new PermissionSet(new[] { "0V3", "", "01" });

            Assert.True(set.DeletePermission(PermissionTokenType.Search, (long)PermPos.FindPerson));
            Assert.True(set.AddPermission(PermissionTokenType.EMR, 2));
            Assert.False(set.UpdatePermission(PermissionTokenType.EMR, 2));
            Assert.True(set.OperationAllowed(1));
            Assert.False(set.OperationAllowed(0));
        }

        [Fact]
        public void UnknownPositionsAndStringsGrantNothing()
        {
            // A single string "VV" gives only the first token type any rights, and only at
            // positions 0 and 1.
            var set = new PermissionSet(new[] { "VV" });

            Assert.False(set.ViewPermission(PermissionTokenType.Search, 5));
            Assert.False(set.ViewPermission(PermissionTokenType.Dam, 0));
            Assert.False(set.ViewPermission(PermissionTokenType.Search, -1));
            // "?" is not a base-32 digit, so it grants no rights.
            Assert.False(new PermissionSet(new[] { "?" }).ViewPermission(PermissionTokenType.Search, 0));
        }

        [Fact]
        public void MergeUnitesTheRightsOfEachPosition()
        {
            var set = new PermissionSet(new[] { "10" });

            // Merging "023" into "10" combines the digits position by position. '1' with '0' gives
            // 1, '0' with '2' gives 2, and the missing third digit with '3' gives 3, so the result
            // is "123".
            set.MergePermissionString(0, PermissionTokenType.Search, "023");
            set.MergePermissionString(1, PermissionTokenType.Update, "8");

            // The second merge grows the array to six strings. The "8" is in the sixth slot and
            // the slots in between are empty.
            Assert.Equal(new[] { "123", "", "", "", "", "8" }, set.GetPermissions());
        }
    }
}
