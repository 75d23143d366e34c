/*
 * Loads a workflow graph from XML, runs it with tasks that follow its data dependencies, and saves
 * the result as a binary session file. RunWorkflow creates one task per computation unit; each
 * unit goes through Execute, which picks a method by the activity node's type. Each of those
 * methods wraps a lambda around ExecuteActivityNode, which finds the plug-in, reads inputs from
 * the data repository by (id, data type), runs the lambda and stores the outputs. The data and
 * analysis repositories are shared by all tasks: a unit can only read what an earlier unit stored
 * and recorded as an output node id, so units must run in the order the task continuations set.
 * SaveSession then writes the repositories and the workflow graph to one file.
 */
#region using

using PerseusApi.Document;
using PerseusApi.Generic;
using PerseusApi.Matrix;
using PerseusApi.Network;
using PerseusApi.Utils;
using PerseusLibS.Api;
using PerseusLibS.Data;
using PerseusLibS.Workflow;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BaseLibS.Param;
using System.Xml.Serialization;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using PerseusCmdLib.Api;

#endregion

namespace PerseusCmdLib
{
    /// <summary>
    /// Has only static members; all state lives in the workflow nodes and repositories passed in.
    /// </summary>
    public class Helper
    {

        #region tools
        /// <summary>
        /// Builds one SessionInfo from the static DataInfo.serial, every repository entry paired
        /// with its analysis results, and the workflow's edges and nodes. It then writes it with
        /// the shared BinaryFormatter, replacing any existing file at sessionFile.
        /// </summary>
        public static void SaveSession(IWorkflow workflow, IDataRepository dataRepository, IAnalysisRepository analysisRepository, String sessionFile)
        {
            SessionInfo sessionInfo = new SessionInfo()
            {
                Serial = DataInfo.serial,

                // By id, the order in which the data were made, as the concurrent repository
                // keeps no order.
                DataInfos = dataRepository.OrderBy(kv => kv.Key.Item1).Select(kv =>
                {
                    var val = kv.Value;
                    List<IAnalysisResult> res;
                    // Data with no analyses gets an empty list, so every DataInfo has a non-null
                    // result list.
                    if (!analysisRepository.TryGetValue(val, out res))
                    {
                        res = new List<IAnalysisResult>();
                    }
                    return new DataInfo(val, res);
                }).ToArray(),

                WorkflowData = new WorkflowData(new BaseLibS.Data.ThreadSafeHashSet<WorkflowEdge>(workflow.Edges),
                                                new BaseLibS.Data.ThreadSafeHashSet<WorkflowNode>(workflow),
                                                100, 100)
            };

            BinaryFormatter formatter = Utils.Serialization.BinaryFormatterFactory.Formatter;


            // FileMode.Create creates the file or truncates an existing one; the using block
            // closes it even if serialization throws.
            using (FileStream fs = new FileStream(sessionFile, FileMode.Create))
            {
                formatter.Serialize(fs, sessionInfo);
            }
        }
        /// <summary>
        /// Lambda type for the per-kind methods below. The returned array is matched by position to
        /// the unit's output nodes: main result first, then supplementary tables, then documents
        /// where the activity has them.
        /// </summary>
        public delegate IData2[] ExecuteActivity<T>(IData2[] inputs, T activity, Parameters parameters, ProcessInfo processInfo);
        
        #endregion

