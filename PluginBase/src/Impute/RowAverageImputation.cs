/*
 * Fills, row by row, the chosen columns' missing, infinite or already imputed cells with the mean
 * or median of that row's remaining usable values in those columns, and flags them imputed. The
 * first row without any usable value stops the run with an error, leaving earlier rows changed.
 */
using BaseLibS.Graph;
using BaseLibS.Num;
using BaseLibS.Param;
using PerseusApi.Document;
using PerseusApi.Generic;
using PerseusApi.Matrix;
using PerseusPluginLib.Utils;
using System;
using System.Collections.Generic;
using Utils;

namespace PluginBase.Impute
{
    public class RowAverageImputation : IMatrixProcessing
    {
        public bool HasButton { get { return false; } }
        public Bitmap2 DisplayImage { get { return null; } }
        public string Description
        {
            get
            {
                return "Replaces all missing values in the selected main columns with the row mean or median over these selected columns.";
            }
        }

        public string HelpOutput
        {
            get
            {
                return "Same matrix but with missing values replaced.";
            }
        }

        public string[] HelpSupplTables
        {
            get { return new string[0]; }
        }

        public int NumSupplTables
        {
            get { return 0; }
        }

        public string Name
        {
            get { return "Row average imputation"; }
        }

        public string Heading
        {
            get { return "Imputation"; }
        }

        public bool IsActive { get { return !BuildType.publicVersion; } }
        public float DisplayRank
        {
            get { return 1.5f; }
        }

        public string[] HelpDocuments
        {
            get { return new string[0]; }
        }

        public int NumDocuments
        {
            get { return 0; }
        }

        public string Url
        {
            get { return "http://bridazo.org/doku.php?id=perseus:internal:activities:MatrixProcessing:Imputation:RowAverageImputation"; }
        }

        public int GetMaxThreads(Parameters parameters)
        {
            return 1;
        }

        public void ProcessData(IMatrixData mdata, Parameters param, ref IMatrixData[] supplTables, 
            ref IDocumentData[] documents, ProcessInfo processInfo)
        {
            int[] colInds = param.GetParam<int[]>("Columns").Value;
            // Type index 0 is Mean and 1 is Median, following the order of the choice's values.
            bool median = param.GetParam<int>("Type").Value==1;
            for (int row = 0; row < mdata.RowCount; row++)
            {
                var vals = new List<double>();
                foreach (var col in colInds)
                {
                    // Previously imputed values are excluded, so the average rests only on
                    // measured values.
                    if (mdata.IsImputed[row, col])
                        continue;
                    var val = mdata.Values.Get(row, col);
                    if (double.IsNaN(val) || double.IsInfinity(val))
                        continue;
                    vals.Add(val);
                }
                // The whole run ends here, not only this row.
                if (vals.Count==0)
                {
                    processInfo.ErrString = "Matrix contains empty rows";
                    return;
                }
                // Values 1, NaN, 3 and 8 give a mean of 4 or a median of 3, stored as float.
                float avg = (float)(median?ArrayUtils.Median(vals):ArrayUtils.Mean(vals));
                foreach (var col in colInds)
                {
                    var val = mdata.Values.Get(row, col);
                    // This is the negation of the collection test, so exactly the cells skipped
                    // above are overwritten.
                    if (!mdata.IsImputed[row, col] && !double.IsNaN(val) && !double.IsInfinity(val))
                        continue;
                    mdata.Values.Set(row, col, avg);
                    mdata.IsImputed[row, col] = true;
                }
            }
        }


        /// <summary>
        /// Defaults to all main columns.
        /// </summary>
        public Parameters GetParameters(IMatrixData mdata, ref string errorString)
        {
            return new Parameters(new Parameter[]
            {
                new MultiChoiceParam("Columns", ArrayUtils.ConsecutiveInts(mdata.ColumnCount)) { Values = mdata.ColumnNames },
                new SingleChoiceParam("Type") { Values = new []{"Mean", "Median" } },
            });
        }
    }
}
