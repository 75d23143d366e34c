/*
 * Maps each handled DataType2 value to a matching control, returned as DataControlBase so callers
 * can pass it data through SetData.
 */
using System;

using PerseusLib.Forms;
using PerseusLibS.Data;

namespace PerseusLib {
    public static class DataControlFactory {
        /// <summary>
        /// Each call constructs a new control and caches nothing.
        /// </summary>
        public static DataControlBase Create(DataType2 dataType) {
            switch (dataType) {
                case DataType2.Document:
                    return new DocumentControl();
                case DataType2.Matrix:
                    return new MatrixControl();
                case DataType2.Network:
                    return new NetworkControl();
                case DataType2.Sequence:
                    return new SequenceControl();
                case DataType2.Visualization:
                    return new VisualizationControl();
                default:
                    // Any other value, including an integer cast to DataType2 that names no
                    // member, throws with the method, enum type and value in the message.
                    throw new NotImplementedException(string.Format("{0} not implemented for {1}: {2}", nameof (Create), nameof (DataType2), dataType));
            }
        }
    }
}