        #region workflow
        /// <summary>
        /// Chains a task for each unit returned by ComputationUnits, which gives input nodes,
        /// activity node and output nodes. The dictionary lookup requires every input node to have
        /// been produced by an earlier unit in that sequence, or it throws KeyNotFoundException.
        /// The returned task runs Task.WaitAll over all processing and analysis tasks, which
        /// rethrows as an AggregateException if any of them faulted or was canceled.
        /// </summary>
        public static Task RunWorkflow(WorkflowData workflow, IDataRepository dataRepository, IAnalysisRepository analysisRepository, IPluginManager pluginManager)
        {
            Dictionary<DataNode, Task> processingTasks = new Dictionary<DataNode, Task>();
            List<Task> analysisTasks = new List<Task>();
            var computationUnits = workflow.ComputationUnits().ToArray();
            foreach (var unit in computationUnits)
            {
                // Looks up the tasks that produce this unit's inputs; output nodes are registered
                // below only after their unit is scheduled.
                var inputTasks = unit.Item1.Select(input => processingTasks[input]).ToArray();
                // A unit without inputs, such as a load, starts at once. Otherwise it starts after
                // all producer tasks finish, and Unwrap turns the nested Task<Task<ProcessInfo>>
                // into one task.
                var processingTask = inputTasks.Length == 0 ? RunTask(unit, dataRepository, pluginManager) :
             Task.Factory.ContinueWhenAll(inputTasks, resolved => RunTask(unit, dataRepository, pluginManager)).Unwrap();
                // Every unit is awaited with the analyses, also one without output data nodes such as
                // a final export.
                analysisTasks.Add(processingTask);
            
                foreach (var output in unit.Item3)
                {
                    // Later units and this node's analyses wait on this task to know the node's
                    // data is in the repository.
                    processingTasks[output] = processingTask;
                    if (output.analysisParameters.Count > 0)
                    {
                        // With OnlyOnRanToCompletion the analyses run only after processing
                        // succeeded. If processing faulted, this continuation is canceled instead,
                        // and the final WaitAll reports it.
                        Task<List<ProcessInfo>> analysisTask = processingTask.ContinueWith(
      finishedTask => Helper.ExecuteAnalyses(output, dataRepository, analysisRepository,pluginManager), TaskContinuationOptions.OnlyOnRanToCompletion);
                        analysisTasks.Add(analysisTask);
                    }
                }
            }
            return Task.Factory.ContinueWhenAll(analysisTasks.ToArray(), Task.WaitAll);
        }
        #endregion

        #region execute
        /// <summary>
        /// Runs Execute on the thread pool and turns a non-empty ErrString into an exception. The
        /// task then faults, which cancels the analyses that depend on it and makes RunWorkflow's
        /// returned task fail.
        /// </summary>
        private static Task<ProcessInfo> RunTask(ValueTuple<DataNode[], ActivityNode, DataNode[]> unit, IDataRepository dataRepository, IPluginManager pluginManager)
        {
            return Task.Run(() =>
            {
                ProcessInfo processinfo = Helper.Execute(unit, dataRepository, pluginManager);
                if (!string.IsNullOrEmpty(processinfo.ErrString))
                {
                    throw new Exception(processinfo.ErrString);
                }
                return processinfo;
            });
        }
        /// <summary>
        /// Dispatches on the exact runtime type using ==, so an instance of a subclass of these
        /// node types is not matched and reaches the NotImplementedException. The load case drops
        /// the input nodes, because a load reads none.
        /// </summary>
        public static ProcessInfo Execute(ValueTuple<DataNode[], ActivityNode, DataNode[]> unit, IDataRepository dataRepository, IPluginManager pluginManager)
        {
            //we need this tweak here
            Type type = unit.Item2.GetType();

            if (type == typeof(LoadNode))
            {
                return ExecuteLoadNode(new ValueTuple<LoadNode, DataNode[]>((LoadNode)unit.Item2, unit.Item3), dataRepository, pluginManager);
            }
            if (type == typeof(ExportNode))
            {
                return ExecuteExportNode(new ValueTuple<DataNode[], ExportNode, DataNode[]>(unit.Item1, (ExportNode)unit.Item2, unit.Item3), dataRepository, pluginManager);
            }
            if (type == typeof(ProcessingNode))
            {
                return ExecuteProcessingNode(new ValueTuple<DataNode[], ProcessingNode, DataNode[]>(unit.Item1, (ProcessingNode)unit.Item2, unit.Item3), dataRepository, pluginManager);
            }
            if (type == typeof(FromMatrixNode))
            {
                return ExecuteFromMatrixNode(new ValueTuple<DataNode[], FromMatrixNode, DataNode[]>(unit.Item1, (FromMatrixNode)unit.Item2, unit.Item3), dataRepository, pluginManager);
            }
            if (type == typeof(MultiProcessingNode))
            {
                return ExecuteMultiProcessingNode(new ValueTuple<DataNode[], MultiProcessingNode, DataNode[]>(unit.Item1, (MultiProcessingNode)unit.Item2, unit.Item3), dataRepository, pluginManager);
            }
            if (type == typeof(MergeWithMatrixNode))
            {
                return ExecuteMergeWithMatrixNode(new ValueTuple<DataNode[], MergeWithMatrixNode, DataNode[]>(unit.Item1, (MergeWithMatrixNode)unit.Item2, unit.Item3), dataRepository, pluginManager);
            }
            throw new NotImplementedException(string.Format("{0} not implemented for workflow node of type {1}", "Execute", unit.Item2.GetType()));
        }
        /// <summary>
        /// Only matrix exports are handled. The first input is written out by the plug-in, and an
        /// empty result array is returned, so no output node is given data or an id.
        /// </summary>
        private static ProcessInfo ExecuteExportNode(ValueTuple<DataNode[], ExportNode, DataNode[]> unit, IDataRepository dataRepository, IPluginManager pluginManager)
        {
            var (inputNodes, activityNode, outputNodes) = unit;


            return ExecuteActivityNode<IExport>(new ValueTuple<DataNode[], ActivityNode, DataNode[]>(inputNodes, activityNode, outputNodes),
                //do the job
                (input, export, parameters, processinfo) =>
                {
                    DataType2 type = unit.Item2.DataType;
                    if (type == DataType2.Matrix)
                    {
                        IMatrixExport matrixExport = (IMatrixExport)export;
                        matrixExport.Export(parameters, (IMatrixData)input[0], processinfo);
                        return new IData2[0];
                    }
                    throw new NotImplementedException(string.Format("{0} not implemented for {1} of {2}.", "ExecuteLoadNode", "DataType2", unit.Item2.DataType));
                },
                dataRepository,
                pluginManager);
        }

