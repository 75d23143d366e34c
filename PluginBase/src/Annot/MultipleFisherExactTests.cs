/*
 * Runs Fisher exact tests between the terms of one chosen categorical column and the terms of each
 * selected annotation column, as a Perseus matrix processing step. GetParameters builds the dialog
 * and ProcessData reads it. ExtractFromBackground keeps only rows in the chosen background or
 * foreground and recodes their selection values. The two CalcEnrichments overloads then optionally
 * merge rows that share an identifier and test every term pair. The counts, enrichment factor, p
 * value and Benjamini-Hochberg value of each passing pair go into a TermPairEnrichmentResult,
 * which is sorted and written over the input matrix by CreateMatrixData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BaseLibS.Num;
using BaseLibS.Num.Test;
using BaseLibS.Param;
using PerseusApi.Document;
using PerseusApi.Generic;
using PerseusApi.Matrix;
using PerseusPluginLib.Utils;

namespace PluginBase.Annot {
    public class MultipleFisherExactTests : IMatrixProcessing {
        /// <summary>
        /// Selection value given to foreground rows when the foreground is collapsed, so all of
        /// them share the single term '+'.
        /// </summary>
        private static readonly string[] SigValue = {"+"};
        /// <summary>
        /// Selection value given to background rows: an empty term list, so such rows belong to no
        /// selection term but still stay among the rows that are tested.
        /// </summary>
        private static readonly string[] NonSigValue = new string[0];

        public int GetMaxThreads(Parameters parameters) {
            return 1;
        }

        /// <summary>
        /// The 'Values' choice carries its own Background, Foreground and collapse sub-parameters
        /// for each categorical column. The sub-parameter sets are built in column index order, so
        /// the sub-dialog shown always lists the values of whichever column is picked.
        /// </summary>
        public Parameters GetParameters(IMatrixData mdata, ref string errorString) {
            var pColumns = new MultiChoiceParam("Columns") {
                Values = mdata.CategoryColumnNames,
                Help = "Pairs of columns used for the analysis. Different terms are ignored and combined " +
                       "into 'non-empty' and 'empty'."
            };
            const string backgroundHelp = "Select how the background should be determined. " +
                                          "To use the entire matrix as background select '<None>'.";
            var pBackground = new SingleChoiceWithSubParams("Values") {
                Values = mdata.CategoryColumnNames,
                Help = backgroundHelp,
                SubParams = Enumerable.Range(0, mdata.CategoryColumnCount)
                    .Select(i => new[] {"<None>"}.Concat(mdata.GetCategoryColumnValuesAt(i)))
                    .Select(values => {
                        // Materialised once because the sequence feeds both lists and the
                        // foreground's length.
                        var allValues = values.ToArray();
                        // Background selects '<None>', index 0, by default. Foreground lists the
                        // values without '<None>' and preselects all of them; its indices refer to
                        // that shorter list.
                        var backgroundParam = new MultiChoiceParam("Background", new[] {0}) {
                            Values = allValues,
                            Help = backgroundHelp
                        };
                        // With background left at '<None>' and every value preselected here, rows
                        // with no value become background and rows with any value become
                        // foreground.
                        var foregroundParam = new MultiChoiceParam("Foreground",
                            Enumerable.Range(0, allValues.Length - 1).ToArray()) {
                            Values = allValues.Skip(1).ToArray(),
                            Help = "Select how the foreground should be determined, usually '+' or 'Significant'."
                        };
                        var pCollapse =
                            new BoolParam("Collapse foreground to single category", true) {
                                Help = "If checked will treat values as binary, i.e. either in 'Background' or " +
                                       "'Foreground'."
                            };
                        return new Parameters(backgroundParam, foregroundParam, pCollapse);
                    }).ToArray()
            };
            var pCategories = new MultiChoiceParam("Annotations") {
                Values = mdata.CategoryColumnNames,
                Help = "These columns are checked for association between the occurence of terms."
            };
            // Index 1, the Benjamini-Hochberg choice, is the default; ProcessData tests the chosen
            // index against 1.
            var pTruncation = new SingleChoiceParam("Use for truncation", 1) {
                Values = new[] {"P value", "Benjamini-Hochberg FDR"},
                Help = "Choose here whether the truncation should be based on the p values or if the " +
                       "Benjamini Hochberg correction for multiple hypothesis testing should be applied."
            };
            // Compared with <=, so a result exactly equal to the threshold is still reported.
            var pThreshold = new DoubleParam("Threshold value", 0.02) {
                Help = "Terms with a test result below this value are reported as significant. Depending " +
                       "on the choice made above this threshold value is applied to the p value or to the " +
                       "Benjamini Hochberg."
            };
            // Index 0 is '<None>', so ProcessData subtracts one from a chosen index to reach the
            // text column.
            var pNumerator = new SingleChoiceParam("Relative enrichment") {
                Values = new[] {"<None>"}.Concat(mdata.StringColumnNames).ToArray(), Help =
                    "All rows having the same identifier will be counted as one entity in the Fisher exact test. " +
                    "The main application is for posttranslational modification sites. Then one should select here peotein or gene " +
                    "identifiers. This will make sure that multiple sites from the same protein (or gene) are counted only once " +
                    "for the enrichment analysis."
            };

            return new Parameters(pColumns, pBackground, pCategories, pTruncation, pThreshold, pNumerator);
        }

        /// <summary>
        /// Order matters here: rows are filtered first, identifier groups are built from the
        /// filtered rows, and only then are rows merged and tested. The input matrix is cleared
        /// only after all results exist, because the tests read its columns.
        /// </summary>
        public void ProcessData(IMatrixData mdata, Parameters param, ref IMatrixData[] supplTables,
            ref IDocumentData[] documents, ProcessInfo processInfo) {
            var pValues = param.GetParamWithSubParams<int>("Values");
            var sub = pValues.GetSubParameters();
            var values = mdata.GetCategoryColumnValuesAt(pValues.Value);
            // '<None>' is prepended again so the stored background indices pick the same entries
            // as in the dialog. Choosing '<None>' makes rows with an empty cell part of the
            // background.
            var background = new[] {"<None>"}.Concat(values).ToArray().SubArray(sub.GetParam<int[]>("Background").Value);
            var foreground = values.SubArray(sub.GetParam<int[]>("Foreground").Value);
            var annotInds = param.GetParam<int[]>("Annotations").Value;
            var annotations = annotInds.Select(mdata.GetCategoryColumnAt).ToList();
            // The identifier column rides along as one more annotation, so that it is filtered to
            // the same rows; it then gives the groups of rows that count once.
            var idCol = param.GetParam<int>("Relative enrichment").Value;
            if (idCol > 0) {
                // Each identifier becomes a one-element term list, giving it the shape of a
                // categorical column so ExtractFromBackground filters it with the others.
                annotations.Add(mdata.StringColumns[idCol - 1].Select(id => new[] {id}).ToArray());
            }
            // Returns the filtered annotations, with the identifier column last when present, and
            // the recoded selection column.
            var (annots, newCat) = ExtractFromBackground(annotations.ToArray(), mdata.GetCategoryColumnAt(pValues.Value),
                background, foreground, sub.GetParam<bool>("Collapse foreground to single category").Value);
            // Groups positions of the filtered rows by identifier, in order of first appearance;
            // for example, filtered identifiers A, B, A give groups [0,2] and [1]. Reading id[0]
            // relies on each identifier row holding exactly one entry, as built above.
            var collapse = idCol > 0 ? annots.Last().Select((id, i) => (id[0], i)).GroupBy(t => t.Item1)
                .Select(g => g.Select(t => t.Item2).ToArray()).ToArray() : null;
            var result = new TermPairEnrichmentResult();
            // Take(annotInds.Length) leaves out the trailing identifier column so it is never
            // tested itself.
            CalcEnrichments(mdata.CategoryColumnNames[pValues.Value], newCat, mdata.CategoryColumnNames.SubArray(annotInds),
                annots.Take(annotInds.Length), param.GetParam<double>("Threshold value").Value,
                param.GetParam<int>("Use for truncation").Value == 1, collapse, result);
            result.Sort();
            // The input matrix is emptied and reused as the output table; no supplementary tables
            // or documents are produced.
            mdata.Clear();
            CreateMatrixData(mdata, result);
        }

        private static (string, int, int)[] PairedColumns(IMatrixData mdata) {
            (string, int)[] ColumnsWithSuffix(string suffix) => mdata.CategoryColumnNames.Select(
                (col, i) => (col.ToLower(), i)).Where(tup => tup.Item1.EndsWith(suffix)).Select(
                    tup => (tup.Item1.Substring(0, tup.Item1.LastIndexOf(suffix)), tup.Item2)).ToArray();
            var sigCols = ColumnsWithSuffix("significant");
            var backCols = ColumnsWithSuffix("background");

            var commonCols = sigCols.Join(backCols, sigCol => sigCol.Item1, backCol => backCol.Item1,
                (sigCol, backCol) => (sigCol.Item1, sigCol.Item2, backCol.Item2)).ToArray();
            return commonCols;
        }

        /// <summary>
        /// Walks the rows once and keeps a row in all annotation columns alike only if it hits the
        /// background or the foreground, so every returned column has the same length and row
        /// order. Background wins when a row meets both lists, and an empty cell counts as
        /// '&lt;None&gt;' for the background test only. Example: with background {'&lt;None&gt;'},
        /// foreground {'up'} and collapse on, rows [], ['up'] and ['other'] become [] and ['+'],
        /// and the third row is dropped. Without collapse, a foreground row keeps all its values,
        /// including unselected ones.
        /// </summary>
        private static (string[][][], string[][]) ExtractFromBackground(
            string[][][] annotations,
            string[][] column,
            string[] backgroundValues,
            string[] foregroundValues,
            bool collapseForeground) {
            var newCat = new List<string[]>();
            var newAnnots = annotations.Select(_ => new List<string[]>()).ToArray();
            for (var i = 0; i < column.Length; i++) {
                var val = column[i];
                var inBackground = val.DefaultIfEmpty("<None>").Intersect(backgroundValues).Any();
                var inForeground = val.Intersect(foregroundValues).Any();
                if (inBackground) {
                    val = NonSigValue;
                } else if (inForeground) {
                    if (collapseForeground) val = SigValue;
                } else {
                    // Remove from all lists
                    continue;
                }

                newCat.Add(val);
                for (var j = 0; j < annotations.Length; j++) {
                    var newAnnot = newAnnots[j];
                    newAnnot.Add(annotations[j][i]);
                }
            }

            return (newAnnots.Select(list => list.ToArray()).ToArray(), newCat.ToArray());
        }

        /// <summary>
        /// When groups are given, the selection column is collapsed once with
        /// PerseusPluginUtils.CollapseCatCol and reused. Each tested annotation is collapsed with
        /// the same groups, so both sides stay aligned. Zip pairs each annotation with its name and
        /// stops at the shorter sequence.
        /// </summary>
        private static void CalcEnrichments(string name, IList<string[]> catCol, string[] annotationNames,
            IEnumerable<string[][]> annotations, double threshold, bool benjaminiHochberg, int[][] collapse, TermPairEnrichmentResult result) {
            if (collapse != null) {
                catCol = PerseusPluginUtils.CollapseCatCol(catCol.ToArray(), collapse);
            }
            foreach (var (annot, catName) in annotations.Zip(annotationNames, (annot, catName) => (annot, catName))) {
                var currAnnot = annot;
                if (collapse != null) {
                    currAnnot = PerseusPluginUtils.CollapseCatCol(annot, collapse);
                }

                CalcEnrichments(name, catCol, catName, currAnnot, threshold, benjaminiHochberg, result);
            }
        }

        /// <summary>
        /// Builds a table with no main columns: each row is one reported term pair. Its column and
        /// term names go into four categorical columns and its statistics into seven numeric
        /// columns. The name and description lists are matched to the data lists by position, so
        /// their order must stay in step. Quality and IsImputed get the same zero-width shape as
        /// the values.
        /// </summary>
        private static void CreateMatrixData(IMatrixData matrixData, TermPairEnrichmentResult result) {
            var resultSize = result.Count;
            var categoricalAnnotationRows = new string[resultSize][];
            var categoricalAnnotationRowNames = new string[resultSize][];
            var categoricalAnnotationRows2 = new string[resultSize][];
            var categoricalAnnotationRowNames2 = new string[resultSize][];
            var totalSize = new double[resultSize];
            var categorySize = new double[resultSize];
            var clusterSize = new double[resultSize];
            var intersectionSize = new double[resultSize];
            var enrichmentFactor = new double[resultSize];
            var pvals = new double[resultSize];
            var bh = new double[resultSize];
            var values = new double[resultSize, 0];
            for (var i = 0; i < resultSize; i++) {
                categoricalAnnotationRows[i] = new[] {result.GetType1At(i)};
                categoricalAnnotationRowNames[i] = new[] { result.GetName1At(i) };
                categoricalAnnotationRows2[i] = new[] { result.GetType2At(i) };
                categoricalAnnotationRowNames2[i] = new[] { result.GetName2At(i) };
                // P value, enrichment factor and Benjamini-Hochberg value are rounded to five
                // significant digits; the counts are copied unchanged.
                pvals[i] = NumUtils.RoundSignificantDigits(result.GetPvalueAt(i), 5);
                enrichmentFactor[i] = NumUtils.RoundSignificantDigits(result.GetEnrichmentFactorAt(i), 5);
                clusterSize[i] = result.GetClusterSizeAt(i);
                categorySize[i] = result.GetCategorySizeAt(i);
                totalSize[i] = result.GetTotalSizeAt(i);
                intersectionSize[i] = result.GetIntersectionAt(i);
                bh[i] = NumUtils.RoundSignificantDigits(result.GetBhAt(i), 5);
            }

            var matrix = new List<double[]> {
                totalSize, categorySize, clusterSize, intersectionSize, enrichmentFactor, pvals, bh
            };
            var matrixRows = new List<string>(new[] {
                "Total size", "Selection size", "Category size", "Intersection size", "Enrichment factor",
                "P value", "Benj. Hoch. FDR"
            });
            var matrixRowsDescrip = new List<string>(new[] {
                "Total number of items used as a basis for the enrichment test.",
                "Number of items in the selection.",
                "Number of items in the current category.",
                "Intersection: Number of items that are in the current category as well as in the selection.",
                "Enrichment factor = ((Intersection size)*(Total size))/((Selection size)*(Category size)); Values < 1 " +
                "indicate depletion.",
                "P value resulting from the Fisher exact test.",
                "Benjamini Hochberg false discovery rate."
            });

            var catRows = new List<string[][]>
                {categoricalAnnotationRows, categoricalAnnotationRowNames, categoricalAnnotationRows2, categoricalAnnotationRowNames2 };
            var catRowsRows = new List<string>(new[] { "Selection column", "Selection value", "Category column", "Category value"});
            var catRowsRowsDescrip = new List<string>(new[] {
                "Column that indicates which items are taken as 'selected' for the fisher exact test",
                "Value in the 'selection' column",
                "Categorical column tested against the 'selection'", 
                "Term from this categorical column."});

            matrixData.Name = "Fisher";
            matrixData.ColumnNames = new List<string>();
            matrixData.ColumnDescriptions = new List<string>();
            matrixData.Values.Set(values);
            matrixData.Quality.Set(new double[values.GetLength(0), values.GetLength(1)]);
            matrixData.IsImputed.Set(new bool[values.GetLength(0), values.GetLength(1)]);
            matrixData.SetAnnotationColumns(new List<string>(), new List<string>(), new List<string[]>(), catRowsRows,
                catRowsRowsDescrip, catRows,
                matrixRows, matrixRowsDescrip, matrix, new List<string>(), new List<string>(), new List<double[][]>());
        }

        public bool HasButton => true;
        public BaseLibS.Graph.Bitmap2 DisplayImage => BaseLib.Graphic.GraphUtils.ToBitmap2(global::PluginBase.Properties.Resources.school_of_fish);

        public string Name => "Multiple Fisher exact tests";

        public string Heading => "Annot. columns";

        public bool IsActive => !Utils.BuildType.publicVersion;

        public float DisplayRank => 0;

        public string[] HelpSupplTables => new string[0];

        public int NumSupplTables => 0;

        public string[] HelpDocuments => new string[0];

        public int NumDocuments => 0;

        public string Url => "";

        public string Description => "This is a test used to determine if there are non-random associations" +
                                     " between a categorical column and all terms in the other categorical columns. " +
                                     "Note that significantly enriched as well as depleted terms will be reported. " +
                                     "Depleted terms will have an enrichemnt factor < 1.";

        public string HelpOutput => "A new table is generated in which each row corresponds to a term in a " +
                                    "categorical column that is significantly associated with a term in the " +
                                    "selected categorical column.";
        
        /// <summary>
        /// Collects the distinct terms over all rows and sorts them with the default comparison
        /// that the later Array.BinarySearch calls also use. The empty term is removed so blank
        /// entries never become a tested term.
        /// </summary>
        private static string[] GetAllTerms(IEnumerable<string[]> annot) {
            var allTerms = new HashSet<string>();
            foreach (var cats in annot) {
                allTerms.UnionWith(cats);
            }

            var allTermsArr = allTerms.ToArray();
            Array.Sort(allTermsArr);
            allTermsArr = ArrayUtils.Remove(allTermsArr, "");
            return allTermsArr;
        }

        /// <summary>
        /// Tests every term of the first column against every term of the second, size1*size2 tests
        /// in all, over rows given in the same order in both lists. Benjamini-Hochberg values are
        /// computed over all these tests before the threshold filter keeps the passing pairs.
        /// </summary>
        private static void CalcEnrichments(string categoryName1, IList<string[]> annot1,
            string categoryName2, IList<string[]> annot2, double threshold,
            bool benjaminiHochberg, TermPairEnrichmentResult result) {
            // Sorting the term arrays in place is what makes the binary searches below valid; the
            // caller's arrays end up reordered.
            foreach (var cat in annot1) {
                Array.Sort(cat);
            }

            foreach (var cat in annot2) {
                Array.Sort(cat);
            }

            var terms1 = GetAllTerms(annot1);
            var size1 = terms1.Length;
            var terms2 = GetAllTerms(annot2);
            var size2 = terms2.Length;
            var resultSize = size1*size2;
            var names = new string[resultSize];
            var pvals = new double[resultSize];
            var enrichmentFactor = new double[resultSize];
            var clusterSize = new int[resultSize];
            var categorySize = new int[resultSize];
            var totalSize = new int[resultSize];
            var intersection = new int[resultSize];
            var n = 0;

            // annot1Bool[i][j] is true when row j carries term i; the same layout is built for the
            // second column.
            var annot1Bool = new bool[size1][];
            for (var i = 0; i < size1; i++) {
                annot1Bool[i] = new bool[annot1.Count];
                for (var j = 0; j < annot1.Count; j++) {
                    annot1Bool[i][j] = Array.BinarySearch(annot1[j], terms1[i]) >= 0;
                }
            }

            var annot2Bool = new bool[size2][];
            for (var i = 0; i < size2; i++) {
                annot2Bool[i] = new bool[annot2.Count];
                for (var j = 0; j < annot2.Count; j++) {
                    annot2Bool[i][j] = Array.BinarySearch(annot2[j], terms2[i]) >= 0;
                }
            }

            for (var i = 0; i < size1; i++) {
                for (var j = 0; j < size2; j++) {
                    FisherExactTest.CalcContingency(annot1Bool[i], annot2Bool[j], out var cl, out var cl1, out var cl2,
                        out var cl1Cl2);
                    // From these sums, cl counts rows in both terms and is stored as the
                    // intersection. cl+cl1 is stored as the cluster size, cl+cl2 as the category
                    // size, and all four together as the total.
                    clusterSize[n] = cl + cl1;
                    totalSize[n] = cl + cl1 + cl2 + cl1Cl2;
                    categorySize[n] = cl + cl2;
                    intersection[n] = cl;
                    // Equals cl*total/((cl+cl2)*(cl+cl1)); for example, cl=5, cl1=15, cl2=10 and
                    // cl1Cl2=70 give 5*100/(15*20) ≈ 1.67, while values below 1 mean depletion.
                    // The double cast means a zero denominator yields NaN or infinity instead of
                    // an exception.
                    enrichmentFactor[n] = ((double) cl/(cl + cl2))/((cl + cl1))*(cl + cl1 + cl2 + cl1Cl2);
                    pvals[n] = FisherExactTest.Test(cl, cl1, cl2, cl1Cl2);
                    // The pair name puts the first column's term before the second's, joined by
                    // ';'.
                    names[n] = terms1[i] + ";" + terms2[j];
                    n++;
                }
            }

            var bh = new double[resultSize];
            // inds lists test positions by ascending p value, which the loop below walks from the
            // largest rank down.
            var inds = ArrayUtils.Order(pvals);
            var min = 1.0;
            for (var i = resultSize - 1; i >= 0; i--) {
                // Benjamini-Hochberg value: the p value at rank i+1 (1-based, ascending) times the
                // number of tests, capped at 1. Example: 20 tests, third smallest p = 0.003 gives
                // 0.003*20/3 = 0.02. The running minimum from the largest rank down makes values
                // rise with rank, so equal p values get equal values.
                min = Math.Min(min, pvals[inds[i]]*resultSize/(1.0 + i));
                bh[inds[i]] = min;
            }

            // Keeps the positions of passing pairs in their original term-pair order; a flag
            // chooses whether the Benjamini-Hochberg value or the raw p value is compared.
            var list = new List<int>();
            for (var i = 0; i < resultSize; i++) {
                if (benjaminiHochberg) {
                    if (bh[i] <= threshold) {
                        list.Add(i);
                    }
                } else {
                    if (pvals[i] <= threshold) {
                        list.Add(i);
                    }
                }
            }
            // Every parallel array is cut with the same index list, so position k still describes
            // one pair throughout.
            var inds2 = list.ToArray();
            pvals = ArrayUtils.SubArray(pvals, inds2);
            enrichmentFactor = ArrayUtils.SubArray(enrichmentFactor, inds2);
            clusterSize = ArrayUtils.SubArray(clusterSize, inds2);
            totalSize = ArrayUtils.SubArray(totalSize, inds2);
            categorySize = ArrayUtils.SubArray(categorySize, inds2);
            intersection = ArrayUtils.SubArray(intersection, inds2);
            bh = ArrayUtils.SubArray(bh, inds2);
            names = ArrayUtils.SubArray(names, inds2);
            // Called once per annotation column, even when no pair passed, in which case all the
            // arrays are empty.
            result.Add(categoryName1, categoryName2, names, pvals, enrichmentFactor, clusterSize, totalSize,
                intersection, categorySize, bh);
        }
    }
}
