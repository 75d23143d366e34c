using System;

namespace BaseLibS.Num.Vector
{
    /// <summary>
    /// A read-only row or column of numbers; an array of doubles converts to it.
    /// </summary>
    [Serializable]
    public class BaseVector
    {
        private readonly double[] values;

        public BaseVector(double[] values)
        {
            this.values = values;
        }

        public double this[int i] => values[i];

        public static implicit operator BaseVector(double[] values) => new BaseVector(values);
    }
}