        /// <summary>
        /// Expects the network as inputs[0] and the matrix as inputs[1], in the order of the unit's
        /// input nodes. The plug-in gets the results of Clone, not the stored objects.
        /// </summary>
        private static ProcessInfo ExecuteMergeWithMatrixNode(ValueTuple<DataNode[], MergeWithMatrixNode, DataNode[]> unit, IDataRepository dataRepository, IPluginManager pluginManager)
        {//network --matrix--> network
            var (inputNodes, activityNode, outputNodes) = unit;

            return ExecuteActivityNode<IMergeWithMatrix>(new ValueTuple<DataNode[], ActivityNode, DataNode[]>(inputNodes, activityNode, outputNodes),
                //do the job
                (inputs, processing, parameters, processInfo) =>
                {
                    DataType2 type = unit.Item2.DataType;
                    if (type == DataType2.Network)
                    {
                        var networkMergeWithMatrix = (INetworkMergeWithMatrix)processing;
                        var network = (INetworkData)inputs[0].Clone();
                        var matrix = (IMatrixData)inputs[1].Clone();


                        IData[] suppl = new IData[networkMergeWithMatrix.NumSupplTables]; // This will be filled with the supplementary tables. For example, the clustering results are added here.
                        INetworkData networkData = networkMergeWithMatrix.ProcessData(network, matrix, parameters, ref suppl, processInfo);  // This is the main analysis work
                        // The merged network goes to the first output node and each supplementary
                        // slot to the following ones. Slots the plug-in left null are skipped when
                        // storing.
                        IData2[] results = (new IData2[] { networkData }).Concat(suppl.Cast<IData2>()).ToArray();
                        return results;
                    }
                    throw new NotImplementedException(string.Format("{0} not implemented for {1} of {2}.", "ExecuteFromMatrix", "DataType2", unit.Item2.DataType));
                },
                dataRepository,
                pluginManager);
        }

        /// <summary>
        /// Clones every input and passes all of them together to one plug-in call. For example,
        /// three matrix inputs give one IMatrixData[] of length three.
        /// </summary>
        private static ProcessInfo ExecuteMultiProcessingNode(ValueTuple<DataNode[], MultiProcessingNode, DataNode[]> unit, IDataRepository dataRepository, IPluginManager pluginManager)
        {
            var (inputNodes, activityNode, outputNodes) = unit;

            return ExecuteActivityNode<IMultiProcessing>(new ValueTuple<DataNode[], ActivityNode, DataNode[]>(inputNodes, activityNode, outputNodes),
                //do the job
                (inputs, processing, parameters, processInfo) =>
                {
                    object[] clonedInputs = inputs.Select(input => input.Clone()).ToArray();

                    switch (unit.Item2.DataType)
                    {
                        case DataType2.Matrix:
                            {
                                var matrixMultiProcessing = (IMatrixMultiProcessing)processing;
                                // Matrix supplementary tables and documents start as empty objects
                                // that the plug-in fills in place. Untouched ones are therefore
                                // still stored. In the network branch the slots start null, and
                                // null slots are skipped.
                                var suppl = Enumerable.Range(0, matrixMultiProcessing.NumSupplTables).Select(_ => PerseusFactory.CreateMatrixData()).ToArray();
                                var documents = Enumerable.Range(0, matrixMultiProcessing.NumDocuments).Select(_ => PerseusFactory.CreateDocumentData()).ToArray();
                                var res = matrixMultiProcessing.ProcessData(clonedInputs.Cast<IMatrixData>().ToArray(), parameters, ref suppl, ref documents, processInfo);
                                var results = (new IData2[] { res }).Concat(suppl.Cast<IData2>()).Concat(documents.Cast<IData2>()).ToArray();
                                return results;
                            }
                        case DataType2.Network:
                            {
                                var networkMultiProcessing = (INetworkMultiProcessing)processing;
                                IData[] suppl = new IData[networkMultiProcessing.NumSupplTables];
                                INetworkData networkData = networkMultiProcessing.ProcessData(clonedInputs.Cast<INetworkData>().ToArray(), parameters, ref suppl, processInfo);  // This is the main analysis work
                                IData2[] results = (new IData2[] { networkData }).Concat(suppl.Cast<IData2>()).ToArray();
                                return results;
                            }
                        default:
                            throw new NotImplementedException(string.Format("{0} not implemented for {1} of {2}.", "ExecuteMultiProcessing", "DataType2", unit.Item2.DataType));
                    }
                },
                dataRepository,
                pluginManager);
        }

