using System;

namespace BaseLibS.Graph
{
    [Serializable]
    public class Pen2
    {
        public Pen2(Color2 color, float width = 1)
        {
            Color = color;
            Width = width;
        }

        public Color2 Color { get; }
        public float Width { get; }
        public DashStyle2 DashStyle { get; set; }
    }
}
