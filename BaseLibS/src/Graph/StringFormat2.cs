namespace BaseLibS.Graph
{
    public class StringFormat2
    {
        /// <summary>
        /// Vertical text runs top to bottom, turned by 90 degrees.
        /// </summary>
        public StringFormat2(bool vertical)
        {
            Vertical = vertical;
        }

        public bool Vertical { get; }
    }
}
