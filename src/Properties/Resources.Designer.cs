namespace ObleNex.IQPhoenix.Properties
{
    using System.Resources;

    /// <summary>
    /// Strongly typed access to the strings in Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("ObleNex.IQPhoenix.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static string FolderAll { get { return ResourceManager.GetString("FolderAll"); } }

        internal static string FolderLocal { get { return ResourceManager.GetString("FolderLocal"); } }

        internal static string FolderGlobal { get { return ResourceManager.GetString("FolderGlobal"); } }

        internal static string FolderNew { get { return ResourceManager.GetString("FolderNew"); } }

        internal static string FolderMissing { get { return ResourceManager.GetString("FolderMissing"); } }

        internal static string FolderError { get { return ResourceManager.GetString("FolderError"); } }

        internal static string FolderGroups { get { return ResourceManager.GetString("FolderGroups"); } }

        internal static string NewGroup { get { return ResourceManager.GetString("NewGroup"); } }
    }
}
