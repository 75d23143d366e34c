namespace BaseLibS.Graph.Axis
{
    /// <summary>
    /// A numeric axis: the whole range of the data (TotalMin to TotalMax), the part shown
    /// (ZoomMin to ZoomMax), its title, colours and the side it stands on. Reverse puts the
    /// maximum at the start of the axis (the top of a left axis).
    /// </summary>
    public class NumericAxisView
    {
        public double TotalMin { get; set; }
        public double TotalMax { get; set; }
        public double ZoomMin { get; set; }
        public double ZoomMax { get; set; }
        public Color2 BackColor { get; set; }
        public Color2 ForeColor { get; set; }
        public string Text { get; set; }
        public AxisPositioning Positioning { get; set; }
        public bool Reverse { get; set; }
    }
}
