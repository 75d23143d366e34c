using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using PerseusApi.Generic;
using Utils.Parsing.Bgzf;
using Utils.Parsing.GenomeRange.FeatureFormat;
using Utils.Parsing.GenomeRange.FeatureFormat.GenomeBioMap;

namespace PluginBase.NgsUpload
{
    public static class Utils
    {
        /// <summary>
        /// Gives every gene a zero count per file and lists the genes of the table (for CDS only
        /// those with a protein) with their annotation. Start is 1-based as in the annotation file.
        /// </summary>
        public static void InitOutputTable(ProcessInfo processInfo, GenomeBioMap map, FeatureEnum feature, int nFiles,
            out NgsGtfUploadResult result)
        {
            processInfo.Status("Preparing the table.");
            result = new NgsGtfUploadResult();
            List<Gene> genes = new List<Gene>();
            foreach (Gene gene in map.Genes.Values)
            {
                gene.Score = new int[nFiles];
                if (feature != FeatureEnum.Cds || gene.ProteinSpliceGraph != null)
                {
                    genes.Add(gene);
                    result.GeneExpression.Add(gene.Id, new int[nFiles]);
                }
            }
            SpliceGraph[] graphs = genes.Select(g => feature == FeatureEnum.Cds ? g.ProteinSpliceGraph : g.TranscriptSpliceGraph).ToArray();
            result.GeneNameTable = genes.Select(g => g.Name).ToArray();
            result.GeneBiotypeTable = genes.Select(g => new[] {g.BioType.ToString()}).ToArray();
            result.GenePositionChrTable = genes.Select(g => new[] {g.Chr}).ToArray();
            result.GenePositionOrientTable = genes.Select(g => new[] {g.Orientation ? "+" : "-"}).ToArray();
            result.GenePositionStartTable = genes.Select(g => g.TranscriptStart + 1.0).ToArray();
            result.GenePositionEndTable = genes.Select(g => (double) g.TranscriptEnd).ToArray();
            result.ObjectLengthTable = graphs.Select(s => s.Lengths.Select(x => (double) x).ToArray()).ToArray();
            result.MinObjectLengthTable = result.ObjectLengthTable.Select(x => x.Min()).ToArray();
            result.MaxObjectLengthTable = result.ObjectLengthTable.Select(x => x.Max()).ToArray();
            result.ObjectNamesTable = graphs.Select(s => string.Join(";", s.Names)).ToArray();
        }

        /// <summary>
        /// A started background thread that reports how far the streams have been read, until it
        /// is aborted.
        /// </summary>
        public static Thread UpdateThread(Stream[] streams, ProcessInfo processInfo)
        {
            Thread t = new Thread(() =>
            {
                long length = streams.Sum(s => s.Length);
                while (true)
                {
                    processInfo.Progress(length == 0 ? 0 : (int) (100 * streams.Sum(s => s.Position) / length));
                    Thread.Sleep(500);
                }
            }) {IsBackground = true};
            t.Start();
            return t;
        }

        /// <summary>
        /// Runs job(0), job(1), ... each on its own registered thread, starting a job only while
        /// the threads of the running jobs leave room for it in the budget, and blocks until all
        /// are done. The first exception a job threw is then thrown.
        /// </summary>
        public static void ThreadCustomDistributor(Action<int> job, int nThreads, NumThreads[] perJob,
            Action<Thread> registerThread)
        {
            object lk = new object();
            int free = Math.Max(1, nThreads);
            Exception error = null;
            List<Thread> threads = new List<Thread>();
            for (int j = 0; j < perJob.Length; j++)
            {
                int index = j;
                int need = Math.Max(1, Math.Min(perJob[j].N, Math.Max(1, nThreads)));
                lock (lk)
                {
                    while (free < need)
                    {
                        Monitor.Wait(lk);
                    }
                    free -= need;
                }
                Thread t = new Thread(() =>
                {
                    try
                    {
                        job(index);
                    }
                    catch (Exception e)
                    {
                        error = error ?? e;
                    }
                    finally
                    {
                        lock (lk)
                        {
                            free += need;
                            Monitor.PulseAll(lk);
                        }
                    }
                });
                registerThread(t);
                t.Start();
                threads.Add(t);
            }
            foreach (Thread t in threads)
            {
                t.Join();
            }
            if (error != null)
            {
                throw error;
            }
        }
    }
}
