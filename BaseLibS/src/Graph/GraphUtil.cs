namespace BaseLibS.Graph
{
    /// <summary>
    /// Drawing helpers that need no Windows Forms.
    /// </summary>
    public static class GraphUtil
    {
        private static readonly Color2[] predefinedColors =
        {
            Color2.FromArgb(0, 0, 255), Color2.FromArgb(255, 0, 0), Color2.FromArgb(0, 160, 0),
            Color2.FromArgb(255, 165, 0), Color2.FromArgb(160, 32, 240), Color2.FromArgb(0, 180, 180),
            Color2.FromArgb(255, 0, 255), Color2.FromArgb(139, 69, 19), Color2.FromArgb(128, 128, 0),
            Color2.FromArgb(0, 0, 128)
        };

        /// <summary>
        /// The i-th colour of a fixed palette, which repeats after its last colour.
        /// </summary>
        public static Color2 GetPredefinedColor(int i) => predefinedColors[i % predefinedColors.Length];
    }
}
