/*
 * Holds the output of a principal component analysis and turns it into tables for the viewer
 * control. The constructor stores the component matrices, variance shares, component order and row
 * means. It then builds two virtual point tables, each filled on demand by a row callback: one row
 * per matrix row for the loadings, and one row per matrix column for the projections. Column
 * positions are looked up by name once, while the tables are built, and kept in index fields so
 * the callbacks can write cells by position. A third, ordinary table lists the enrichment hits,
 * and CreateUiElement hands the whole object to PcaControl.
 */
using System;
using BaseLibS.Graph;
using BaseLibS.Num;
using BaseLibS.Symbol;
using BaseLibS.Table;
using BaseLibS.Util;
using PerseusApi.Generic;
using PerseusApi.Matrix;

namespace PluginBase2.Pca {
    [Serializable]
    public class PcaResult : IAnalysisResult {
        /// <summary>
        /// As built by PrincipalComponentAnalysis.AnalyzeData, loadings has one row per matrix row
        /// and projections one row per matrix column, with components along the columns of both;
        /// projections are already scaled by the singular values.
        /// </summary>
        internal readonly double[,] loadings, projections;
        /// <summary>
        /// Each component's share of the total variance in percent, so the entries sum to 100.
        /// </summary>
        internal readonly double[] w;
        /// <summary>
        /// Per-row means that were subtracted before the decomposition, kept so the centring can be
        /// undone or reported.
        /// </summary>
        internal readonly double[] means;
        /// <summary>
        /// Component indices ordered by falling singular value, with the smallest one dropped.
        /// </summary>
        internal readonly int[] order;
        internal readonly IMatrixData mdata;
        internal readonly VirtualDataTable2 loadingsTable;
        internal readonly VirtualDataTable2 projectionsTable;
        /// <summary>
        /// Not readonly, unlike the other tables, so it can be replaced after construction.
        /// </summary>
        internal DataTable2 correlationTable;

        /// <summary>
        /// Set by InitLoadingsPointsTable; GetRowDataLoadings writes through these positions, so
        /// the table must be built before any row is requested.
        /// </summary>
        internal int loadingsColorIndex, loadingsTypeIndex, loadingsSizeIndex, loadingsShowLabelIndex;
        internal int loadingsType3DIndex, loadingsSize3DIndex;
        internal int[] loadingsCatColIndices, loadingsNumColIndices, loadingsStringColIndices;

        /// <summary>
        /// Same role as the loadings index fields, but set by InitProjectionsPointsTable and used
        /// by GetRowDataProjections.
        /// </summary>
        internal int projectionsNameIndex, projectionsColorIndex, projectionsTypeIndex, projectionsSizeIndex, projectionsShowLabelIndex;
        internal int projectionsType3DIndex, projectionsSize3DIndex;
        internal int[] projectionsCatColIndices, projectionsNumColIndices, projectionsStringColIndices;

        /// <summary>
        /// Each table is built first, which fills its index fields, and only then gets its row
        /// callback, since the callback writes through those fields.
        /// </summary>
        public PcaResult(double[,] loadings, double[] w, double[,] projections, int[] order, IMatrixData mdata,
            CorrelationResult correlationResult, double[] means) {
            this.loadings = loadings;
            this.w = w;
            this.projections = projections;
            this.order = order;
            this.mdata = mdata;
            this.means = means;
            loadingsTable = InitLoadingsPointsTable();
            loadingsTable.GetRowData = GetRowDataLoadings;
            loadingsTable.FillPersistentData();
            projectionsTable = InitProjectionsPointsTable();
            projectionsTable.GetRowData = GetRowDataProjections;
            projectionsTable.FillPersistentData();
            correlationTable = InitEnrichmentTable(correlationResult);
        }

        /// <summary>
        /// Copies every hit in the CorrelationResult into one row, so the table has exactly r.Count
        /// rows and is empty when nothing passed the cutoff.
        /// </summary>
        private static DataTable2 InitEnrichmentTable(CorrelationResult r) {
            DataTable2 table = new DataTable2("FileTable", "");
            table.AddColumn("Component", 70, ColumnType.Integer);
            table.AddColumn("Type", 70, ColumnType.String);
            table.AddColumn("Name", 250, ColumnType.String);
            table.AddColumn("P value", 70, ColumnType.Double);
            table.AddColumn("Difference", 70, ColumnType.Double);
            table.AddColumn("Size", 40, ColumnType.Integer);
            table.AddColumn("Benj. Hoch. FDR", 70, ColumnType.Double);
            for (int i = 0; i < r.Count; i++) {
                DataRow2 row = table.NewRow();
                // The stored component is the 0-based position in the tested component list, so
                // the first ranked component shows as 1.
                row["Component"] = r.GetComponentAt(i) + 1;
                row["Type"] = r.GetTypeAt(i);
                row["Name"] = r.GetNameAt(i);
                // Rounds to five significant digits for display only; the values in
                // CorrelationResult keep full precision.
                row["P value"] = NumUtils.RoundSignificantDigits(r.GetPvalueAt(i), 5);
                row["Difference"] = NumUtils.RoundSignificantDigits(r.GetDistanceAt(i), 5);
                row["Size"] = r.GetSizeAt(i);
                row["Benj. Hoch. FDR"] = NumUtils.RoundSignificantDigits(r.GetBhAt(i), 5);
                table.AddRow(row);
            }

            return table;
        }

