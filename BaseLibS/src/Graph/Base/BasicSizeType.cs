namespace BaseLibS.Graph.Base
{
    public enum BasicSizeType
    {
        /// <summary>
        /// A fixed size in pixels.
        /// </summary>
        Sized,

        /// <summary>
        /// A share of what the fixed sizes leave, in proportion to the other relative sizes.
        /// </summary>
        Relative
    }
}
