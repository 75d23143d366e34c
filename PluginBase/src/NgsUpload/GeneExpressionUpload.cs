/*
 * Adds an upload entry whose parameter form asks for BAM files, a GTF annotation, strand
 * specificity, a minimum mapping quality, whether to include uncertain reads, and the feature
 * type. LoadData reads these back by their titles and passes them to NgsActivity.GeneExpression,
 * which fills the given matrix. The titles in GetParameters and LoadData must stay identical.
 */
using System.Linq;
using BaseLibS.Graph;
using BaseLibS.Param;
using PerseusApi.Document;
using PerseusApi.Generic;
using PerseusApi.Matrix;
using Utils.Parsing.GenomeRange.FeatureFormat;
using Utils.Parsing.Ngs.Sam;

namespace PluginBase.NgsUpload
{
    /// <summary>
    /// Counts the reads of BAM files per gene of a GTF annotation (NgsActivity.GeneExpression).
    /// </summary>
    public class GeneExpressionUpload : IMatrixUpload
    {
        public string Name => "NGS gene expression";
        public string Description => "Counts the reads of BAM files per gene of a GTF genome annotation.";
        public bool HasButton => true;
        public Bitmap2 DisplayImage => null;
        /// <summary>
        /// The entry is offered only when BuildType.publicVersion is false.
        /// </summary>
        public bool IsActive => !global::Utils.BuildType.publicVersion;
        public float DisplayRank => 1;
        public string Url => "";
        public int NumSupplTables => 0;
        public int NumDocuments => 0;

        public int GetMaxThreads(Parameters parameters) => int.MaxValue;

        public Parameters GetParameters(ref string errString)
        {
            // The strand choices are cast by position to StrandSpecificityEnum in LoadData, so
            // their order must follow that enum's values. For Feature, index 0 means Exon and any
            // other index means Cds.
            return new Parameters(new MultiFileParam("BAM files") {Filter = "BAM files (*.bam)|*.bam"},
                new FileParam("Genome annotation") {Filter = "GTF files (*.gtf)|*.gtf"},
                new SingleChoiceParam("Strand specificity") {Values = new[] {"Not stranded", "Stranded forward", "Stranded reverse"}},
                new IntParam("Mapping quality", 13),
                new BoolParam("Include uncertain reads"),
                new SingleChoiceParam("Feature") {Values = new[] {"Exon", "CDS"}});
        }

        public void LoadData(IMatrixData mdata, Parameters param, ref IMatrixData[] supplTables,
            ref IDocumentData[] documents, ProcessInfo processInfo)
        {
            // Empty entries in the file list are dropped before the names are passed on.
            NgsActivity.GeneExpression(mdata, processInfo,
                param.GetParam<string[]>("BAM files").Value.Where(f => f.Length > 0).ToArray(),
                (StrandSpecificityEnum) param.GetParam<int>("Strand specificity").Value,
                param.GetParam<int>("Mapping quality").Value, param.GetParam<bool>("Include uncertain reads").Value,
                param.GetParam<string>("Genome annotation").Value,
                param.GetParam<int>("Feature").Value == 0 ? FeatureEnum.Exon : FeatureEnum.Cds);
        }
    }
}
