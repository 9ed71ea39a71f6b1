namespace WelsaRix.FaxServer.Properties
{
    /// <summary>
    /// Strings of Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("WelsaRix.FaxServer.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static string str_BostonServiceKey
        {
            get { return ResourceManager.GetString("str_BostonServiceKey"); }
        }

        internal static string str_XmlConfiguration
        {
            get { return ResourceManager.GetString("str_XmlConfiguration"); }
        }
    }
}