        /// <summary>
        /// Runs every analysis attached to a data node, pairing analysisNames[i] with
        /// analysisParameters[i]. The names list must be at least as long as the parameters list.
        /// The node's data is read with the id that ExecuteActivityNode recorded, so this must run
        /// after the producing unit succeeded. It is also cast to InternalData, whose
        /// AnalysisAction runs the analysis.
        /// </summary>
        private static List<ProcessInfo> ExecuteAnalyses(DataNode dataNode, IDataRepository dataRepository, IAnalysisRepository analysisRepository, IPluginManager pluginManager)
        {
            List<ProcessInfo> processInfos = new List<ProcessInfo>();
            for (int i = 0; i < dataNode.analysisParameters.Count; i++)
            {
                var analysis = pluginManager.GetActivity<IAnalysis>(dataNode.analysisNames[i]);

                InternalData data = (InternalData)dataRepository[Tuple.Create(dataNode.id, dataNode.DataType)];
                var parameters = dataNode.analysisParameters[i];
                // Each analysis gets its own ProcessInfo, with the thread count its plug-in
                // reports for these parameters.
                var processInfo = CreateProcessInfo(analysis, parameters);
                IAnalysisResult result = data.AnalysisAction(analysis, parameters, processInfo);
                // A failed analysis fails the workflow, as a failed processing does.
                if (!string.IsNullOrEmpty(processInfo.ErrString) || result == null)
                {
                    throw new Exception(string.IsNullOrEmpty(processInfo.ErrString) ? analysis.Name + " gave no result." : processInfo.ErrString);
                }
                // Analyses of different nodes run in parallel, each on its own key of the concurrent
                // repository.
                if (analysisRepository.ContainsKey(data))
                {
                    // A node with several analyses appends to the same list, in the order of its
                    // analysis entries.
                    analysisRepository[data].Add(result);
                }
                else
                {
                    ((IDictionary<IData2, List<IAnalysisResult>>)analysisRepository)[data] = new List<IAnalysisResult> { result };
                }
                // The ProcessInfo list is returned only when every analysis succeeded; the first
                // failure throws before the rest run.
                processInfos.Add(processInfo);
            }
            return processInfos;
        }

        /// <summary>
        /// Turns exactly one matrix input into a network; Single throws if the unit has zero or
        /// several inputs. The network starts empty and the plug-in fills it in place.
        /// </summary>
        private static ProcessInfo ExecuteFromMatrixNode(ValueTuple<DataNode[], FromMatrixNode, DataNode[]> unit, IDataRepository dataRepository, IPluginManager pluginManager)
        {//matrix --> network
            var (inputNodes, activityNode, outputNodes) = unit;

            return ExecuteActivityNode<IFromMatrix>(new ValueTuple<DataNode[], ActivityNode, DataNode[]>(inputNodes, activityNode, outputNodes),
                //do the job
                (inputs, processing, parameters, processInfo) =>
                {
                    var input = inputs.Single();
                    DataType2 type = unit.Item2.DataType;
                    if (type == DataType2.Network)
                    {
                        var networkFromMatrix = (INetworkFromMatrix)processing;
                        var matrix = (IMatrixData)input.Clone();
                        INetworkData network = PerseusFactory.CreateNetworkData();

                        // Create output data structure
                        IData[] suppl = new IData[networkFromMatrix.NumSupplTables]; // This will be filled with the supplementary tables. For example, the clustering results are added here.

                        networkFromMatrix.ProcessData(matrix, network, parameters, ref suppl, processInfo);  // This is the main analysis work
                        // Order of results: the new network first, then supplementary slots,
                        // matched to output nodes by position.
                        IData2[] results = (new IData2[] { network }).Concat(suppl.Cast<IData2>()).ToArray();
                        return results;
                    }
                    throw new NotImplementedException(string.Format("{0} not implemented for {1} of {2}.", "ExecuteFromMatrix", "DataType2", unit.Item2.DataType));
                },
                dataRepository,
                pluginManager);
        }

