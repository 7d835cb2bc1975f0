namespace GalraNo.Manager.Mobile.ElectronicContentLib
{
    /// <summary>
    /// The signature texts of the manager's annotations (Resource.resx); declared in the manager's
    /// namespace so they are found before the cache's Resource list item.
    /// </summary>
    internal class Resource
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("GalraNo.Manager.Mobile.ElectronicContentLib.Resource", typeof(Resource).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>Looks up a localized string similar to on behalf of {0}.</summary>
        internal static string OnBehalfOfSignature
        {
            get { return ResourceManager.GetString("OnBehalfOfSignature"); }
        }

        /// <summary>Looks up a localized string similar to Signed by {0}.</summary>
        internal static string ProviderSignature
        {
            get { return ResourceManager.GetString("ProviderSignature"); }
        }
    }
}
