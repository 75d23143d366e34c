namespace PluginNetwork.Lib.NdArray.Slice
{
    /// <summary>
    /// Selects elements along one axis.
    /// </summary>
    public interface ISlice
    {
        /// <summary>
        /// The first index, the number of elements and the step, for an axis of the given extent.
        /// </summary>
        (int start, int count, int step) Resolve(int extent);
    }
}
