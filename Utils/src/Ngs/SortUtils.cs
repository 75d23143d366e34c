/*
 * Sorting and merging helpers for the external sort of BAM-layout records held in byte buffers,
 * where each record starts with its Int32 length. Two iterative quicksorts reorder a list of
 * record offsets within one buffer, keyed either by reference id and position or by read-name
 * bytes. BinaryTreeThreadDistributor merges the sorted temporary files pairwise along a binary
 * tree whose nodes run on a pool of threads. Merge streams two sorted files into one using the
 * same keys as the quicksorts, so the in-memory order and the merged order agree.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Utils.Parsing.Bgzf;
using Utils.Parsing.Ngs.Sam;

namespace Utils.Ngs
{
    public static partial class Sort
    {
        /// <summary>
        /// Both sorters read array[m] without a bounds check, and for an empty list m would be -1,
        /// so the empty case returns an empty array here.
        /// </summary>
        private static int[] AlignmentQuickSort(byte[] buffer, List<int> aList, bool byCoordinate)
        {
            return aList.Count == 0 ? new int[0] : byCoordinate ? QuickSortByCoordinate(buffer, aList) : QuickSortByQname(buffer, aList);
        }

        /// <summary>
        /// Hoare-style quicksort on an array of offsets, so the record bytes never move. An
        /// explicit stack of (Low, High) pairs replaces recursion. Records with equal keys may end
        /// up in either order, since quicksort is not stable.
        /// </summary>
        private static int[] QuickSortByCoordinate(byte[] buffer, List<int> aList)
        {
            var array = aList.ToArray();

            var lb = 0;
            var ub = array.Length - 1;

            // Bounds are pushed low then high and popped in reverse order.
            var stack = new Stack<int>();
            stack.Push(lb);
            stack.Push(ub);

            do
            {
                var High = stack.Pop();
                var Low = stack.Pop();

                do
                {
                    var m = (Low + High) >> 1;
                    var i = Low;
                    var j = High;

                    // Coordinate keys are read as little-endian Int32 values: the reference id at
                    // offset 4 and the position at offset 8 after the length prefix. The pivot
                    // value is captured once, because the pivot's slot may move during swaps.
                    // Reference ids compare unsigned, so unmapped records (-1) come last.
                    var refId1 = BitConverter.ToInt32(buffer, array[m] + 4);
                    var pos1 = BitConverter.ToInt32(buffer, array[m] + 8);

                    do
                    {
                        var refId2 = BitConverter.ToInt32(buffer, array[i] + 4);
                        var pos2 = BitConverter.ToInt32(buffer, array[i] + 8);

                        var refId3 = BitConverter.ToInt32(buffer, array[j] + 4);
                        var pos3 = BitConverter.ToInt32(buffer, array[j] + 8);

                        // The left scan skips records whose key is below the pivot's, and the
                        // right scan skips records above it. Records equal to the pivot stop both
                        // scans and get swapped.
                        while ((uint) refId2 < (uint) refId1 || (refId2 == refId1 && pos2 < pos1))
                        {
                            ++i;
                            refId2 = BitConverter.ToInt32(buffer, array[i] + 4);
                            pos2 = BitConverter.ToInt32(buffer, array[i] + 8);
                        }

                        while ((uint) refId1 < (uint) refId3 || (refId1 == refId3 && pos1 < pos3))
                        {
                            --j;
                            refId3 = BitConverter.ToInt32(buffer, array[j] + 4);
                            pos3 = BitConverter.ToInt32(buffer, array[j] + 8);
                        }

                        // continue inside a do-while jumps to the loop test, so once the scans
                        // have crossed, the partition loop ends without a swap.
                        if (i > j)
                            continue;

                        var temp0 = array[i];
                        array[i] = array[j];
                        array[j] = temp0;
                        i++; j--;
                    } while (i <= j);

                    // After partitioning, [Low, j] and [i, High] remain. The part on the pivot's
                    // larger side is pushed for later and the loop continues on the smaller part,
                    // which keeps the stack shallow. A part with fewer than two elements is never
                    // pushed.
                    if (i < m)
                    {
                        if (i < High)
                        {
                            stack.Push(i);
                            stack.Push(High);
                        }

                        High = j;
                        continue;
                    }

                    if (j > Low)
                    {
                        stack.Push(Low);
                        stack.Push(j);
                    }

                    Low = i;
                } while (Low < High);
            } while (stack.Count != 0);

            return array;
        }

        /// <summary>
        /// The same quicksort as QuickSortByCoordinate, keyed by the read-name bytes instead of
        /// coordinates.
        /// </summary>
        private static int[] QuickSortByQname(byte[] buffer, List<int> aList)
        {
            var array = aList.ToArray();

            var lb = 0;
            var ub = array.Length - 1;

            var stack = new Stack<int>();
            stack.Push(lb);
            stack.Push(ub);

            do
            {
                var High = stack.Pop();
                var Low = stack.Pop();

                do
                {
                    var m = (Low + High) >> 1;
                    var pv = array[m];
                    var i = Low;
                    var j = High;

                    // In the BAM record layout, the low byte of the word at offset 12 (counting
                    // the 4-byte length prefix) is the read-name length including its terminating
                    // NUL, and the name starts at offset 36. lengthU is therefore the end offset
                    // of the pivot's name.
                    var lengthU = (int)(BitConverter.ToUInt32(buffer, pv + 12) & 0xff) + 36;

                    do
                    {
                        // k stops at the first byte where the record differs from the pivot,
                        // bounded by the end of the pivot's name, and the byte at k decides the
                        // order. Names compare as raw bytes, so r10 sorts before r2 because '1'
                        // (0x31) is below '2' (0x32).
                        var k = 36;
                        while (k < lengthU)
                        {
                            if (buffer[pv + k] != buffer[array[i] + k])
                                break;
                            k++;
                        }
                        while (buffer[array[i] + k] < buffer[pv + k])
                        {
                            ++i;
                            k = 36;
                            while (k < lengthU)
                            {
                                if (buffer[pv + k] != buffer[array[i] + k])
                                    break;
                                k++;
                            }
                        }

                        k = 36;
                        while (k < lengthU)
                        {
                            if (buffer[pv + k] != buffer[array[j] + k])
                                break;
                            k++;
                        }
                        // Mirror scan from the right: j steps down while the pivot's deciding byte
                        // is below the record's, and k is recomputed for each new record.
                        while (buffer[pv + k] < buffer[array[j] + k])
                        {
                            --j;
                            k = 36;
                            while (k < lengthU)
                            {
                                if (buffer[pv + k] != buffer[array[j] + k])
                                    break;
                                k++;
                            }
                        }

                        if (i > j)
                            continue;

                        var temp0 = array[i];
                        array[i] = array[j];
                        array[j] = temp0;
                        i++; j--;
                    } while (i <= j);

                    if (i < m)
                    {
                        if (i < High)
                        {
                            stack.Push(i);
                            stack.Push(High);
                        }

                        High = j;
                        continue;
                    }

                    if (j > Low)
                    {
                        stack.Push(Low);
                        stack.Push(j);
                    }

                    Low = i;
                } while (Low < High);
            } while (stack.Count != 0);

            return array;
        }

        /// <summary>
        /// Builds a merge tree over the temporary files in an array where children always have
        /// lower indices than their parents, then runs the nodes on up to numberThreads threads.
        /// Each merge writes its result under the first input's name, except the root at the last
        /// index, which writes to outBgzfStream. Example with 5 files: 0 merges f0+f1 into f0, 1
        /// merges f2+f3 into f2, 2 is a no-op holding f4, 3 merges f0+f2 into f0, and root 4 merges
        /// f4+f0 into the output.
        /// </summary>
        private static void BinaryTreeThreadDistributor(BgzfStreamSeq outBgzfStream, string[] files, int numberThreads,
            bool compressFiles, bool sortByCoordinate, Action<Thread> registerThread, Action<double> onlinePercentReport)
        {
            // n files need n-1 merges, and an odd count adds one no-op leaf for the unpaired file.
            // SortImpl calls this only with two or more files.
            var binaryHeap = new Node<Action>[files.Length - 1 + files.Length % 2];
            var inQueue = new Queue<int>();
            var outQueue = new Queue<int>();

            // Index binaryHeap.Length serves as the child of every leaf, so marking it finished
            // makes all leaves ready at once.
            var nodesStarted = new bool[binaryHeap.Length + 1];
            var nodesFinished = new bool[binaryHeap.Length + 1];
            nodesStarted[binaryHeap.Length] = true; // starting with the last index is true, since the last index stands for "null"
            nodesFinished[binaryHeap.Length] = true;

            Thread onlinePercentReportThread = null;
            if (onlinePercentReport != null)
            {
                onlinePercentReportThread = new Thread(() =>
                {
                    while (true)
                    {
                        // Progress is the share of finished flags, sentinel included, so it starts
                        // slightly above zero.
                        onlinePercentReport(((double)nodesFinished.Count(t => t)) / nodesFinished.Length);
                        Thread.Sleep(10000);
                    }
                });
                registerThread?.Invoke(onlinePercentReportThread);
                onlinePercentReportThread.Start();
            }

            // Merges f1 and f2 into a new f1.tmp, or into the final output when b is set. It then
            // deletes both inputs and renames the .tmp file to f1, so the parent node finds the
            // result under f1's name.
            Action<string, string, bool> mergeFile = (f1, f2, b) =>
            {
                Stream sMergeIn1, sMergeIn2, sMergeOut;
                string fileOut = f1 + ".tmp";
                if (compressFiles)
                {
                    sMergeIn1 = new BgzfStreamSeq(f1, FileMode.Open, FileAccess.Read, FileShare.None, 65537, 2097152 * 16);
                    sMergeIn2 = new BgzfStreamSeq(f2, FileMode.Open, FileAccess.Read, FileShare.None, 65537, 2097152 * 16);
                    sMergeOut = b ? outBgzfStream : new BgzfStreamSeq(fileOut, FileMode.CreateNew, FileAccess.Write, FileShare.None, 65537, 2097152 * 16);
                }
                else
                {
                    sMergeIn1 = new FileStream(f1, FileMode.Open, FileAccess.Read, FileShare.None);
                    sMergeIn2 = new FileStream(f2, FileMode.Open, FileAccess.Read, FileShare.None);
                    sMergeOut = b ? (Stream)outBgzfStream : new FileStream(fileOut, FileMode.CreateNew, FileAccess.Write, FileShare.None);
                }
                Merge(sMergeIn1, sMergeIn2, sMergeOut, sortByCoordinate, b);
                sMergeIn1.Close();
                sMergeIn2.Close();
                // The output is closed even when b is set, so the root merge also closes the
                // caller's outBgzfStream.
                sMergeOut.Close();
                File.Delete(f1);
                File.Delete(f2);
                if (!b)
                {
                    File.Move(fileOut, f1);
                }
            };

            int i = 0;
            // Leaf i pairs files 2i and 2i+1. inQueue holds node indices that still need a parent,
            // and outQueue holds, in the same order, the file index where each node leaves its
            // result.
            for (; i < files.Length / 2; i++)
            {
                var fileIndex = i;
                // b marks the root. A leaf is the root only when there are exactly two files,
                // since then the array has one node.
                var b = i == binaryHeap.Length - 1;
                binaryHeap[i] = new Node<Action>(
                    binaryHeap.Length,
                    binaryHeap.Length,
                    () => mergeFile(files[2 * fileIndex], files[2 * fileIndex + 1], b),
                    -1
                );
                inQueue.Enqueue(i);
                outQueue.Enqueue(2 * i);
            }
            // The unpaired last file gets a leaf whose action does nothing, so the file stays in
            // place for its parent.
            if (files.Length % 2 == 1)
            {
                binaryHeap[i] = new Node<Action>(
                    binaryHeap.Length,
                    binaryHeap.Length,
                    () => { },
                    -1
                );
                inQueue.Enqueue(i);
                outQueue.Enqueue(2 * i);
                i++;
            }

            int in1, in2;
            // Each inner node takes the two oldest waiting nodes, merges their result files into
            // the first one's file, and then waits in the queue itself. The last node built is the
            // root.
            while (i != binaryHeap.Length)
            {
                in1 = inQueue.Dequeue();
                in2 = inQueue.Dequeue();
                int out1 = outQueue.Dequeue();
                int out2 = outQueue.Dequeue();

                // Only the node at the last index writes to the output stream instead of a
                // temporary file.
                var b = i == binaryHeap.Length - 1;

                binaryHeap[i] = new Node<Action>(
                    in1,
                    in2,
                    () => mergeFile(files[out1], files[out2], b),
                    -1
                );

                inQueue.Enqueue(i);
                outQueue.Enqueue(out1);

                binaryHeap[in1].Parent = i;
                binaryHeap[in2].Parent = i;

                i++;
            }

            // (Length+1)/2 equals the number of leaves. No more nodes than that can be ready at
            // once, because a ready node's descendants are all finished, so no ready node sits
            // above another.
            int threadCount = (binaryHeap.Length + 1) / 2;
            Thread[] threads = threadCount < numberThreads
                ? new Thread[threadCount]
                : new Thread[numberThreads];

            object locker = new object();
            for (int t = 0; t < threads.Length; t++)
            {
                // Each worker repeatedly claims, under the lock, the lowest-index node that is
                // neither started nor finished and whose two children are both finished.
                threads[t] = new Thread(() =>
                {
                    while (true)
                    {
                        int index;
                        lock (locker)
                        {
                            index = 0;

                            while (index < binaryHeap.Length && (
                                       nodesStarted[index] ||
                                       nodesFinished[index] ||
                                       !nodesFinished[binaryHeap[index].Left] ||
                                       !nodesFinished[binaryHeap[index].Right]
                                   ))
                            {
                                index++;
                            }

                            if (index != binaryHeap.Length)
                            {
                                nodesStarted[index] = true;
                            }
                        }

                        // The merge runs without the lock, so separate subtrees merge in parallel,
                        // and only the flag updates are serialized.
                        if (index != binaryHeap.Length)
                        {
                            binaryHeap[index].Value();
                            lock (locker)
                            {
                                nodesFinished[index] = true;
                            }
                        }
                        else
                        {
                            // A worker exits as soon as no node is ready, even while others are
                            // still merging. The worker that finishes a node's second child finds
                            // that parent on its next scan, so every node still runs.
                            return;
                        }
                    }
                });

                registerThread?.Invoke(threads[t]);
                threads[t].Start();
            }
            // Joining every worker guarantees the root merge has finished before the progress
            // thread is stopped.
            foreach (var thread in threads)
            {
                thread.Join();
            }
            onlinePercentReportThread?.Abort();

        }

        #region merge

        /// <summary>
        /// Reads the two 4-byte count headers and writes their sum before the merged records.
        /// </summary>
        public static void Merge(Stream stream1, Stream stream2, Stream outStream, bool sortByCoordinate, bool isFinal)
        {
            // The counts read here drive the merge loops, which stop reading a stream once its
            // count reaches zero and then copy the other stream's remaining bytes as they are.
            byte[] intBuffer1 = new byte[4], intBuffer2 = new byte[4];
            stream1.Read(intBuffer1, 0, 4);
            stream2.Read(intBuffer2, 0, 4);
            int count1 = BitConverter.ToInt32(intBuffer1, 0);
            int count2 = BitConverter.ToInt32(intBuffer2, 0);

            outStream.Write(BitConverter.GetBytes(count1 + count2), 0, 4);

            if (sortByCoordinate)
            {
                MergeByCoordinate(stream1, count1, stream2, count2, outStream);
            }
            else
            {
                MergeByQname(stream1, count1, stream2, count2, outStream);
            }
        }

        /// <summary>
        /// Two-way merge that holds one whole record from each stream, using the same key as
        /// QuickSortByCoordinate: unsigned reference id, then position. The first record of each
        /// stream is read before the loop, so each input is expected to hold at least one record.
        /// </summary>
        private static void MergeByCoordinate(Stream stream1, int count1, Stream stream2, int count2, Stream outStream)
        {
            // GetBlock returns the size of the record now in the buffer. The record starts with
            // its length prefix, which is why the key is read at offsets 4 and 8.
            byte[] buffer1 = new byte[20000], buffer2 = new byte[20000];
            var completeBufferSize1 = RecordUtils.GetBlock(stream1, ref buffer1);
            var completeBufferSize2 = RecordUtils.GetBlock(stream2, ref buffer2);

            int refId2 = BitConverter.ToInt32(buffer1, 4);
            int pos2 = BitConverter.ToInt32(buffer1, 8);

            int refId3 = BitConverter.ToInt32(buffer2, 4);
            int pos3 = BitConverter.ToInt32(buffer2, 8);

            while (true)
            {
                // When keys are equal, the record from stream2 is written first.
                if ((uint) refId2 < (uint) refId3 || refId2 == refId3 && pos2 < pos3)
                {
                    outStream.Write(buffer1, 0, completeBufferSize1);
                    count1--;
                    // When one side runs out, the other side's buffered record is written and the
                    // rest of its stream is copied unparsed, since it is already sorted.
                    if (count1 == 0)
                    {
                        outStream.Write(buffer2, 0, completeBufferSize2);
                        stream2.CopyTo(outStream);
                        return;
                    }
                    completeBufferSize1 = RecordUtils.GetBlock(stream1, ref buffer1);
                    refId2 = BitConverter.ToInt32(buffer1, 4);
                    pos2 = BitConverter.ToInt32(buffer1, 8);
                }
                else
                {
                    outStream.Write(buffer2, 0, completeBufferSize2);
                    count2--;
                    if (count2 == 0)
                    {
                        outStream.Write(buffer1, 0, completeBufferSize1);
                        stream1.CopyTo(outStream);
                        return;
                    }
                    completeBufferSize2 = RecordUtils.GetBlock(stream2, ref buffer2);
                    refId3 = BitConverter.ToInt32(buffer2, 4);
                    pos3 = BitConverter.ToInt32(buffer2, 8);
                }
            }
        }

        /// <summary>
        /// The same merge keyed by read-name bytes. Each lengthNU marks the end of the current
        /// record's name, as lengthU does in QuickSortByQname.
        /// </summary>
        private static void MergeByQname(Stream stream1, int count1, Stream stream2, int count2, Stream outStream)
        {
            byte[] buffer1 = new byte[20000], buffer2 = new byte[20000];
            var completeBufferSize1 = RecordUtils.GetBlock(stream1, ref buffer1);
            var completeBufferSize2 = RecordUtils.GetBlock(stream2, ref buffer2);

            int length1U = (int)(BitConverter.ToUInt32(buffer1, 12) & 0xff) + 36;
            int length2U = (int)(BitConverter.ToUInt32(buffer2, 12) & 0xff) + 36;

            while (true)
            {
                // Names are compared up to the end of the shorter name, and the byte at the first
                // difference, or at that end, decides. Because the length includes the terminating
                // NUL, a prefix sorts first: ab (length 3) against abc (length 4) breaks at offset
                // 38, where NUL (0) is below 'c'.
                var length = Math.Min(length1U, length2U);
                var i = 36;
                while (i < length)
                {
                    if (buffer1[i] != buffer2[i])
                        break;
                    i++;
                }

                // On equal names, or whenever stream1's deciding byte isn't smaller, stream2's
                // record is written first.
                if (buffer1[i] < buffer2[i])
                {
                    outStream.Write(buffer1, 0, completeBufferSize1);
                    count1--;
                    if (count1 == 0)
                    {
                        outStream.Write(buffer2, 0, completeBufferSize2);
                        stream2.CopyTo(outStream);
                        return;
                    }
                    completeBufferSize1 = RecordUtils.GetBlock(stream1, ref buffer1);
                    length1U = (int)(BitConverter.ToUInt32(buffer1, 12) & 0xff) + 36;
                }
                else
                {
                    outStream.Write(buffer2, 0, completeBufferSize2);
                    count2--;
                    if (count2 == 0)
                    {
                        outStream.Write(buffer1, 0, completeBufferSize1);
                        stream1.CopyTo(outStream);
                        return;
                    }
                    completeBufferSize2 = RecordUtils.GetBlock(stream2, ref buffer2);
                    length2U = (int)(BitConverter.ToUInt32(buffer2, 12) & 0xff) + 36;
                }
            }
        }

        #endregion

        #region BinaryHeapNode
        /// <summary>
        /// A merge tree node stored in an array. Left and Right are indices of its children, or the
        /// array length for a leaf, and Value is the merge action the node runs.
        /// </summary>
        private class Node<T>
        {
            /// <summary>
            /// Set when the parent node is built, so only the root keeps -1.
            /// </summary>
            public int Parent { get; set; }
            public int Left { get; }
            public int Right { get; }
            public T Value { get; }

            public Node(int left, int right, T value, int parent = -1)
            {
                Left = left;
                Right = right;
                Value = value;
                Parent = parent;
            }
        }
        #endregion
    }


}
