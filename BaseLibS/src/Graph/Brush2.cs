using System;

namespace BaseLibS.Graph
{
    [Serializable]
    public class Brush2
    {
        public Brush2(Color2 color)
        {
            Color = color;
        }

        public Color2 Color { get; }
    }
}
