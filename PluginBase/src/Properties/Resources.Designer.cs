namespace PluginBase.Properties {
    /// <summary>
    ///   A strongly-typed resource class for the images of the plug-ins (Resources.resx).
    /// </summary>
    internal class Resources {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("PluginBase.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Drawing.Bitmap bicluster => (global::System.Drawing.Bitmap)ResourceManager.GetObject("bicluster");

        internal static global::System.Drawing.Bitmap boldButton_Image => (global::System.Drawing.Bitmap)ResourceManager.GetObject("boldButton_Image");

        internal static global::System.Drawing.Bitmap boxPlot => (global::System.Drawing.Bitmap)ResourceManager.GetObject("boxPlot");

        internal static global::System.Drawing.Bitmap calculate => (global::System.Drawing.Bitmap)ResourceManager.GetObject("calculate");

        internal static global::System.Drawing.Bitmap colorzc => (global::System.Drawing.Bitmap)ResourceManager.GetObject("colorzc");

        internal static global::System.Drawing.Bitmap columnCountButton => (global::System.Drawing.Bitmap)ResourceManager.GetObject("columnCountButton");

        internal static global::System.Drawing.Bitmap deleteButton => (global::System.Drawing.Bitmap)ResourceManager.GetObject("deleteButton");

        internal static global::System.Drawing.Bitmap editPointButton => (global::System.Drawing.Bitmap)ResourceManager.GetObject("editPointButton");

        internal static global::System.Drawing.Bitmap equal => (global::System.Drawing.Bitmap)ResourceManager.GetObject("equal");

        internal static global::System.Drawing.Bitmap exportSelection => (global::System.Drawing.Bitmap)ResourceManager.GetObject("exportSelection");

        internal static global::System.Drawing.Bitmap exportToMatrixButton => (global::System.Drawing.Bitmap)ResourceManager.GetObject("exportToMatrixButton");

        internal static global::System.Drawing.Bitmap fitHeightButton => (global::System.Drawing.Bitmap)ResourceManager.GetObject("fitHeightButton");

        internal static global::System.Drawing.Bitmap fitWidthButton => (global::System.Drawing.Bitmap)ResourceManager.GetObject("fitWidthButton");

        internal static global::System.Drawing.Bitmap genomeButton_Image => (global::System.Drawing.Bitmap)ResourceManager.GetObject("genomeButton_Image");

        internal static global::System.Drawing.Bitmap histogram_Image => (global::System.Drawing.Bitmap)ResourceManager.GetObject("histogram_Image");

        internal static global::System.Drawing.Bitmap kmeans => (global::System.Drawing.Bitmap)ResourceManager.GetObject("kmeans");

        internal static global::System.Drawing.Bitmap label => (global::System.Drawing.Bitmap)ResourceManager.GetObject("label");

        internal static global::System.Drawing.Bitmap logButton_Image => (global::System.Drawing.Bitmap)ResourceManager.GetObject("logButton_Image");

        internal static global::System.Drawing.Bitmap multipleColors => (global::System.Drawing.Bitmap)ResourceManager.GetObject("multipleColors");

        internal static global::System.Drawing.Bitmap newEquationButton => (global::System.Drawing.Bitmap)ResourceManager.GetObject("newEquationButton");

        internal static global::System.Drawing.Bitmap p1 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("p1");

        internal static global::System.Drawing.Bitmap pdf_icon_small => (global::System.Drawing.Bitmap)ResourceManager.GetObject("pdf_icon_small");

        internal static global::System.Drawing.Bitmap propertiesButton_Image => (global::System.Drawing.Bitmap)ResourceManager.GetObject("propertiesButton_Image");

        internal static global::System.Drawing.Bitmap relayoutButton_Image => (global::System.Drawing.Bitmap)ResourceManager.GetObject("relayoutButton_Image");

        internal static global::System.Drawing.Bitmap rowClustersButton => (global::System.Drawing.Bitmap)ResourceManager.GetObject("rowClustersButton");

        internal static global::System.Drawing.Bitmap school_of_fish => (global::System.Drawing.Bitmap)ResourceManager.GetObject("school_of_fish");

        internal static global::System.Drawing.Bitmap size => (global::System.Drawing.Bitmap)ResourceManager.GetObject("size");

        internal static global::System.Drawing.Bitmap trendline_Image => (global::System.Drawing.Bitmap)ResourceManager.GetObject("trendline_Image");

        internal static global::System.Drawing.Bitmap type => (global::System.Drawing.Bitmap)ResourceManager.GetObject("type");

        internal static global::System.Drawing.Bitmap volcano => (global::System.Drawing.Bitmap)ResourceManager.GetObject("volcano");

        internal static global::System.Drawing.Bitmap zoomInButton => (global::System.Drawing.Bitmap)ResourceManager.GetObject("zoomInButton");

        internal static global::System.Drawing.Bitmap zoomOutButton => (global::System.Drawing.Bitmap)ResourceManager.GetObject("zoomOutButton");
    }
}
