/*
 * Kinds of data object that InternalData.DataType2 reports for each class.
 */
namespace PerseusLibS.Data
{
    public enum DataType2
    {
        Matrix, Network, Sequence, Document, Visualization, Node
    }
}
