namespace PluginNetwork.Lib.NdArray.Slice
{
    /// <summary>
    /// The whole axis.
    /// </summary>
    public class Everything : ISlice
    {
        public (int start, int count, int step) Resolve(int extent) => (0, extent, 1);
    }
}