        /// <summary>
        /// Single-input processing; Single throws unless the unit has exactly one input node.
        /// Matrix and network data are handled by ProcessMatrixData and ProcessNetworkData; any
        /// other data type throws.
        /// </summary>
        private static ProcessInfo ExecuteProcessingNode(ValueTuple<DataNode[], ProcessingNode, DataNode[]> unit, IDataRepository dataRepository, IPluginManager pluginManager)
        {
            var (inputNodes, activityNode, outputNodes) = unit;

            return ExecuteActivityNode<IProcessing>(new ValueTuple<DataNode[], ActivityNode, DataNode[]>(inputNodes, activityNode, outputNodes),
                //do the job
                (inputs, processing, parameters, processInfo) =>
                {
                    var input = inputs.Single();
                    switch (unit.Item2.DataType)
                    {
                        case DataType2.Matrix:
                            return ProcessMatrixData(input, processing, parameters, processInfo);
                        case DataType2.Network:
                            return ProcessNetworkData(input, processing, parameters, processInfo);
                        default:
                            throw new NotImplementedException(string.Format("{0} not implemented for {1} of {2}.", "ExecuteProcessing", "DataType2", unit.Item2.DataType));
                    }
                },
                dataRepository,
                pluginManager);
        }

        /// <summary>
        /// Only matrix loads are handled. An empty matrix, and empty supplementary matrices and
        /// documents as many as the plug-in declares, are created first. LoadData fills them in
        /// place.
        /// </summary>
        private static ProcessInfo ExecuteLoadNode(ValueTuple<LoadNode, DataNode[]> unit, IDataRepository dataRepository, IPluginManager pluginManager)
        {
            // A load has no inputs, so an empty input array is passed and ExecuteActivityNode reads
            // nothing from the repository.
            return ExecuteActivityNode<IUpload>(new ValueTuple<DataNode[], ActivityNode, DataNode[]>(Enumerable.Empty<DataNode>().ToArray(), unit.Item1, unit.Item2),

                //do the job
                (inputs, upload, parameters, processinfo) =>
                {
                    DataType2 type = unit.Item1.DataType;
                    if (type == DataType2.Matrix)
                    {
                        IMatrixData mdata = PerseusFactory.CreateMatrixData();
                        IMatrixUpload matrixUpload = (IMatrixUpload)upload;
                        IMatrixData[] suppl = Enumerable.Range(0, matrixUpload.NumSupplTables).Select(_ => PerseusFactory.CreateMatrixData()).ToArray();
                        IDocumentData[] documents = Enumerable.Range(0, matrixUpload.NumDocuments).Select(_ => PerseusFactory.CreateDocumentData()).ToArray();
                        matrixUpload.LoadData(mdata, parameters, ref suppl, ref documents, processinfo);
                        return new IData2[] { mdata }.Concat(suppl.Cast<IData2>()).Concat(documents.Cast<IData2>()).ToArray();
                    }
                    throw new NotImplementedException(string.Format("{0} not implemented for {1} of {2}.", "ExecuteLoadNode", "DataType2", unit.Item1.DataType));
                },
            dataRepository,
            pluginManager);
        }

