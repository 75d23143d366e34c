using System;

namespace BaseLibS.Graph
{
    /// <summary>
    /// A platform-neutral ARGB colour with value equality.
    /// </summary>
    [Serializable]
    public partial struct Color2 : IEquatable<Color2>
    {
        private readonly uint argb;

        private Color2(uint argb)
        {
            this.argb = argb;
        }

        public byte A => (byte)(argb >> 24);
        public byte R => (byte)(argb >> 16);
        public byte G => (byte)(argb >> 8);
        public byte B => (byte)argb;

        public int ToArgb() => (int)argb;

        public static Color2 FromArgb(int argb) => new Color2((uint)argb);

        public static Color2 FromArgb(int r, int g, int b) => FromArgb(255, r, g, b);

        public static Color2 FromArgb(int a, int r, int g, int b) =>
            new Color2((uint)((a & 255) << 24 | (r & 255) << 16 | (g & 255) << 8 | (b & 255)));

        public static Color2 Black => FromArgb(0, 0, 0);
        public static Color2 White => FromArgb(255, 255, 255);
        public static Color2 Gray => FromArgb(128, 128, 128);
        public static Color2 Red => FromArgb(255, 0, 0);
        public static Color2 Orange => FromArgb(255, 165, 0);
        public static Color2 Blue => FromArgb(0, 0, 255);
        public static Color2 LightBlue => FromArgb(173, 216, 230);

        public bool Equals(Color2 other) => argb == other.argb;
        public override bool Equals(object obj) => obj is Color2 c && Equals(c);
        public override int GetHashCode() => (int)argb;
        public static bool operator ==(Color2 a, Color2 b) => a.Equals(b);
        public static bool operator !=(Color2 a, Color2 b) => !a.Equals(b);
    }
}
