namespace PerseusPluginLib.Utils
{
    /// <summary>
    /// The labels of the points of a plot, taken from one of several label columns.
    /// </summary>
    public interface INameInfo
    {
        int NameColumnIndex { get; set; }

        /// <summary>
        /// One label per point from the label column <see cref="NameColumnIndex"/>.
        /// </summary>
        string[] GetRowNames();
    }
}
