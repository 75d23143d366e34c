/*
 * Sorts alignment records externally. Several threads pull records from a BGZF input, each fills a
 * fixed-size buffer, sorts the record offsets by coordinate or by read name, and writes the buffer
 * as a temporary file. Each temporary file begins with a 4-byte record count followed by the
 * records, and each record keeps its own 4-byte length prefix. SortBlocks produces these files.
 * SortImpl then either copies a single file straight to the output or hands several files to
 * BinaryTreeThreadDistributor for a parallel pairwise merge.
 */
using Utils.Parsing.Bgzf;
using Utils.Parsing.Ngs.Sam;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Utils.Ngs
{
    public static partial class Sort
    {
        /// <summary>
        /// Runs the whole sort and reports progress through optional callbacks. Every thread
        /// created here or in the helpers is passed to registerThread before it starts.
        /// getTmpFileName is called with increasing indices to name the temporary files.
        /// </summary>
        public static void SortImpl(BgzfStream inBgzfStream, BgzfStreamSeq outBgzfStream, int maxMemoryPerThread, int numberThreads,
            bool compressFiles, bool sortByCoordinate, Func<int, string> getTmpFileName, Action<Thread> registerThread,
            Action<string> onlineStringReport, Action<double> onlinePercentReport)
        {
            onlineStringReport?.Invoke("Parallel parsing of BGZF file and sorting.");

            Thread onlinePercentReportThread = null;
            if (onlinePercentReport != null)
            {
                // Reports the fraction of input consumed every 10 seconds. The loop never ends by
                // itself and is stopped by Abort at the end.
                onlinePercentReportThread = new Thread(() =>
                {
                    while (true)
                    {
                        onlinePercentReport(((double)inBgzfStream.Position) / inBgzfStream.Length);
                        Thread.Sleep(10000);
                    }
                });
                registerThread?.Invoke(onlinePercentReportThread);
                onlinePercentReportThread.Start();
            }

            // The GetBlock sequence is wrapped so that all of SortBlocks' fill threads enumerate
            // the same one.
            string[] fileNames = SortBlocks(
                new ThreadSafeEnumerable<byte[]>(RecordUtils.GetBlock(inBgzfStream)), 
                numberThreads, maxMemoryPerThread, compressFiles, sortByCoordinate, getTmpFileName, registerThread);

            // A single file needs no merge, so it is copied verbatim with its count header. This
            // matches the count header that Merge writes at the start of a merged output.
            if (fileNames.Length != 1)
            {
                onlineStringReport?.Invoke($"Parallel merging of {fileNames.Length} sorted files.");
                BinaryTreeThreadDistributor(outBgzfStream, fileNames, numberThreads, compressFiles, sortByCoordinate, registerThread, onlinePercentReport);
            }
            else
            {
                if (compressFiles)
                {
                    using (Stream r = new BgzfStreamSeq(fileNames[0], FileMode.Open, FileAccess.Read, FileShare.None, 65537, 2097152 * 16, new NumThreads(numberThreads)))
                    {
                        r.CopyTo(outBgzfStream);
                    }
                }
                else
                {
                    using (Stream sIn = new FileStream(fileNames[0], FileMode.Open, FileAccess.Read, FileShare.None))
                    {
                        sIn.CopyTo(outBgzfStream);
                    }
                }
                // Only this branch deletes the file here; in the merge branch, each merge deletes
                // its own inputs.
                File.Delete(fileNames[0]);
            }

            // Abort ends the endless polling loop, and the callbacks are then reset to an empty
            // message and zero.
            onlinePercentReportThread?.Abort();
            onlineStringReport?.Invoke("");
            onlinePercentReport?.Invoke(0);
        }

        /// <summary>
        /// Fills one buffer per thread with whole records, flushes a full buffer as a sorted
        /// temporary file, and returns the names of all files written. When all threads are done,
        /// the partly filled buffers are packed together so the leftovers go into as few files as
        /// possible, which are then sorted and written in parallel.
        /// </summary>
        public static string[] SortBlocks(ThreadSafeEnumerable<byte[]> blockEnumerable, int numberThreads,
            int maxMemoryPerThread, bool compressFiles, bool sortByCoordinate, Func<int, string> getTmpFileName, Action<Thread> registerThread)
        {
            // Chooses between compressed and plain temporary files; CreateNew makes the open throw
            // if the name already exists.
            Func<string, Stream> getStreamOut;
            if (compressFiles)
            {
                getStreamOut = f => new BgzfStreamSeq(f, FileMode.CreateNew, FileAccess.Write, FileShare.None, 65537, 2097152 * 16, new NumThreads(numberThreads));
            }
            else
            {
                getStreamOut = f => new FileStream(f, FileMode.CreateNew, FileAccess.Write, FileShare.None);
            }
            
            // Four bytes are taken off the caller's limit. The reduced value is both each buffer's
            // size and the fill limit used in every check below.
            maxMemoryPerThread-=4;

            int fileIndex = 0;
            var buffer = new byte[numberThreads][];
            for (int i = 0; i < numberThreads; i++)
            {
                buffer[i] = new byte[maxMemoryPerThread];
            }
            // locker guards fileIndex and fileL, which every fill thread shares. All other arrays
            // are indexed by the thread's own slot.
            var locker = new object();

            var fileL = new List<string>();
            // Per slot, indexL holds the byte offset of each record in the buffer, counts holds
            // the number of records, and lengths holds the bytes used. Sorting permutes only these
            // offsets, never the record bytes.
            var indexL = new List<int>[buffer.Length];
            var counts = new int[buffer.Length];
            var lengths = new int[buffer.Length];
            var threads = new Thread[buffer.Length];

            for (int t = 0; t < buffer.Length; t++)
            {
                int threadIndex = t;
                string fileName;
                
                threads[threadIndex] = new Thread(() =>
                {
                    indexL[threadIndex] = new List<int>();

                    counts[threadIndex] = 0;
                    lengths[threadIndex] = 0;

                    foreach (var block in blockEnumerable)
                    {
                        // A record that would overflow the buffer first flushes what is already
                        // there, and then goes into the emptied buffer. Each record is written as
                        // its Int32 length prefix plus 4 bytes, read back from the buffer.
                        if (lengths[threadIndex] + block.Length > maxMemoryPerThread)
                        {
                            // Reserving the name and index under the lock gives each flush a
                            // distinct file.
                            lock (locker)
                            {
                                fileName = getTmpFileName(fileIndex);
                                fileL.Add(fileName);
                                fileIndex++;
                            }

                            using (Stream sOut = getStreamOut(fileName))
                            {
                                // The count header tells Merge how many records the file holds.
                                sOut.Write(BitConverter.GetBytes(counts[threadIndex]), 0, 4);
                                foreach (var index in AlignmentQuickSort(buffer[threadIndex], indexL[threadIndex], sortByCoordinate))
                                {
                                    sOut.Write(buffer[threadIndex], index, BitConverter.ToInt32(buffer[threadIndex], index) + 4);
                                }
                            }

                            indexL[threadIndex] = new List<int>();
                            counts[threadIndex] = 0;
                            lengths[threadIndex] = 0;
                        }

                        // The offset is taken before lengths grows, so it points at the record's
                        // length prefix.
                        Array.Copy(block, 0, buffer[threadIndex], lengths[threadIndex], block.Length);
                        indexL[threadIndex].Add(lengths[threadIndex]);
                        counts[threadIndex]++;
                        lengths[threadIndex] += block.Length;
                    }
                });

                registerThread?.Invoke(threads[threadIndex]);
                threads[threadIndex].Start();
            }

            // Packing uses buffer 0 as the first destination tOut. Each other thread is joined
            // just before its buffer is folded in, so its slot values are final when read.
            threads[0].Join();

            int tOut = 0;
            for (int tIn = 1; tIn < buffer.Length; tIn++)
            {
                threads[tIn].Join();

                // When tIn's data doesn't fit, the records that fit completely go to tOut and the
                // rest move to the front of buffer tOut+1. Example with capacity 100: tOut holds
                // 70 bytes and tIn holds 50 bytes with records at offsets 0, 20 and 40. Then
                // length=30, offsets 0 and 20 are ≤ 30, and pos=1. Record 0 (20 bytes) moves to
                // tOut, which reaches 90 bytes, and the 30 bytes from offset 20 become buffer
                // tOut+1 with offsets 0 and 20.
                if (lengths[tIn] + lengths[tOut] > maxMemoryPerThread)
                {
                    var length = maxMemoryPerThread - lengths[tOut];
                    // pos is both the number of records that move and the index of the first
                    // record left over. Record pos starts no later than length but may end beyond
                    // it.
                    var pos = indexL[tIn].TakeWhile(index => index <= length).Count() - 1;

                    Array.Copy(buffer[tIn], 0, buffer[tOut], lengths[tOut], indexL[tIn][pos]);
                    foreach (var index in indexL[tIn].GetRange(0, pos))
                    {
                        indexL[tOut].Add(index + lengths[tOut]);
                    }
                    lengths[tOut] += indexL[tIn][pos];
                    counts[tOut] += pos;

                    tOut++;

                    var startPosition = indexL[tIn][pos];

                    lengths[tOut] = lengths[tIn] - startPosition;
                    // tOut never passes tIn. When the two are equal, this copy moves bytes within
                    // one array, which Array.Copy handles for overlapping ranges.
                    Array.Copy(buffer[tIn], startPosition, buffer[tOut], 0, lengths[tOut]);

                    counts[tOut] = counts[tIn] - pos;
                    indexL[tOut] = indexL[tIn].GetRange(pos, counts[tOut]);
                    for (int index = 0; index < indexL[tOut].Count; index++)
                    {
                        indexL[tOut][index] -= startPosition;
                    }
                    continue;
                }

                // Otherwise all of tIn is appended, with its offsets shifted by the bytes already
                // in tOut.
                Array.Copy(buffer[tIn], 0, buffer[tOut], lengths[tOut], lengths[tIn]);
                counts[tOut] += counts[tIn];
                foreach (var index in indexL[tIn])
                {
                    indexL[tOut].Add(index + lengths[tOut]);
                }
                lengths[tOut] += lengths[tIn];
            }

            // If everything fit into buffer 0, it is written on this thread. This also runs when
            // the buffer is empty, which gives a file with count zero, so at least one name is
            // always returned.
            if (tOut == 0)
            {
                fileL.Add(getTmpFileName(fileIndex));
                using (Stream sOut = getStreamOut(fileL.Last()))
                {
                    sOut.Write(BitConverter.GetBytes(counts[0]), 0, 4);
                    foreach (var index in AlignmentQuickSort(buffer[0], indexL[0], sortByCoordinate))
                    {
                        sOut.Write(buffer[0], index, BitConverter.ToInt32(buffer[0], index) + 4);
                    }
                }
            }
            else
            {
                // Buffers 0 through tOut are each sorted and written on a new thread. File names
                // use fileIndex plus the buffer number; no fill thread is still running that could
                // change fileIndex.
                for (int t = 0; t <= tOut; t++)
                {
                    var threadIndex = t;
                    var fileName = getTmpFileName(fileIndex + t);
                    fileL.Add(fileName);
                    threads[t] = new Thread(() =>
                    {
                        using (Stream sOut = getStreamOut(fileName))
                        {
                            sOut.Write(BitConverter.GetBytes(counts[threadIndex]), 0, 4);
                            foreach (var index in AlignmentQuickSort(buffer[threadIndex], indexL[threadIndex], sortByCoordinate))
                            {
                                sOut.Write(buffer[threadIndex], index, BitConverter.ToInt32(buffer[threadIndex], index) + 4);
                            }
                        }
                    });
                    registerThread?.Invoke(threads[t]);
                    threads[t].Start();
                }
                for (int t = 0; t <= tOut; t++)
                {
                    threads[t].Join();
                }
            }

            return fileL.ToArray();
        }
    }
}
