using Resource = GalraNo.Contract.ProviderApprovalQueue.Resource;

namespace GalraNo.Engine.Tablet.ProviderApprovalQueue
{
    /// <summary>
    /// The lab priority and order labels the engine shows, read from the queue contract's resources.
    /// </summary>
    internal static class ProviderApprovalQueue
    {
        public static string Order { get { return Resource.Order; } }

        public static string Abnormal { get { return Resource.Abnormal; } }

        public static string High { get { return Resource.High; } }

        public static string Low { get { return Resource.Low; } }

        public static string VeryHigh { get { return Resource.VeryHigh; } }
    }
}
