/*
 * Runs a gene-expression count over one or more BAM files against a GTF genome annotation and
 * writes the result into a Perseus matrix. GeneExpression opens every BAM file in parallel through
 * LoadBam, parses the annotation into a GenomeBioMap, and passes both to GeneExpressionImpl. The
 * open BAM handles are the shared state, and UnloadBam disposes them whether the run succeeds or
 * throws. Loading is all or nothing: if any file fails to open, the files that did open are
 * disposed before the error is raised.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using BaseLibS.Num;
using BaseLibS.Param;
using BaseLibS.Util;
using PerseusApi.Generic;
using PerseusApi.Matrix;
using PerseusPluginLib.Load;
using PerseusPluginLib.Utils;
using Utils.Parsing.Bgzf;
using Utils.Parsing.GenomeRange.FeatureFormat;
using Utils.Parsing.GenomeRange.FeatureFormat.GenomeBioMap;
using Utils.Parsing.Ngs;
using Utils.Parsing.Ngs.Sam;

namespace PluginBase.NgsUpload
{
    public static class NgsActivity
    {
        /// <summary>
        /// Requires a non-empty list of BAM paths and a non-empty annotation path; either check
        /// throws before any counting starts.
        /// </summary>
        public static void GeneExpression(IMatrixData mdata, ProcessInfo processInfo, string[] bamFiles,
            StrandSpecificityEnum specificity, int mappingQuality, bool includeUncertainReads,
            string genomeAnnotation, FeatureEnum feature)
        {
            Bam[] bamHandles;
            NumThreads[] bamThreads;
            LoadBam(bamFiles, processInfo, out bamHandles, out bamThreads);
            try
            {
                GenomeBioMap map;
                // The annotation is read after the BAM files are open, so a missing or unreadable
                // annotation still passes through the finally block that releases them.
                LoadGenomeAnnotation(genomeAnnotation, processInfo, out map);

                // Mapping quality is passed as a byte: values from 0 to 255 pass through
                // unchanged, and anything else falls back to 13, so -1 and 300 both become 13
                // while 20 stays 20.
                PluginBase.NgsUpload.GeneExpression.GeneExpressionImpl(mdata, bamFiles, bamHandles, bamThreads, map,
                    specificity, feature, processInfo, includeUncertainReads,
                    (byte) (-1 < mappingQuality && mappingQuality < 256
                        ? mappingQuality
                        : 13));
            }
            finally
            {
                UnloadBam(bamHandles);
            }
        }

        /// <summary>
        ///     Loads BAM file(s)
        /// </summary>
        /// <param name="bamFiles">Paths of the BAM file(s)</param>
        /// <param name="processInfo">Process Info object</param>
        /// <param name="bamHandles">Bam output handlers</param>
        /// <param name="bamThreads">Bam threads classes</param>
        private static void LoadBam(string[] bamFiles, ProcessInfo processInfo, out Bam[] bamHandles,
            out NumThreads[] bamThreads)
        {
            if (bamFiles.Length == 0)
            {
                throw new Exception("Please specify BAM File(-s) for gene expression analysis.");
            }

            var bamHandles0 = new Bam[bamFiles.Length];
            var bamThreads0 = new NumThreads[bamFiles.Length];
            var errors = new string[bamFiles.Length];
            // Each delegate call writes only slot i of the three arrays, so calls need no locking;
            // a failure is stored as text in errors[i] instead of being thrown from the worker.
            var td = new ThreadDistributor(processInfo.Settings.Nthreads, bamFiles.Length, delegate(int i)
            {
                FileStream fs = null;
                try
                {
                    bamThreads0[i] = new NumThreads(1);
                    bamHandles0[i] = new Bam(new BgzfStream(fs = new FileStream(bamFiles[i], FileMode.Open),
                        CompressionMode.Decompress));
                }
                catch (Exception e)
                {
                    // A file that opened but is no BAM is closed here, as no handle holds it.
                    fs?.Dispose();
                    errors[i] = e.ToString();
                }
            });
            processInfo.threadDistributors.Add(td);
            processInfo.Status("Loading BAM File(s).");
            td.Start();
            // Once the distributor has run, the per-file errors are gathered into one message, one
            // line per failed path.
            var b = new StringBuilder();
            for (var i = 0; i < bamFiles.Length; i++)
            {
                if (errors[i] != null)
                {
                    b.Append(bamFiles[i] + " : " + errors[i] + "\n");
                }
            }

            if (b.Length != 0)
            {
                // Handles that did open are disposed before throwing, because the caller receives
                // no out values on failure.
                UnloadBam(bamHandles0);
                throw new Exception(b.ToString());
            }
            bamHandles = bamHandles0;
            bamThreads = bamThreads0;
        }

        /// <summary>
        ///     Unloads bam file(-s) from memory
        /// </summary>
        /// <param name="bamHandles">Bam handlers</param>
        private static void UnloadBam(Bam[] bamHandles)
        {
            foreach (var t in bamHandles)
            {
                // Slots stay null for files that failed to open, so they are skipped here.
                if (t != null)
                    t.Dispose();
            }
        }

        private static void LoadGenomeAnnotation(string fileName, ProcessInfo process, out GenomeBioMap map)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new Exception("Please specify genome annotation.");
            }

            process.Status("Reading genome annotation.");
            using (
                var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read,
                    65536))
            {
                // The map is built inside the using block, so the GTF records are enumerated while
                // the stream is still open; read sharing lets other readers open the same file at
                // the same time.
                map = new GenomeBioMap((new Gtf().GetIEnumerable(fs)));
            }
        }
    }
}
