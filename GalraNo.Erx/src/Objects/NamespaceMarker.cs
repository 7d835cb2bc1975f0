namespace GalraNo.Erx.Objects
{
    /// <summary>
    /// The SCRIPT 8.1E message classes of the eRx engine import this namespace but use none of its
    /// types; this keeps the namespace present for them.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}

namespace GalraNo.Engine.Erx.Constants
{
    /// <summary>Likewise imported, and not used, by the SCRIPT 8.1E message classes.</summary>
    internal static class NamespaceMarker
    {
    }
}
