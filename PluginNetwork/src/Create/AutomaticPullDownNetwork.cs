/*
 * Builds one pull-down interaction network per bait from an annotated protein matrix.
 * GetParameters builds the settings form: a gene-name column, one of three ways to split samples
 * into bait (case) and control columns, a correlation choice, a permutation count, and S0/FDR
 * thresholds for two classes, A and B. ProcessData reads those settings back through the same name
 * constants and the helper getters. For each case/control split it runs two volcano tests, one
 * with each class's thresholds, and turns each protein's pair of results into class labels. It
 * then hands the labels to PullDownNetwork.CreateNetwork and appends the resulting network to the
 * output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BaseLib.Graphic;
using BaseLibS.Api;
using BaseLibS.Graph;
using BaseLibS.Num.Test;
using BaseLibS.Num.Test.Univariate.TwoSample;
using BaseLibS.Param;
using PerseusApi.Generic;
using PerseusApi.Matrix;
using PerseusApi.Network;
using PerseusPluginLib.Utils;
using PluginNetwork.Properties;
using Utils;
using Utils.Num.Corr;
using Utils.Num.Test.Univariate.TwoSamples;
using static PerseusApi.Generic.ProcessInfo;

namespace PluginNetwork.Create {
    public class AutomaticPullDownNetwork : INetworkFromMatrix {
        /// <summary>
        /// Parameter names are used both when the form is built in GetParameters and when values
        /// are read back, so the two uses must stay identical.
        /// </summary>
        private const string CorrelationFunction = "Correlation function";
        private const string S0ParameterName = "S0";
        private const string PermutationsParameterName = "Number of permutations";
        private const string FdrParameterName = "FDR";

        /// <summary>
        /// Like the constants above, these strings serve as parameter keys in both building and
        /// reading the form.
        /// </summary>
        private static string _geneNameColumn = "Gene name column";
        private static string _sampleGroups = "Sample grouping by bait";
        private static string _negativeControl = "Negative control";
        private static string _grouping = "Grouping";

        public string Name => "Pull-down network";

        public float DisplayRank => 0;

        /// <summary>
        /// The activity is offered only when BuildType.publicVersion is false.
        /// </summary>
        public bool IsActive => !BuildType.publicVersion;

        public bool HasButton => true;

        public Bitmap2 DisplayImage => Resources.hook.ToBitmap2();

        public string Heading => "Basic";

        public string HelpOutput => "";

        public string[] HelpSupplTables => new string[0];

        public int NumSupplTables => 0;

        public string[] HelpDocuments => new string[0];

        public int NumDocuments => 0;

        public string Url => "http://docs.example/doku.php?id=perseus:noedit:activities";

        public string Description => "";

        /// <summary>
        /// Processing is single-threaded regardless of the chosen parameters.
        /// </summary>
        public int GetMaxThreads(Parameters parameters) {
            return 1;
        }

        /// <summary>
        /// GetGroupingParameters returns a deferred LINQ query, so column lookups and out-of-range
        /// category choices are only evaluated as the foreach below enumerates it.
        /// </summary>
        public void ProcessData(IMatrixData inData, INetworkData outData, Parameters param, ref IData[] supplTables, ProcessInfo processInfo) {
            string[] geneColumn = GetGeneColumnParameters(inData, param);
            IEnumerable<(string bait, string condition, (int[] caseColumns, int[] controlColumns))> sampleGrouping = 
                GetGroupingParameters(inData, param);
            (double s0A, double fdrA) = GetTestParameters(param, "Class A");
            (double s0B, double fdrB) = GetTestParameters(param, "Class B");
            // One test setting, a two-sided two-sample t-test, is shared by both classes; only S0
            // and FDR differ between the A and B runs.
            var test = (new TwoSampleTTest(), TestSide.Both);
            int permutations = GetPermutationsParameter(param);

            foreach (var x in sampleGrouping) {
                // Both calls use the same case/control columns and permutation count and differ
                // only in the (S0, FDR) pair, so with the defaults (0.01 for A, 0.05 for B) class
                // A is the stricter cut. Zip stops at the shorter of the two result arrays.
                bool[] aIsInteracting = new VolcanoTest(inData, "", x.Item3, test, (s0A, fdrA), permutations).Significant();
                bool[] bIsInteracting = new VolcanoTest(inData, "", x.Item3, test, (s0B, fdrB), permutations).Significant();
                // Each protein's two flags become an index into InteractionClasses: A alone gives 1, B
                // alone gives 2, both give 3 and neither gives 0, which yields no class labels.
                var interactors = aIsInteracting
                    .Zip(bIsInteracting, (a, b) => InteractionClasses[(a ? 1 : 0) + (b ? 2 : 0)]).ToArray();
                try {
                    // The gene-name column supplies node names, and interactors carries one label
                    // array per protein. The array passed as the fourth argument has one slot per
                    // protein, with every slot left null.
                    INetworkInfo info = PullDownNetwork.CreateNetwork(x.bait, geneColumn, interactors, new string[interactors.Length][], true);
                    outData.AddNetworks(info);
                } catch (Exception e) when (e is PullDownNetwork.DuplicateNodeException || e is PullDownNetwork.BaitNotFoundException) {
                    processInfo.ErrString = e.Message;
                    return;
                }
            }
          
        }

        public static int GetPermutationsParameter(Parameters param) {
            return param.GetParam<int>(PermutationsParameterName).Value;
        }

        public static string[] GetGeneColumnParameters(IMatrixData inData, Parameters param) {
            // The stored value is a position in StringColumnNames, so it indexes StringColumns
            // directly.
            int geneIndex = param.GetParam<int>(_geneNameColumn).Value;
            string[] geneColumn = inData.StringColumns[geneIndex];
            return geneColumn;
        }

        /// <summary>
        /// The index order is fixed by the flag encoding in ProcessData: 0 none, 1 A only, 2 B
        /// only, 3 both. For example, a protein significant only at the class B thresholds gets
        /// index 2 and the label "B".
        /// </summary>
        private static readonly string[][] InteractionClasses = { new string[0], new[] { "A" }, new[] { "B" }, new[] { "A", "B" } };

        /// <summary>
        /// Each yielded tuple is (bait, condition, (case columns, control columns)). The condition
        /// is empty except in the three-row mode. The switch values follow the order of the
        /// "Grouping" choices built in GetParameters.
        /// </summary>
        public static IEnumerable<(string bait, string condition, (int[] caseColumns, int[] controlColumns))> GetGroupingParameters(IMatrixData inData, Parameters param) {
            ParameterWithSubParams<int> groupingParam = param.GetParamWithSubParams<int>(_grouping);
            switch (groupingParam.Value) {
                case 0:
                    Parameters subparams = groupingParam.GetSubParameters();
                    ParameterWithSubParams<int> sampleGroupParam = subparams.GetParamWithSubParams<int>(_sampleGroups);
                    int sampleGroupIndex = sampleGroupParam.Value;
                    string[][] sampleGrouping = inData.GetCategoryRowAt(sampleGroupIndex);
                    // The control choice list for each row is that row's categories followed by
                    // "Complement", so an index equal to the category count means "Complement" was
                    // picked.
                    int negativeControlIndex = sampleGroupParam.GetSubParameters().GetParam<int>(_negativeControl).Value;
                    string[] sampleGroups = inData.GetCategoryRowValuesAt(sampleGroupIndex);
                    // Complement mode: every category becomes a bait and is tested against all
                    // other categories' columns pooled together. For example, with groups X, Y, Z
                    // and bait X, the cases are X's columns and the controls are Y's and Z's
                    // columns flattened into one array.
                    if (negativeControlIndex == sampleGroups.Length)
                        return sampleGroups
                            .Select(bait => {
                                string[] others = sampleGroups.Where(grp => !grp.Equals(bait)).ToArray();
                                int[] caseColumns = PerseusPluginUtils.GetMainColIndices(sampleGrouping, bait);
                                int[] controlColumns = PerseusPluginUtils
                                    .GetMainColIndices(sampleGrouping, others)
                                    .SelectMany(x => x)
                                    .ToArray();
                                return (bait, string.Empty, (caseColumns, controlColumns));
                            });

                    // One category was picked as the shared negative control. It is excluded as a
                    // bait, and each remaining bait is paired with it. For example, with control
                    // Y, the pairs are X versus Y and Z versus Y.
                    string negativeControlGroup = sampleGroups[negativeControlIndex];
                    return sampleGroups.Where(grp => !grp.Equals(negativeControlGroup))
                        .Select(bait => {
                            int[][] mainColIndices = PerseusPluginUtils.GetMainColIndices(sampleGrouping, new[] { bait, negativeControlGroup });
                            int[] caseColumns = mainColIndices[0];
                            int[] controlColumns = mainColIndices[1];
                            return (bait, string.Empty, (caseColumns, controlColumns));
                        });

                case 1:
                    return MakeGroups(groupingParam, inData);
                case 2:
                    return MakeThreeGroups(groupingParam, inData);
            }
            throw new ArgumentException($"Unknown value {groupingParam.Value} for '{_grouping}' parameter");
        }

        /// <summary>
        /// Two-row mode: one row names the bait of each column, and a second row marks which
        /// columns are controls. Each bait's columns are split by that mark.
        /// </summary>
        private static IEnumerable<(string bait, string condition, (int[] caseColumns, int[] controlColumns))> MakeGroups(
            ParameterWithSubParams<int> groupingParam, IMatrixData inData) {
            Parameters subparms = groupingParam.GetSubParameters();
            int baitGroupingIndex = subparms.GetParam<int>("Bait grouping").Value;
            string[][] baitGrouping = inData.GetCategoryRowAt(baitGroupingIndex);
            ParameterWithSubParams<int> controlParam = subparms.GetParamWithSubParams<int>("Control grouping");
            string[][] controlGrouping = inData.GetCategoryRowAt(controlParam.Value);
            int controlChoice = controlParam.GetSubParameters().GetParam<int>(_negativeControl).Value;
            string controlCategory = inData.GetCategoryRowValuesAt(controlParam.Value)[controlChoice];
            string[] categories = inData.GetCategoryRowValuesAt(baitGroupingIndex);

            return categories.Select(bait => {
                int[] baitColumns = PerseusPluginUtils.GetMainColIndices(baitGrouping, bait);
                // Controls are limited to columns inside the current bait's set, and the rest of
                // that set become cases. For example, bait columns {0,1,2,3} with the control
                // category on {0,1,5} give controls {0,1} and cases {2,3}.
                int[] controlColumns = PerseusPluginUtils.GetMainColIndices(controlGrouping, controlCategory)
                    .Intersect(baitColumns).ToArray();
                int[] caseColumns = baitColumns.Except(controlColumns).ToArray();
                return (bait, string.Empty, (caseColumns, controlColumns));
            });
        }

        /// <summary>
        /// Three-row mode applies the two-row bait/control split and then subdivides it by a
        /// condition row. This yields one tuple per bait and condition pair, so each bait appears
        /// once per condition.
        /// </summary>
        private static IEnumerable<(string bait, string condition, (int[] caseColumns, int[] controlColumns))> MakeThreeGroups(
            ParameterWithSubParams<int> groupingParam, IMatrixData inData) {
            Parameters subparms = groupingParam.GetSubParameters();
            int conditionGroupingColumn = subparms.GetParam<int>("Condition grouping").Value;
            string[][] conditionGrouping = inData.GetCategoryRowAt(conditionGroupingColumn);
            string[] conditions = inData.GetCategoryRowValuesAt(conditionGroupingColumn);

            int baitGroupingIndex = subparms.GetParam<int>("Bait grouping").Value;
            string[][] baitGrouping = inData.GetCategoryRowAt(baitGroupingIndex);
            ParameterWithSubParams<int> controlParam = subparms.GetParamWithSubParams<int>("Control grouping");
            string[][] controlGrouping = inData.GetCategoryRowAt(controlParam.Value);
            int controlChoice = controlParam.GetSubParameters().GetParam<int>(_negativeControl).Value;
            string controlCategory = inData.GetCategoryRowValuesAt(controlParam.Value)[controlChoice];
            string[] baits = inData.GetCategoryRowValuesAt(baitGroupingIndex);

            return baits
                .SelectMany(bait => {
                    int[] baitColumns = PerseusPluginUtils.GetMainColIndices(baitGrouping, bait);
                    int[] controlColumns = PerseusPluginUtils.GetMainColIndices(controlGrouping, controlCategory)
                        .Intersect(baitColumns).ToArray();
                    int[] caseColumns = baitColumns.Except(controlColumns).ToArray();
                    // Intersecting with the condition's columns keeps, for each pair, only the
                    // cases and controls measured under that condition. A pair can end up with
                    // empty case or control arrays.
                    return conditions.Select(condition => {
                        int[] conditionColumns = PerseusPluginUtils.GetMainColIndices(conditionGrouping, condition);
                        return (bait,
                            condition,
                            (caseColumns.Intersect(conditionColumns).ToArray(),
                            controlColumns.Intersect(conditionColumns).ToArray()));
                    });
                });
        }

        /// <summary>
        /// The class name must be one of the group headings added at the end of GetParameters
        /// ("Class A" or "Class B"). The group is located by its heading's position among all group
        /// headings.
        /// </summary>
        public static (double s0, double fdr) GetTestParameters(Parameters param, string @class) {
            string[] headings = param.GetAllGroupHeadings();
            Parameters classParams = param.GetSubGroupAt(Array.IndexOf(headings, @class));
            double s0 = classParams.GetParam<double>(S0ParameterName).Value;
            double fdr = classParams.GetParam<double>(FdrParameterName).Value;
            return (s0, fdr);
        }

        /// <summary>
        /// The stored value is a position in CorrelationFormula.allNames, the list shown to the
        /// user, and the same position is used to pick the entry in allTypes.
        /// </summary>
        public static CorrelationFormula GetCorrelationParameter(Parameters param) {
            int index = param.GetParam<int>(CorrelationFunction).Value;
            return CorrelationFormula.allTypes[index];
        }

        /// <summary>
        /// This interface overload only unpacks the static version's tuple into the ref error
        /// string.
        /// </summary>
        public Parameters GetParameters(IMatrixData mdata, ref string errString) {
            (string error, Parameters parameters) tuple = GetParameters(mdata);
            errString = tuple.error;
            return tuple.parameters;
        }

        /// <summary>
        /// Returns an error message with null parameters when the matrix has no categorical
        /// annotation rows, because every grouping mode needs at least one such row. Otherwise it
        /// returns an empty error.
        /// </summary>
        public static (string, Parameters) GetParameters(IMatrixData mdata) {
            if (mdata.CategoryRowCount < 1)
                return ("Please specify the experimental design as categorical annotation columns", null);

            List<string> stringColumnNames = mdata.StringColumnNames;
            // The default is the first column whose lower-cased name equals "gene names". If none
            // matches, FindIndex gives -1 and Math.Max falls back to column 0.
            var stringColParam = new SingleChoiceParam(_geneNameColumn) {
                Values = stringColumnNames,
                Value = Math.Max(0, stringColumnNames.FindIndex(x => x.ToLower().Equals("gene names"))),
                Help = "Specify here the column that contains substrate identifiers."
            };

            var cp = new SingleChoiceParam(CorrelationFunction) {
                Values = CorrelationFormula.allNames,
                Value = CorrelationFormula.pearsonCorrInd,
                Help = "Correlation function used for automatic control selection and protein correlation profiling."
            };


            // One sub-parameter set is built per category row, in row order, so the control
            // choices shown always belong to the selected row. "Complement" is appended last,
            // which places it at index equal to that row's category count, the case tested in
            // GetGroupingParameters.
            var baitGroupingParam = new SingleChoiceWithSubParams(_sampleGroups) {
                Values = mdata.CategoryRowNames,
                Value = Math.Max(0, mdata.CategoryRowNames.FindIndex(row => row.ToLower().Equals("bait"))),
                Help = "Samples grouped for each bait",
                SubParams = Enumerable.Range(0, mdata.CategoryRowCount)
                    .Select(i => {
                        string[] controlOptions = mdata.GetCategoryRowValuesAt(i)
                            .Concat(new[] { "Complement" }).ToArray();
                        var controlParam = new SingleChoiceParam(_negativeControl) {
                            Values = controlOptions
                        };
                        return new Parameters(controlParam);
                    }).ToList()
            };
            var sampleGroupingParams = new Parameters(baitGroupingParam);

            // The default control row is row 1, clamped to the last row. With only one category
            // row, both choices default to row 0.
            var csParam = new Parameters(new Parameter[] {
                new SingleChoiceParam("Bait grouping", 0) {Values = mdata.CategoryRowNames, Help = "Annotation row with one category for each bait sample."},
                new SingleChoiceWithSubParams("Control grouping",
                    Math.Min(mdata.CategoryRowCount-1, 1)) {
                    Values = mdata.CategoryRowNames,
                    Help = "Annotation row with two categories, one for cases and on for controls.",
                    SubParams = Enumerable.Range(0, mdata.CategoryRowCount)
                        .Select(i => {
                            // Unlike the single-row mode, no "Complement" option is added, so the
                            // index read in MakeGroups always falls within the row's categories.
                            string[] controlOptions = mdata.GetCategoryRowValuesAt(i).ToArray();
                            var controlParam = new SingleChoiceParam(_negativeControl) {
                                Values = controlOptions
                            };
                            return new Parameters(controlParam);
                        }).ToArray()
                }
            });

            // Defaults follow rows 0, 1 and 2 for condition, bait and control, each clamped to the
            // last existing row when fewer annotation rows are present.
            var csGroupedParams = new Parameters(new Parameter[] {
                new SingleChoiceParam("Condition grouping", 0) {Values = mdata.CategoryRowNames, Help = "Annotation row with on category for each condition"},
                new SingleChoiceParam("Bait grouping",
                    Math.Min(mdata.CategoryRowCount-1, 1)) {Values = mdata.CategoryRowNames, Help = "Annotation row with one category for each bait sample."},
                new SingleChoiceWithSubParams("Control grouping",
                    Math.Min(mdata.CategoryRowCount-1, 2)) {
                    Values = mdata.CategoryRowNames,
                    Help = "Annotation row with two categories, one for cases and on for controls.",
                    SubParams = Enumerable.Range(0, mdata.CategoryRowCount)
                        .Select(i => {
                            string[] controlOptions = mdata.GetCategoryRowValuesAt(i).ToArray();
                            var controlParam = new SingleChoiceParam(_negativeControl) {
                                Values = controlOptions
                            };
                            return new Parameters(controlParam);
                        }).ToArray()
                }
            });

            // The order of these choices and of SubParams must match the switch cases 0, 1 and 2
            // in GetGroupingParameters.
            var groupingParam = new SingleChoiceWithSubParams(_grouping) {
                Values = new[] { "Single annotation row", "Two annotation rows", "Three annotation rows"},
                Help = "Choose how to specify the pairing between bait and control samples.",
                SubParams = new[] {
                    sampleGroupingParams,
                    csParam,
                    csGroupedParams
                }
            };

            // Both classes share S0 = 0.1 and differ only in FDR, 0.01 for A and 0.05 for B. A
            // protein passing only the looser B cut is labelled "B" alone.
            Parameter[] groupParamsA = {
                new DoubleParam(S0ParameterName, 0.1) , new DoubleParam(FdrParameterName, 0.01)
            };
            Parameter[] groupParamsB = {
                new DoubleParam(S0ParameterName, 0.1) , new DoubleParam(FdrParameterName, 0.05)
            };

            // The count is read back by GetPermutationsParameter and passed to both volcano tests
            // for each bait.
            var perms = new IntParam(PermutationsParameterName, 100) {
                Help = "Number of permutations used for permutation-based FDR calculation. Larger number of permutations is more accurate but also more computationally expensive."
            };



            var param = new Parameters(new Parameter[] {
                stringColParam,
                groupingParam,
                cp,
                perms,

            });
            // The headings given here are the exact strings that GetTestParameters looks up from
            // ProcessData.
            param.AddParameterGroup(groupParamsA, "Class A", false);
            param.AddParameterGroup(groupParamsB, "Class B", false);

            return (string.Empty, param);
        }


        public 
            AutomaticPullDownNetwork()
        {
        }
    }
}
