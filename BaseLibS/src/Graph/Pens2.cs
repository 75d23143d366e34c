namespace BaseLibS.Graph
{
    public static class Pens2
    {
        public static Pen2 LightGray => new Pen2(Color2.LightGray);
    }
}
