namespace PluginBase2.Properties {
    /// <summary>
    ///   A strongly-typed resource class for the images of the plug-ins (Resources.resx).
    /// </summary>
    internal class Resources {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("PluginBase2.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Drawing.Bitmap ballsButton_Image => (global::System.Drawing.Bitmap)ResourceManager.GetObject("ballsButton_Image");

        internal static global::System.Drawing.Bitmap pca => (global::System.Drawing.Bitmap)ResourceManager.GetObject("pca");
    }
}
