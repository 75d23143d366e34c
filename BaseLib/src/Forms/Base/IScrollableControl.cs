namespace BaseLib.Forms.Base
{
    /// <summary>
    /// A control that draws more than it shows: its total drawable size and the repaint of its
    /// overview.
    /// </summary>
    public interface IScrollableControl
    {
        /// <summary>
        /// Total width of what the control draws, in pixels.
        /// </summary>
        int Width1 { get; }

        /// <summary>
        /// Total height of what the control draws, in pixels.
        /// </summary>
        int Height1 { get; }

        /// <summary>
        /// Takes up a changed total size and repaints.
        /// </summary>
        void InvalidateOverview();
    }
}
