namespace BaseLibS.Graph
{
    public class Font2
    {
        public Font2(string name, float size, FontStyle2 style)
        {
            Name = name;
            Size = size;
            Style = style;
        }

        public string Name { get; }

        /// <summary>
        /// In points.
        /// </summary>
        public float Size { get; }

        public FontStyle2 Style { get; }

        /// <summary>
        /// Line spacing in pixels at 96 dpi (about 1.15 times the size).
        /// </summary>
        public float Height => Size * 96f / 72f * 1.15f;
    }
}