        private VirtualDataTable2 InitLoadingsPointsTable() {
            // Virtual table: only the row count is fixed here, and the cells of each row come from
            // GetRowDataLoadings when the table asks for them.
            VirtualDataTable2 p = new VirtualDataTable2("Table", "", mdata.RowCount);
            foreach (string s in mdata.StringColumnNames) {
                p.AddColumn(s, 70, ColumnType.String);
            }

            p.AddColumn("Symbol color", 60, ColumnType.Color, "", true);
            p.AddColumn("Symbol type", 60, ColumnType.Integer, "",
                (IGraphics g1, bool selected, object o, int width, int x1, int y1) => {
                    SymbolType symType = SymbolType.allSymbols[(int) o];
                    if (selected) {
                        symType.Draw(13, x1 + 9, y1 + 11, g1, Pens2.White, Brushes2.White);
                    } else {
                        symType.Draw(13, x1 + 9, y1 + 11, g1, Pens2.Black, Brushes2.Black);
                    }
                }, true);
            p.AddColumn("Symbol size", 60, ColumnType.Integer, "", true);
            p.AddColumn("Show label", 50, ColumnType.String, "", true);
            p.AddColumn("3D symbol type", 60, ColumnType.Integer, "", true);
            p.AddColumn("3D symbol size", 60, ColumnType.Integer, "", true);

            foreach (string s in mdata.CategoryColumnNames) {
                p.AddColumn(s, 70, ColumnType.String);
            }

            foreach (string s1 in mdata.NumericColumnNames) {
                p.AddColumn(s1, 70, ColumnType.Double);
            }

            // Looked up by name after all columns exist, so the positions stay correct whatever
            // the number of string columns placed before them.
            loadingsColorIndex = p.GetColumnIndex("Symbol color");
            loadingsTypeIndex = p.GetColumnIndex("Symbol type");
            loadingsSizeIndex = p.GetColumnIndex("Symbol size");
            loadingsShowLabelIndex = p.GetColumnIndex("Show label");
            loadingsType3DIndex = p.GetColumnIndex("3D symbol type");
            loadingsSize3DIndex = p.GetColumnIndex("3D symbol size");

            // One entry per annotation column, in the same order as the mdata name lists, so index
            // i here matches column i in mdata.
            loadingsStringColIndices = new int[mdata.StringColumnNames.Count];
            for (int i = 0; i < loadingsStringColIndices.Length; i++) {
                loadingsStringColIndices[i] = p.GetColumnIndex(mdata.StringColumnNames[i]);
            }

            loadingsCatColIndices = new int[mdata.CategoryColumnNames.Count];
            for (int i = 0; i < loadingsCatColIndices.Length; i++) {
                loadingsCatColIndices[i] = p.GetColumnIndex(mdata.CategoryColumnNames[i]);
            }

            loadingsNumColIndices = new int[mdata.NumericColumnNames.Count];
            for (int i = 0; i < loadingsNumColIndices.Length; i++) {
                loadingsNumColIndices[i] = p.GetColumnIndex(mdata.NumericColumnNames[i]);
            }

            return p;
        }


        /// <summary>
        /// Builds row rowInd for the loadings table: the style columns get fixed defaults and the
        /// remaining columns copy that matrix row's annotations.
        /// </summary>
        public object[] GetRowDataLoadings(int rowInd) {
            DataRow2 row = loadingsTable.NewRow();
            row[loadingsColorIndex] = Color2.DarkGray;
            row[loadingsTypeIndex] = 1;
            row[loadingsSizeIndex] = 6;
            row[loadingsShowLabelIndex] = "";
            row[loadingsType3DIndex] = 0;
            row[loadingsSize3DIndex] = 10;
            for (int i = 0; i < mdata.CategoryColumnCount; i++) {
                // A row can carry several categories; they are joined with ";" into one string
                // cell.
                row[loadingsCatColIndices[i]] = StringUtils.Concat(";", mdata.GetCategoryColumnEntryAt(i, rowInd));
            }

            for (int i = 0; i < mdata.StringColumnCount; i++) {
                row[loadingsStringColIndices[i]] = mdata.StringColumns[i][rowInd];
            }

            for (int i = 0; i < mdata.NumericColumnCount; i++) {
                row[loadingsNumColIndices[i]] = mdata.NumericColumns[i][rowInd];
            }

