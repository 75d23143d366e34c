namespace BaseLibS.Graph
{
    public enum DashStyle2
    {
        Solid
    }
}
