namespace GalraNo.Contract.Erx.Beans
{
    /// <summary>
    /// The SCRIPT 4.20 message classes of the eRx engine import this namespace but use none of its
    /// types (their beans live beside them); this keeps the namespace present for them.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}
