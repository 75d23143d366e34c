using System.Collections.Generic;

namespace PluginBase.NgsUpload
{
    /// <summary>
    /// The expression matrix being built: counts per gene and file, and the gene annotation, all
    /// in the key order of GeneExpression. "Object" is a transcript for exons, a protein for CDS.
    /// </summary>
    public class NgsGtfUploadResult
    {
        public Dictionary<string, int[]> GeneExpression { get; } = new Dictionary<string, int[]>();
        public string[] GeneNameTable { get; set; }
        public string[][] GeneBiotypeTable { get; set; }
        public string[][] GenePositionChrTable { get; set; }
        public string[][] GenePositionOrientTable { get; set; }
        public double[] GenePositionStartTable { get; set; }
        public double[] GenePositionEndTable { get; set; }
        public double[] MinObjectLengthTable { get; set; }
        public double[] MaxObjectLengthTable { get; set; }
        public double[][] ObjectLengthTable { get; set; }
        public string[] ObjectNamesTable { get; set; }

        /// <summary>
        /// The counts as they are now, one row per gene.
        /// </summary>
        public int[,] ExpressionTable
        {
            get
            {
                int[][] rows = new List<int[]>(GeneExpression.Values).ToArray();
                int[,] table = new int[rows.Length, rows.Length == 0 ? 0 : rows[0].Length];
                for (int i = 0; i < rows.Length; i++)
                {
                    for (int j = 0; j < rows[i].Length; j++)
                    {
                        table[i, j] = rows[i][j];
                    }
                }
                return table;
            }
        }
    }
}
