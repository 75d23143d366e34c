using System;

namespace BaseLibS.Num.Cluster
{
    /// <summary>
    /// One merge of a tree. A child value c &gt;= 0 is the item c; a negative value -1-k is the
    /// node k of the same array. Children always come before their parent in the array.
    /// </summary>
    [Serializable]
    public class HierarchicalClusterNode
    {
        public int left;
        public int right;
        public double distance;

        public HierarchicalClusterNode(int left, int right, double distance)
        {
            this.left = left;
            this.right = right;
            this.distance = distance;
        }
    }
}
