/*
 * Builds a gene-by-sample read count matrix from BAM alignment files and a genome annotation map.
 * GeneExpressionImpl first sets up a shared result table with one column per BAM handle. It then
 * counts each file on worker threads, and each worker copies its per-gene scores into column j of
 * that table. Last, it writes the counts and the gene annotation columns into the matrix, so the
 * output step must run only after all counting has finished.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BaseLibS.Num;
using BaseLibS.Param;
using BaseLibS.Util;
using PerseusApi.Generic;
using PerseusApi.Matrix;
using Utils.Parsing.Bgzf;
using Utils.Parsing.GenomeRange.FeatureFormat;
using Utils.Parsing.GenomeRange.FeatureFormat.GenomeBioMap;
using Utils.Parsing.Ngs;
using Utils.Parsing.Ngs.Sam;
using Thread = System.Threading.Thread;

namespace PluginBase.NgsUpload
{
    public static class GeneExpression
    {
        public static void GeneExpressionImpl(IMatrixData mdata, string[] bamFiles,
            Bam[] bamHandles,
            NumThreads[] bamThreads,
            GenomeBioMap map, StrandSpecificityEnum specificity, FeatureEnum feature, ProcessInfo processInfo,
            bool includeUncertainRead, byte minMapq)
        {
            NgsGtfUploadResult result;
            // The result is sized from bamHandles.Length, while the column names are later taken
            // from bamFiles, so both arrays are expected to list the same files in the same order.
            Utils.InitOutputTable(processInfo, map, feature, bamHandles.Length, out result);
            GeneExpressionProcessing(bamHandles, bamThreads, map, result, specificity, feature, processInfo,
                includeUncertainRead, minMapq);
            FinishOutputTable(mdata, bamFiles, result, processInfo);
        }

        private static void GeneExpressionProcessing(Bam[] bamHandles,
            NumThreads[] bamThreads, GenomeBioMap map, NgsGtfUploadResult result,
            StrandSpecificityEnum specificity, FeatureEnum feature, ProcessInfo processInfo, bool includeUncertainRead,
            byte minMapq)
        {
            processInfo.Status("BAM File(s) processing.");

            // Progress updater on the BAM streams; it is aborted once all files have been counted.
            var progressThread = Utils.UpdateThread(bamHandles.Select(t => t.Stream).ToArray(), processInfo);

            // The delegate gets a file index j, and j selects both the BAM handle and the result
            // column that this worker fills.
            Utils.ThreadCustomDistributor(
                delegate(int j)
                {
                    GeneExpressionProcessingImpl(j, bamHandles[j], map, result, specificity, feature,
                        includeUncertainRead, minMapq);
                }, processInfo.Settings.Nthreads, bamThreads, processInfo.RegisterThread);

            // The progress updater is stopped only after the distributor returns, so it keeps
            // reporting on the streams while files are still being read.
            progressThread.Abort();
        }

        private static void GeneExpressionProcessingImpl(int index, Bam bamHandle, GenomeBioMap map,
            NgsGtfUploadResult result, StrandSpecificityEnum specificity, FeatureEnum feature, bool includeUncertainRead,
            byte minMapq)
        {
            // These buffers and the counter below are kept across every read of one file and
            // passed by ref, which lets Add2Gene reuse or replace them between calls.
            var insertions = new int[50];
            var deletions = new int[50];
            var intronStrand = new bool[100];
            // exonCounter carries state from one read to the next on the same chromosome, and it
            // is set back to zero when a new reference starts.
            var exonCounter = 0;
            var prevRefId = -1;
            Chromosome chromosome = null;
            foreach (var alignment in bamHandle.GetAlignment(t => new BamRecord(t), false))
            {
                // Unmapped reads (at the end of a sorted file) have no reference.
                if (alignment.SeqL.RefId < 0)
                    continue;
                // Chromosome lookup and exon counter are reset only when the reference id changes,
                // which relies on the records being grouped by reference.
                if (prevRefId != alignment.SeqL.RefId)
                {
                    prevRefId = alignment.SeqL.RefId;
                    exonCounter = 0;
                    // TryGetValue leaves chromosome null when the reference name is missing from
                    // the map, which makes the check below skip every read on that reference.
                    map.Chromosomes.TryGetValue(bamHandle.Head.Id2RefName[prevRefId], out chromosome);
                }
                // Reads on references absent from the annotation are skipped.
                if (chromosome == null)
                    continue;
                // For a pair, the lower of the two mapping qualities decides.
                if (alignment.SeqR == null
                    ? alignment.SeqL.Mapq < minMapq
                    : Math.Min(alignment.SeqL.Mapq, alignment.SeqR.Mapq) < minMapq)
                    continue;
                // Index tells Add2Gene which per-file slot of each gene's score to update, and
                // these are the same slots read back after the loop.
                map.Add2Gene(alignment, feature, specificity, chromosome, index, ref exonCounter, ref insertions,
                    ref deletions, ref intronStrand, includeUncertainRead);
            }

            // Copies this file's scores into column index of the result after all of its reads are
            // counted.
            foreach (var t in result.GeneExpression.Keys)
                result.GeneExpression[t][index] = map.Genes[t].Score[index];
        }

        /// <summary>
        /// Turns the filled result into the matrix: sample column names, count values, empty
        /// quality and imputation matrices, and gene annotation columns in row order.
        /// </summary>
        private static void FinishOutputTable(IMatrixData mdata, string[] bamFiles, NgsGtfUploadResult result,
            ProcessInfo processInfo)
        {
            processInfo.Status("Table writing.");
            mdata.Name = "NGS expression matrix";
            var columns = new string[bamFiles.Length];
            for (var i = 0; i < bamFiles.Length; i++)
            {
                // Column name is the file name after the last directory separator (\ or /) with
                // its extension (if any) removed.
                columns[i] = bamFiles[i].Substring(bamFiles[i].LastIndexOfAny(new[] {'\\', '/'}) + 1);
                // Only the last dot is removed, so for example "C:\data/run1.sorted.bam" becomes
                // "run1.sorted", while a name with no dot stays unchanged.
                int dot = columns[i].LastIndexOf('.');
                if (dot >= 0)
                    columns[i] = columns[i].Substring(0, dot);
            }
            mdata.ColumnNames = columns.ToList();
            var counts = result.ExpressionTable;
            // Counts are stored as doubles, and the quality and imputed matrices have the same
            // shape, filled with zeros and false.
            mdata.Values.Set(ArrayUtils.ToDoubles(counts));
            mdata.Quality.Set(new double[counts.GetLength(0), counts.GetLength(1)]);
            mdata.IsImputed.Set(new bool[counts.GetLength(0), counts.GetLength(1)]);
            // Clears any existing annotation columns, so the matrix ends up with exactly the gene
            // columns added below.
            mdata.SetAnnotationColumns(
                new List<string>(),
                new List<string[]>(), new List<string>(),
                new List<string[][]>(), new List<string>(), new List<double[]>(), new List<string>(),
                new List<double[][]>());
            mdata.Origin = "NGS expression matrix";
            // Row order follows the key order of GeneExpression, which must match the order of the
            // other annotation tables.
            mdata.AddStringColumn("Gene id", "", result.GeneExpression.Keys.ToArray());
            mdata.AddStringColumn("Gene name", "", result.GeneNameTable);
            mdata.AddCategoryColumn("Gene biotype", "", result.GeneBiotypeTable);
            mdata.AddCategoryColumn("Chromosome", "", result.GenePositionChrTable);
            mdata.AddNumericColumn("Gene start", "", result.GenePositionStartTable);
            mdata.AddNumericColumn("Gene end", "", result.GenePositionEndTable);
            mdata.AddCategoryColumn("Orientation", "", result.GenePositionOrientTable);
            mdata.AddNumericColumn("Min transcript(cds) length", "", result.MinObjectLengthTable);
            mdata.AddNumericColumn("Max transcript(cds) length", "", result.MaxObjectLengthTable);
            mdata.AddMultiNumericColumn("Transcript(cds) Lengths", "", result.ObjectLengthTable);
            mdata.AddStringColumn("Transcript(Protein) ids", "", result.ObjectNamesTable);
            processInfo.Status("");
        }
    }
}
