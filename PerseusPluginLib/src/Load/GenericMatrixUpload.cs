/*
 * Loads a matrix from a text file chosen in the parameters. PerseusUtils.ReadMatrix parses it,
 * assigning columns as the "Columns" parameter says.
 */
using System.IO;
using System.Linq;
using BaseLibS.Graph;
using BaseLibS.Param;
using PerseusApi.Document;
using PerseusApi.Generic;
using PerseusApi.Matrix;
using PerseusApi.Utils;
using PerseusLibS;

namespace PerseusPluginLib.Load
{
    /// <summary>
    /// Loads a matrix from a tab-separated (or comma-separated) text file: the file, then which
    /// columns are main, numerical, categorical, text and multi-numerical.
    /// </summary>
    public class GenericMatrixUpload : IMatrixUpload
    {
        public string Name => "Generic matrix upload";
        public string Description => "Load a matrix from a tab-separated text file whose first row holds the column names.";
        public bool HasButton => true;
        public Bitmap2 DisplayImage => null;
        public bool IsActive => true;
        public float DisplayRank => 0;
        public string Url => "";
        public int NumSupplTables => 0;
        public int NumDocuments => 0;

        public int GetMaxThreads(Parameters parameters) => 1;

        public Parameters GetParameters(ref string errString)
        {
            return new Parameters(new FileParam("File") { Filter = "Text files (*.txt;*.tsv;*.csv)|*.txt;*.tsv;*.csv" },
                new PerseusPasteMatrixParam("Columns", ""));
        }

        public void LoadData(IMatrixData mdata, Parameters param, ref IMatrixData[] supplTables,
            ref IDocumentData[] documents, ProcessInfo processInfo)
        {
            string file = param.GetParam<string>("File").Value;
            // Only the first line decides the separator: a comma if PerseusConstants.GuessCsv
            // accepts it, else a tab. An empty file is tested as an empty string rather than null.
            char separator = PerseusConstants.GuessCsv(File.ReadLines(file).FirstOrDefault() ?? "") ? ',' : '\t';
            // The file is opened a second time for the full read; the using block closes the
            // reader even if parsing throws.
            using (StreamReader reader = new StreamReader(file))
            {
                PerseusUtils.ReadMatrix(mdata, reader, param.GetParam<string[]>("Columns").Value, separator);
            }
            // For example, "results.txt" names the matrix "results", while Origin keeps the path
            // as given.
            mdata.Name = Path.GetFileNameWithoutExtension(file);
            mdata.Origin = file;
        }
    }
}
