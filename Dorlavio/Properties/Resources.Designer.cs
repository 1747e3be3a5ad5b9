namespace Dorlavio.Properties
{
    /// <summary>
    /// Strongly typed access to the program's resources (Resources.resx).
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("Dorlavio.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        private static global::System.Drawing.Bitmap Image(string name)
        {
            return (global::System.Drawing.Bitmap)ResourceManager.GetObject(name);
        }

        internal static global::System.Drawing.Bitmap Connected_64 { get { return Image("Connected_64"); } }
        internal static global::System.Drawing.Bitmap Disconnected_64 { get { return Image("Disconnected_64"); } }
        internal static global::System.Drawing.Bitmap Dorlavio_Logo_1_Negative_RGB_ { get { return Image("Dorlavio_Logo_1_Negative_RGB_"); } }
        internal static global::System.Drawing.Bitmap warning_yellow { get { return Image("warning_yellow"); } }
        internal static global::System.Drawing.Bitmap Stop_Sign_64 { get { return Image("Stop_Sign_64"); } }
        internal static global::System.Drawing.Bitmap System_Task_64 { get { return Image("System_Task_64"); } }
        internal static global::System.Drawing.Bitmap ChangeWidth { get { return Image("ChangeWidth"); } }
        internal static global::System.Drawing.Bitmap Scroll { get { return Image("Scroll"); } }
        internal static global::System.Drawing.Bitmap Play_64 { get { return Image("Play_64"); } }
        internal static global::System.Drawing.Bitmap Sleep_Mode_64 { get { return Image("Sleep_Mode_64"); } }

        /// <summary>The image file's name, also the pattern it is searched by.</summary>
        internal static string ImageFileName { get { return ResourceManager.GetString("ImageFileName"); } }
        internal static string ImageUpdateUrl { get { return ResourceManager.GetString("ImageUpdateUrl"); } }
        internal static string ImageVersionUrl { get { return ResourceManager.GetString("ImageVersionUrl"); } }
        internal static string UserProfileFileUrl { get { return ResourceManager.GetString("UserProfileFileUrl"); } }
        internal static string ManualFileUrl { get { return ResourceManager.GetString("ManualFileUrl"); } }
    }
}
