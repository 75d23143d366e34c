/*
 * Resolves a stepped range to its start, count and step, rounding the count up so that a partial
 * last step still counts.
 */
namespace PluginNetwork.Lib.NdArray.Slice
{
    /// <summary>
    /// The indices start, start + step, ... below stop (step > 0).
    /// </summary>
    public class Slice : ISlice
    {
        private readonly int start;
        private readonly int stop;
        private readonly int step;

        public Slice(int start, int stop, int step)
        {
            this.start = start;
            this.stop = stop;
            this.step = step;
        }

        /// <summary>
        /// For example, start 1, stop 8 and step 3 give (8−1+2)/3 = 3: the indices 1, 4 and 7.
        /// </summary>
        public (int start, int count, int step) Resolve(int extent) => (start, (stop - start + step - 1) / step, step);
    }
}