        /// <summary>
        /// Shared core of every kind. It resolves the plug-in by the node's Name, stores a new
        /// ProcessInfo on the activity node, and collects inputs by each input node's id and data
        /// type. Then it calls the lambda and, only if ErrString stays empty, stores the results.
        /// The same ProcessInfo is returned so RunTask can turn an error into an exception. On
        /// error nothing is stored and output node ids keep their old values.
        /// </summary>
        private static ProcessInfo ExecuteActivityNode<T>(ValueTuple<DataNode[], ActivityNode, DataNode[]> unit, ExecuteActivity<T> execute, IDataRepository dataRepository, IPluginManager pluginManager) where T : IActivity
        {
            var activity = pluginManager.GetActivity<T>(unit.Item2.Name);

            // The ProcessInfo is kept on the node itself, so the lambda, the error check and the
            // return value all use the same instance.
            unit.Item2.processInfo = CreateProcessInfo(activity, unit.Item2);

            IData2[] inputs = unit.Item1.Select(node => dataRepository[Tuple.Create(node.id, node.DataType)]).ToArray();

            IData2[] results = execute(inputs, activity, unit.Item2.parameters, unit.Item2.processInfo);

            if (String.IsNullOrEmpty(unit.Item2.processInfo.ErrString))
            {
                // Fill output nodes with actual data
                foreach (var (data, node) in results.Zip(unit.Item3, (data, node) => (data, node))) // if more data than nodes, they just get dropped. No exception.
                {
                    // A supplementary table that the plug-in left unset has no data to store.
                    if (data == null) continue;
                    ((IDictionary<Tuple<int, DataType2>, IData2>)dataRepository)[Tuple.Create(data.Id ,data.DataType2)] = data;
                    // The repository key comes from the data's own Id, not from the node. Writing
                    // that Id back into the node lets consumers and analyses later find the data
                    // with Tuple.Create(node.id, node.DataType).
                    node.id = data.Id;
                }
            }

            return unit.Item2.processInfo;
        }

        /// <summary>
        /// Asks the plug-in how many threads it may use for these parameters. Status and progress
        /// callbacks ignore their updates, so only ErrString reports back from a run.
        /// </summary>
        public static ProcessInfo CreateProcessInfo(IActivity activity, Parameters parameters)
        {
            var numThreads = activity.GetMaxThreads(parameters);
            return new ProcessInfo(new Settings(), status => { }, progress => { } , numThreads);
        }

        /// <summary>
        /// Same as above, using the parameters stored on the activity node.
        /// </summary>
        public static ProcessInfo CreateProcessInfo(IActivity activity, ActivityNode activityNode)
        {
            return CreateProcessInfo(activity, activityNode.parameters);
        }

        /// <summary>
        /// Clones the input and lets the plug-in change the clone in place. Empty supplementary
        /// matrices and documents are created first, as many as the plug-in declares. Results are
        /// the matrix, then supplementary tables, then documents; for example, one table and no
        /// documents gives two results.
        /// </summary>
        internal static IData2[] ProcessMatrixData(IData2 input, IProcessing processing, Parameters parameters, ProcessInfo processInfo)
        {
            IMatrixData matrix = (IMatrixData)input.Clone();
            var matrixProcessing = ((IMatrixProcessing)processing);
            IMatrixData[] suppl = Enumerable.Range(0, matrixProcessing.NumSupplTables).Select(_ => PerseusFactory.CreateMatrixData()).ToArray();
            IDocumentData[] documents = Enumerable.Range(0, matrixProcessing.NumDocuments).Select(_ => PerseusFactory.CreateDocumentData()).ToArray();
            matrixProcessing.ProcessData(matrix, parameters, ref suppl, ref documents, processInfo);
            IData2[] results = (new IData2[] { matrix }).Concat(suppl.Cast<IData2>()).Concat(documents.Cast<IData2>()).ToArray();
            return results;
        }

        /// <summary>
        /// Like ProcessMatrixData but without documents. Supplementary slots start null and stay
        /// null unless the plug-in sets them.
        /// </summary>
        internal static IData2[] ProcessNetworkData(IData2 input, IProcessing processing, Parameters parameters, ProcessInfo processInfo)
        {
            INetworkData network = (INetworkData)input.Clone();
            var networkProcessing = ((INetworkProcessing)processing);
            IData[] suppl = new IData[networkProcessing.NumSupplTables];
            networkProcessing.ProcessData(network, parameters, ref suppl, processInfo);
            IData2[] results = (new IData2[] { network }).Concat(suppl.Cast<IData2>()).ToArray();
            return results;
        }
        #endregion

        /// <summary>
        /// Deserializes the whole file into WorkflowData with XmlSerializer. Malformed XML raises
        /// InvalidOperationException from Deserialize, and a missing file raises from the
        /// StreamReader constructor. The reader is closed by the using block either way.
        /// </summary>
        public static WorkflowData ReadWorkflow(String workflowFile)
        {
            var xserializer = new XmlSerializer(typeof(WorkflowData));
            using (var rdr = new StreamReader(workflowFile))
            {
                WorkflowData workflow = (WorkflowData)xserializer.Deserialize(rdr);
                return workflow;
            }
        }
    }
}
