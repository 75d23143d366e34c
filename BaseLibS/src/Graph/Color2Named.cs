namespace BaseLibS.Graph
{
    public partial struct Color2
    {
        public static Color2 DarkGray => FromArgb(169, 169, 169);
        public static Color2 DarkOrange => FromArgb(255, 140, 0);
        public static Color2 Yellow => FromArgb(255, 255, 0);
        public static Color2 Cyan => FromArgb(0, 255, 255);
    }
}
