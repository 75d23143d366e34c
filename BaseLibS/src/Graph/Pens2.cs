namespace BaseLibS.Graph
{
    public static class Pens2
    {
        public static Pen2 Black => new Pen2(Color2.Black);
        public static Pen2 White => new Pen2(Color2.White);
    }
}
