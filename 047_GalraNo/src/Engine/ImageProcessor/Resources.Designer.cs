namespace GalraNo.Engine.ImageProcessor
{
    using System.Resources;

    /// <summary>
    /// The imaging toolkit's licence values, read from Resources.resx. The values are not in the
    /// sources and none is made: each entry holds null.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new ResourceManager("GalraNo.Engine.ImageProcessor.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static string SolutionName => ResourceManager.GetString("SolutionName");
        internal static string Key1 => ResourceManager.GetString("Key1");
        internal static string Key2 => ResourceManager.GetString("Key2");
        internal static string Key3 => ResourceManager.GetString("Key3");
        internal static string Key4 => ResourceManager.GetString("Key4");
        internal static string OEMLicenseKey => ResourceManager.GetString("OEMLicenseKey");
    }
}
