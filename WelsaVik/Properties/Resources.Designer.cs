namespace WelsaVik.Properties
{
    /// <summary>
    /// Strongly typed access to the library's resources.
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("WelsaVik.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        /// <summary>
        /// The XSD that content5.xml of an image file is validated against.
        /// </summary>
        internal static string content_xsd
        {
            get { return ResourceManager.GetString("content_xsd"); }
        }
    }
}
