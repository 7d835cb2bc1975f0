namespace GalraNo.iFX.PermissionSets
{
    /// <summary>
    /// The right asked for at a permission position. The parts name the same five rights in several ways
    /// (Read for View, Create or Write for Add, ...): those names are aliases of the right they check. All asks
    /// for every right.
    /// </summary>
    public enum PermissionType
    {
        All = 0,

        View = 1,
        V = View,
        Read = View,
        Feature = View,
        Credentials = View,
        Application = View,
        InteractiveSingleEntity = View,
        Module = View,
        Secure = View,
        Enterprise = View,
        Tablet = View,

        Add = 2,
        A = Add,
        Create = Add,
        Write = Add,
        Token = Add,

        Update = 3,
        U = Update,
        Change = Update,

        Delete = 4,
        D = Delete,

        Print = 5,
        Send = Print
    }
}