            return row.ItemArray;
        }

        private VirtualDataTable2 InitProjectionsPointsTable() {
            // Rows here are the matrix columns, so rowInd in GetRowDataProjections is a column
            // index of mdata.
            VirtualDataTable2 p = new VirtualDataTable2("Table", "", mdata.ColumnCount);
            p.AddColumn("Name", 70, ColumnType.String, "", true);
            p.AddColumn("Symbol color", 60, ColumnType.Color, "", true);
            p.AddColumn("Symbol type", 60, ColumnType.Integer, "",
                (IGraphics g1, bool selected, object o, int width, int x1, int y1) => {
                    SymbolType symType = SymbolType.allSymbols[(int) o];
                    if (selected) {
                        symType.Draw(13, x1 + 9, y1 + 11, g1, Pens2.White, Brushes2.White);
                    } else {
                        symType.Draw(13, x1 + 9, y1 + 11, g1, Pens2.Black, Brushes2.Black);
                    }
                }, true);
            p.AddColumn("Symbol size", 60, ColumnType.Integer, "", true);
            p.AddColumn("Show label", 50, ColumnType.String, "", true);
            p.AddColumn("3D symbol type", 60, ColumnType.Integer, "", true);
            p.AddColumn("3D symbol size", 60, ColumnType.Integer, "", true);

            foreach (string s in mdata.CategoryRowNames) {
                // Row annotations become the projection table's columns; category rows are typed
                // Category here, while the loadings table stores category columns as String.
                p.AddColumn(s, 70, ColumnType.Category);
            }

            foreach (string s1 in mdata.NumericRowNames) {
                p.AddColumn(s1, 70, ColumnType.Double);
            }

            foreach (string s in mdata.StringRowNames) {
                p.AddColumn(s, 70, ColumnType.String);
            }

            projectionsNameIndex = p.GetColumnIndex("Name");
            projectionsColorIndex = p.GetColumnIndex("Symbol color");
            projectionsTypeIndex = p.GetColumnIndex("Symbol type");
            projectionsSizeIndex = p.GetColumnIndex("Symbol size");
            projectionsShowLabelIndex = p.GetColumnIndex("Show label");
            projectionsType3DIndex = p.GetColumnIndex("3D symbol type");
            projectionsSize3DIndex = p.GetColumnIndex("3D symbol size");

            projectionsStringColIndices = new int[mdata.StringRowNames.Count];
            for (int i = 0; i < projectionsStringColIndices.Length; i++) {
                projectionsStringColIndices[i] = p.GetColumnIndex(mdata.StringRowNames[i]);
            }

            projectionsCatColIndices = new int[mdata.CategoryRowNames.Count];
            for (int i = 0; i < projectionsCatColIndices.Length; i++) {
                projectionsCatColIndices[i] = p.GetColumnIndex(mdata.CategoryRowNames[i]);
            }

            projectionsNumColIndices = new int[mdata.NumericRowNames.Count];
            for (int i = 0; i < projectionsNumColIndices.Length; i++) {
                projectionsNumColIndices[i] = p.GetColumnIndex(mdata.NumericRowNames[i]);
            }

            return p;
        }

        /// <summary>
        /// Mirrors GetRowDataLoadings, but reads the row-annotation arrays at position rowInd and
        /// labels each row with the matrix column's name.
        /// </summary>
        public object[] GetRowDataProjections(int rowInd) {
            DataRow2 row = projectionsTable.NewRow();
            row[projectionsNameIndex] = mdata.ColumnNames[rowInd];
            row[projectionsColorIndex] = Color2.DarkGray;
            row[projectionsTypeIndex] = 1;
            row[projectionsSizeIndex] = 6;
            row[projectionsShowLabelIndex] = "";
            row[projectionsType3DIndex] = 0;
            row[projectionsSize3DIndex] = 10;
            for (int i = 0; i < mdata.CategoryRowCount; i++) {
                row[projectionsCatColIndices[i]] = StringUtils.Concat(";", mdata.GetCategoryRowEntryAt(i, rowInd));
            }

            for (int i = 0; i < mdata.StringRowCount; i++) {
                row[projectionsStringColIndices[i]] = mdata.StringRows[i][rowInd];
            }

            for (int i = 0; i < mdata.NumericRowCount; i++) {
                row[projectionsNumColIndices[i]] = mdata.NumericRows[i][rowInd];
            }

            return row.ItemArray;
        }

        /// <summary>
        /// The control gets this result and the newMatrix callback, through which it can pass new
        /// data back.
        /// </summary>
        public object CreateUiElement(Action<string> updateStatusLabel, Action<IData> newMatrix) {
            return new PcaControl(this, newMatrix);
        }

        public string Heading {
            get { return "PCA"; }
        }
    }
}
