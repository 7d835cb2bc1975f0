namespace GalraNo.iFX.PermissionSets
{
    /// <summary>
    /// Which permission string of a permission set a check reads: the value is the string's index. The first
    /// four strings of a group are its search tokens (0 the per-position rights, 1 the document access matrix,
    /// 2 the operations), the rest its update tokens from 4 on. The parts' other names are aliases.
    /// </summary>
    public enum PermissionTokenType
    {
        Search = 0,
        Zero = Search,
        Any = Search,
        All = Search,
        None = Search,
        Global = Search,
        Position = Search,
        Permissions = Search,
        EMR = Search,
        E = Search,
        ModuleFunctional = Search,
        EditMode = Search,
        Weak = Search,
        Allergy = Search,
        Clinical = Search,
        ClinicalTasking = Search,

        /// <summary>Document access matrix: one position per document type.</summary>
        Dam = 1,
        Document = Dam,
        Custom = Dam,
        Patient = Dam,
        Queue = Dam,

        /// <summary>Operations (see PermissionSet.OperationAllowed).</summary>
        Operation = 2,

        Update = 4
    }
}
