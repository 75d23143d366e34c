namespace PluginNetwork.Properties {
    /// <summary>
    ///   A strongly-typed resource class for the images of the plug-ins (Resources.resx).
    /// </summary>
    internal class Resources {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("PluginNetwork.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Drawing.Bitmap hook => (global::System.Drawing.Bitmap)ResourceManager.GetObject("hook");

        internal static global::System.Drawing.Bitmap kinase_substrate_icon => (global::System.Drawing.Bitmap)ResourceManager.GetObject("kinase_substrate_icon");
    }
}
