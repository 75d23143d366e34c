/*
 * Keeps a workflow graph (nodes and edges in thread-safe sets), the data of its data nodes keyed
 * by id and type, and their analysis results, and runs plug-in steps on worker threads. Each
 * public Add method builds its inputs and hands a work delegate to Start. Start adds an activity
 * node, its input edges and an empty output node, then runs the work on a background thread that
 * names the results uniquely, ties them to nodes and passes them to the caller's addNewData.
 * Changed gives new nodes an insertion rank, lays the graph out by depth and raises
 * PerseusWorkflowModelChanged; it follows structural edits and may run on a worker thread. Within
 * this class both repositories are touched only while holding the lock on dataRepository, and the
 * rank map only under its own lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using BaseLibS.Data;
using BaseLibS.Param;
using PerseusApi.Document;
using PerseusApi.Generic;
using PerseusApi.Matrix;
using PerseusApi.Network;
using PerseusApi.Utils;
using PerseusLibS.Api;
using PerseusLibS.Api.PluginApi;
using PerseusLibS.Api.SequenceApi;
using PerseusLibS.Data;
using PerseusLibS.Data.Matrix;

namespace PerseusLibS.Workflow
{
    /// <summary>
    /// The model behind the window: the workflow graph, the data and analysis results of its
    /// data nodes, the selection, and the plug-in runs. Each run happens on a worker thread of its
    /// own and reports through the callbacks it is given (status, progress, new data, repaint,
    /// message), which the window marshals to its own thread.
    /// </summary>
    public class PerseusWorkflowModel : IWorkflow
    {
        /// <summary>
        /// The size of a drawn node and the gaps between nodes.
        /// </summary>
        public const int nodeWidth = 150;
        /// <summary>
        /// The layout multiplies these into positions: a row step is nodeHeight + verticalGap = 52
        /// pixels and a column step is nodeWidth + horizontalGap = 170 pixels, both starting at
        /// margin.
        /// </summary>
        public const int nodeHeight = 28;
        public const int horizontalGap = 20;
        public const int verticalGap = 24;
        public const int margin = 10;

        public string fileName = "Untitled";
        public string folderPath;

        /// <summary>
        /// Edges refer to their end nodes by reference and carry an index: the input position for
        /// an edge into an activity, the output position for an edge out of one, and the analysis
        /// result index for an edge out of a data node.
        /// </summary>
        public readonly ThreadSafeHashSet<WorkflowNode> nodes = new ThreadSafeHashSet<WorkflowNode>();
        public readonly ThreadSafeHashSet<WorkflowEdge> edges = new ThreadSafeHashSet<WorkflowEdge>();
        /// <summary>
        /// May hold nodes of any kind; the data-node helpers below filter out other kinds and
        /// disabled nodes.
        /// </summary>
        public readonly ThreadSafeHashSet<WorkflowNode> selectedNodes = new ThreadSafeHashSet<WorkflowNode>();

        /// <summary>
        /// Data by id and type; the same id may occur once per type.
        /// </summary>
        public readonly Dictionary<(int, DataType2), IData2> dataRepository = new Dictionary<(int, DataType2), IData2>();
        /// <summary>
        /// Keyed by the data object itself; position k of a list belongs to analysis k of that
        /// data's node, which is why RemoveAnalysis removes the same index from both places.
        /// </summary>
        public readonly Dictionary<IData2, List<IAnalysisResult>> analysisRepository = new Dictionary<IData2, List<IAnalysisResult>>();

        /// <summary>
        /// Raised on every change of the graph.
        /// </summary>
        public event EventHandler PerseusWorkflowModelChanged;

        /// <summary>
        /// Raised when the selection changes: whether the data tab of the node is to be brought
        /// forward, and the selected component.
        /// </summary>
        public event Action<bool, int> SelectionChanged;

        /// <summary>
        /// AnalysisRemoved carries the index that was taken off; DataRemoved is raised once for
        /// each removed data node, whether or not it had stored data.
        /// </summary>
        public event EventHandler<(DataType2 type, int id, int analysisIndex)> AnalysisRemoved;
        public event EventHandler<(DataType2 type, int id)> DataRemoved;

        /// <summary>
        /// Exposes the live edge set rather than a copy.
        /// </summary>
        public IEnumerable<WorkflowEdge> Edges => edges;

        /// <summary>
        /// Enumerating the model yields its nodes, which is how it serves as an IWorkflow.
        /// </summary>
        public IEnumerator<WorkflowNode> GetEnumerator() => nodes.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// The extent of the drawn graph.
        /// </summary>
        public int Width => nodes.Select(n => n.X + nodeWidth + margin).DefaultIfEmpty(0).Max();
        /// <summary>
        /// Like Width, the lowest node edge plus the margin, or 0 with no nodes; a node at Y = 62
        /// gives 62 + 28 + 10 = 100.
        /// </summary>
        public int Height => nodes.Select(n => n.Y + nodeHeight + margin).DefaultIfEmpty(0).Max();

        #region Graph

        /// <summary>
        /// Neither AddNode nor AddEdge raises anything; callers must call Changed afterwards so the
        /// new node gets a rank and a position.
        /// </summary>
        private void AddNode(WorkflowNode node)
        {
            nodes.Add(node);
        }

        private void AddEdge(WorkflowNode from, WorkflowNode to, int index)
        {
            edges.Add(new WorkflowEdge(from, to, index));
        }

        /// <summary>
        /// Lays the graph out in rows: each node one row below the lowest of its predecessors,
        /// the nodes of a row side by side in the order they were added.
        /// </summary>
        public void Relayout()
        {
            // RelayoutNodes reads the rank map, so it runs under its lock; Changed already holds
            // that lock when it calls here, which works because a monitor can be re-entered by the
            // same thread.
            lock (order) RelayoutNodes();
        }

        private void RelayoutNodes()
        {
            // Works on snapshots, so nodes or edges that a worker thread adds during the layout do
            // not disturb the enumeration.
            WorkflowNode[] all = nodes.ToArray();
            WorkflowEdge[] allEdges = edges.ToArray();
            Dictionary<WorkflowNode, int> depth = new Dictionary<WorkflowNode, int>();
            // Depth is the longest path from a node without predecessors, computed recursively and
            // memoized; for load A → processing P → data D the depths are 0, 1 and 2.
            int Depth(WorkflowNode n, int guard)
            {
                if (depth.TryGetValue(n, out int d)) return d;
                WorkflowNode[] preds = allEdges.Where(e => e.to == n).Select(e => e.from).ToArray();
                // A node without predecessors has depth 0. The guard counts recursion levels and
                // returns 0 once it exceeds the node count, which ends the recursion if the edges
                // ever form a cycle.
                d = preds.Length == 0 || guard > all.Length ? 0 : preds.Max(p => Depth(p, guard + 1)) + 1;
                // Memoizing means a node reached from several successors is computed once.
                depth[n] = d;
                return d;
            }
            // Sorting by rank first (unranked nodes last) fixes the order inside each row, because
            // LINQ's GroupBy keeps the source order of the elements within a group.
            foreach (IGrouping<int, WorkflowNode> row in all.OrderBy(n => order.TryGetValue(n, out long o) ? o : long.MaxValue)
                         .GroupBy(n => Depth(n, 0)))
            {
                int i = 0;
                foreach (WorkflowNode n in row)
                {
                    // The i-th node of row r lands at X = 10 + i·170 and Y = 10 + r·52; the third
                    // node of row 2 sits at (350, 114).
                    n.X = margin + i++ * (nodeWidth + horizontalGap);
                    n.Y = margin + row.Key * (nodeHeight + verticalGap);
                }
            }
        }

        /// <summary>
        /// The order in which nodes were added, for a stable layout.
        /// </summary>
        private readonly Dictionary<WorkflowNode, long> order = new Dictionary<WorkflowNode, long>();
        /// <summary>
        /// The counter is not reset by Clear, so ranks only ever grow and only their relative order
        /// matters.
        /// </summary>
        private long orderCounter;

        /// <summary>
        /// Called on the window's thread and from the finally blocks of worker threads, so handlers
        /// of PerseusWorkflowModelChanged can run on either.
        /// </summary>
        private void Changed()
        {
            foreach (WorkflowNode n in nodes)
            {
                lock (order)
                {
                    // Only nodes without a rank get one, so repeated calls keep the first rank;
                    // nodes added together get ranks in set enumeration order.
                    if (!order.ContainsKey(n)) order[n] = orderCounter++;
                }
            }
            lock (order) Relayout();
            // Raised after the layout, so listeners already see the new positions.
            PerseusWorkflowModelChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The node at a point of the drawn graph, or null.
        /// </summary>
        public WorkflowNode GetNodeAt(int x, int y) =>
            nodes.FirstOrDefault(n => x >= n.X && x < n.X + nodeWidth && y >= n.Y && y < n.Y + nodeHeight);

        /// <summary>
        /// Sorted by edge index, so an activity's inputs come back in the order they were given to
        /// Start; for a merge that is the data first, then the matrix.
        /// </summary>
        public WorkflowNode[] GetPredecessors(WorkflowNode node) =>
            edges.Where(e => e.to == node).OrderBy(e => e.index).Select(e => e.from).ToArray();

        /// <summary>
        /// For a data node the nodes made from analysis results come in result order; for an
        /// activity the main output (index 0) comes first.
        /// </summary>
        public WorkflowNode[] GetSuccessors(WorkflowNode node) =>
            edges.Where(e => e.from == node).OrderBy(e => e.index).Select(e => e.to).ToArray();

        /// <summary>
        /// A name no other data node has (data are looked up by name): the wanted one, or it with
        /// " (2)", " (3)", ... added.
        /// </summary>
        private string UniqueName(string name)
        {
            // Includes disabled data nodes and the node being renamed; Start clears a node's name
            // before calling here so that its old name is not counted against it.
            HashSet<string> used = new HashSet<string>(nodes.OfType<DataNode>().Select(n => n.Name));
            string result = name;
            // With "Result" and "Result (2)" both taken, the loop tries "Result (2)" and then
            // returns "Result (3)"; with no data nodes the name comes back unchanged.
            for (int i = 2; used.Contains(result); i++)
            {
                result = name + " (" + i + ")";
            }
            return result;
        }

        public void Clear()
        {
            // Running activities are told to stop before their nodes and data are dropped.
            Abort();
            nodes.Clear();
            edges.Clear();
            selectedNodes.Clear();
            lock (dataRepository)
            {
                dataRepository.Clear();
                analysisRepository.Clear();
            }
            // Ranks are dropped, but orderCounter keeps counting.
            lock (order) order.Clear();
            // Relays out the now empty graph and notifies; the selection event then reports no tab
            // switch and component 0.
            Changed();
            FireSelectionChange(false, 0);
        }

        /// <summary>
        /// Replaces the graph with that of a workflow file.
        /// </summary>
        public void SetData(WorkflowData data)
        {
            // Clear also empties both repositories, so the loaded data nodes have no stored data
            // until some is added for their ids and types.
            Clear();
            foreach (WorkflowNode node in data)
            {
                nodes.Add(node);
            }
            foreach (WorkflowEdge edge in data.Edges)
            {
                edges.Add(edge);
            }
            // Changed ranks the loaded nodes in the order the new set enumerates them.
            Changed();
        }

        public void WorkflowExport(string file)
        {
            // The sets are copied so that the serializer works on the state as it was at this
            // call, together with the current Width and Height.
            WorkflowData data = new WorkflowData(new ThreadSafeHashSet<WorkflowEdge>(edges), new ThreadSafeHashSet<WorkflowNode>(nodes),
                Width, Height);
            using (StreamWriter writer = new StreamWriter(file))
            {
                new XmlSerializer(typeof(WorkflowData)).Serialize(writer, data);
            }
        }

        #endregion

        #region Sessions

        /// <summary>
        /// Writes the version of this library, then the session (data, results and workflow).
        /// </summary>
        public void SaveSession(string file, Action<string> showMessage)
        {
            // Any failure while building or writing the session is reported through showMessage
            // instead of being thrown.
            try
            {
                SessionInfo info;
                // The snapshot is taken under the repository lock so the data and their result
                // lists match each other.
                lock (dataRepository)
                {
                    // Serial stores the current id counter; data without an entry in
                    // analysisRepository get an empty result list.
                    info = new SessionInfo
                    {
                        Serial = DataInfo.serial,
                        DataInfos = dataRepository.Values.Select(d =>
                            new DataInfo(d, analysisRepository.TryGetValue(d, out List<IAnalysisResult> r) ? r : new List<IAnalysisResult>())).ToArray(),
                        WorkflowData = new WorkflowData(new ThreadSafeHashSet<WorkflowEdge>(edges), new ThreadSafeHashSet<WorkflowNode>(nodes),
                            Width, Height)
                    };
                }
                // FileMode.Create overwrites an existing file.
                using (FileStream stream = new FileStream(file, FileMode.Create, FileAccess.Write))
                {
                    // The version string is written first, so a reader has to deserialize that
                    // string before it reads the SessionInfo.
                    global::Utils.Serialization.BinaryFormatterFactory.Formatter.Serialize(stream,
                        typeof(PerseusWorkflowModel).Assembly.GetName().Version.ToString());
                    global::Utils.Serialization.BinaryFormatterFactory.Formatter.Serialize(stream, info);
                }
            }
            catch (Exception e)
            {
                showMessage("Could not save the session: " + e.Message);
            }
        }

        /// <summary>
        /// Takes the graph and the id counter of a session; its data come with <see cref="AddData"/>.
        /// </summary>
        public void InitData(SessionInfo si)
        {
            // Only the graph and the counter are taken here; every stored datum comes later, one
            // DataInfo at a time, through AddData.
            Clear();
            if (si.WorkflowData != null)
            {
                foreach (WorkflowNode node in si.WorkflowData)
                {
                    nodes.Add(node);
                }
                foreach (WorkflowEdge edge in si.WorkflowData.Edges)
                {
                    edges.Add(edge);
                }
            }
            // Taking the larger value keeps the counter from falling back below ids that are
            // already in use, whichever of the two is higher.
            DataInfo.serial = Math.Max(si.Serial, DataInfo.serial);
            Changed();
        }

        /// <summary>
        /// Overwrites any entry with the same id and type and raises no change event.
        /// </summary>
        public void AddData(DataInfo info)
        {
            lock (dataRepository)
            {
                dataRepository[(info.Data.Id, info.Data.DataType2)] = info.Data;
                // ToList gives the repository a list of its own, which RemoveAnalysis may later
                // shorten.
                analysisRepository[info.Data] = info.Results.ToList();
            }
        }

        #endregion

        #region Data

        /// <summary>
        /// Registers new data; called before the window shows it, maybe off the window's thread.
        /// </summary>
        public void AddNewData(IData2 data, Action<string> showMessage)
        {
            // Only registers the data, replacing any entry with the same id and type; a node for
            // it is made by Start or by the caller.
            lock (dataRepository)
            {
                dataRepository[(data.Id, data.DataType2)] = data;
            }
        }

        /// <summary>
        /// Skips disabled nodes and returns the first match. Output nodes of a running activity
        /// have id -1 until their data arrive, so a real id never finds them early.
        /// </summary>
        public DataNode GetDataNode(int id, DataType2 type) =>
            nodes.OfType<DataNode>().FirstOrDefault(n => n.id == id && n.DataType == type && !n.IsDisabled);

        /// <summary>
        /// Same lookup as GetDataNode, in Try form.
        /// </summary>
        public bool TryGetDataNode(int id, DataType2 type, out DataNode node)
        {
            node = GetDataNode(id, type);
            return node != null;
        }

        /// <summary>
        /// Null when nothing is stored for the node's id and type; a stored object that is not
        /// InternalData makes the cast throw.
        /// </summary>
        private InternalData GetData(DataNode node)
        {
            lock (dataRepository)
            {
                return dataRepository.TryGetValue((node.id, node.DataType), out IData2 d) ? (InternalData)d : null;
            }
        }

        /// <summary>
        /// Counts only data nodes whose data are stored, so an output node still waiting for its
        /// activity does not count unless data with id -1 were registered.
        /// </summary>
        public bool HasDataOfType(DataType2 type) => nodes.OfType<DataNode>().Any(n => n.DataType == type && GetData(n) != null);

        /// <summary>
        /// The matrix of the data node of that name.
        /// </summary>
        public IMatrixData GetMatrixData(string name)
        {
            // Matches by name among matrix nodes, disabled ones included; names are unique when
            // the nodes are made through UniqueName.
            DataNode node = nodes.OfType<DataNode>().FirstOrDefault(n => n.Name == name && n.DataType == DataType2.Matrix);
            return node == null ? null : (IMatrixData)GetData(node);
        }

        /// <summary>
        /// Names without a node of that type, or without stored data, are dropped, so the result
        /// can be shorter than names; the order follows names.
        /// </summary>
        public InternalData[] GetMultiProcessingData(string[] names, DataType2 type) =>
            names.Select(name => nodes.OfType<DataNode>().FirstOrDefault(n => n.Name == name && n.DataType == type))
                .Where(n => n != null).Select(GetData).Where(d => d != null).ToArray();

        /// <summary>
        /// Same as GetMultiProcessingData, but a name may belong to data of any type.
        /// </summary>
        public InternalData[] GetVisualizationData(string[] names) =>
            names.Select(name => nodes.OfType<DataNode>().FirstOrDefault(n => n.Name == name))
                .Where(n => n != null).Select(GetData).Where(d => d != null).ToArray();

        /// <summary>
        /// A data node for data that the result <paramref name="resultIndex"/> of an analysis of
        /// <paramref name="inNode"/> made.
        /// </summary>
        public void AddDataFromAnalysis(IData2 data, DataNode inNode, int resultIndex)
        {
            // The edge index and the recorded result index are the same, so the analysis result k
            // of inNode points at this node.
            DataNode node = NewDataNode(data);
            AddNode(node);
            AddEdge(inNode, node, resultIndex);
            inNode.AddAnalysisResult(resultIndex, node);
            Changed();
        }

        /// <summary>
        /// The node shares the data's id through SetData; its name falls back to the type name,
        /// such as "Matrix", and is written back so that data and node carry the same unique name.
        /// </summary>
        private DataNode NewDataNode(IData2 data)
        {
            DataNode node = new DataNode { DataType = data.DataType2 };
            node.SetData(data);
            node.Name = UniqueName(string.IsNullOrEmpty(data.Name) ? data.DataType2.ToString() : data.Name);
            data.Name = node.Name;
            return node;
        }

        /// <summary>
        /// A matrix read from pasted text with the column choice of the parameter, added as a data
        /// node. Rows with fewer valid values in the main or numerical columns than their filter
        /// asks for are left out.
        /// </summary>
        public IData2 Paste(Action<string> status, Action<int> progress, PerseusPasteMatrixParam param, string text)
        {
            MatrixData mdata = new MatrixData { Name = "Pasted matrix", Origin = "Clipboard" };
            using (StreamReader reader = new StreamReader(PerseusConstants.ToStream(text)))
            {
                // param.Value holds the column names joined by ";" first, then one ";"-joined
                // index list per type code; the separator is a comma when the text looks like CSV,
                // a tab otherwise.
                PerseusUtils.ReadMatrix(mdata, reader, param.Value, PerseusConstants.GuessCsv(text) ? ',' : '\t');
            }
            // Filter(g) flattens the g-th group of filter parameters and takes the first
            // NumFilterParams. It yields null when no groups are set, when g is out of range or
            // when the group holds none; group 0 filters the main columns and group 1 the
            // numerical ones.
            NumFilterParams Filter(int group) => param.FilterParameterValues?.ElementAtOrDefault(group)?
                .SelectMany(p => p.ToArray()).OfType<NumFilterParams>().FirstOrDefault();
            NumFilterParams main = Filter(0), numerical = Filter(1);
            // A missing filter passes every row. For the numerical filter, row i's values are
            // gathered column by column from NumericColumns; a row is kept only if it passes both
            // filters.
            int[] keep = Enumerable.Range(0, mdata.RowCount).Where(i => (main == null || main.Passes(mdata.Values.GetRow(i))) &&
                (numerical == null || numerical.Passes(mdata.NumericColumns.Select(c => c[i]).ToArray()))).ToArray();
            // Rows are extracted only when some were dropped, which leaves an unfiltered paste
            // untouched.
            if (keep.Length < mdata.RowCount)
            {
                mdata.ExtractRows(keep);
            }
            AddNode(NewDataNode(mdata));
            Changed();
            // The reported count is taken after filtering.
            status("Pasted " + mdata.RowCount + " rows.");
            return mdata;
        }

        #endregion

        #region Selection

        /// <summary>
        /// Disabled data nodes and nodes of other kinds are left out.
        /// </summary>
        public DataNode[] GetSelectedDataNodes() => selectedNodes.OfType<DataNode>().Where(n => !n.IsDisabled).ToArray();

        public DataNode[] GetSelectedDataNodes(DataType2 type) => GetSelectedDataNodes().Where(n => n.DataType == type).ToArray();

        /// <summary>
        /// With ["a", null] the distinct values are "a" and "" (two), so the result is ""; an empty
        /// array gives a distinct count of 0, so dataNodes[0] is never read.
        /// </summary>
        public string GetCommonAltName(DataNode[] dataNodes) =>
            dataNodes.Select(n => n.altName ?? "").Distinct().Count() == 1 ? dataNodes[0].altName ?? "" : "";

        /// <summary>
        /// Same rule as GetCommonAltName, applied to descriptions.
        /// </summary>
        public string GetCommonDescription(DataNode[] dataNodes) =>
            dataNodes.Select(n => n.description ?? "").Distinct().Count() == 1 ? dataNodes[0].description ?? "" : "";

        public void FireSelectionChange(bool updateTable, int selectedIndex) => SelectionChanged?.Invoke(updateTable, selectedIndex);

        /// <summary>
        /// A click on a node (or on empty space, null): selects it alone, or with
        /// <paramref name="add"/> adds it to the selection or takes it out. The data tab follows.
        /// </summary>
        public void SelectNode(WorkflowNode node, bool add)
        {
            // Without add the selection is replaced: it is cleared, then the node (if any) is
            // added, so a click on empty space leaves nothing selected.
            if (!add)
            {
                selectedNodes.Clear();
            }
            // With add, Remove returns true for a node that was already selected, so a second
            // click takes it out; otherwise the node goes in.
            if (node != null && (!add || !selectedNodes.Remove(node)))
            {
                selectedNodes.Add(node);
            }
            // The tab is brought forward even when the node was just taken out; a data node
            // reports its shown component (negative values become 0), every other node reports 0.
            FireSelectionChange(true, node is DataNode d ? Math.Max(0, d.selectedComponent) : 0);
        }

        /// <summary>
        /// Selects the node of the data shown in a tab, and its component.
        /// </summary>
        public void SelectFromData(int id, DataType2 type, int selectedIndex)
        {
            // Does nothing when no enabled node holds that data.
            DataNode node = GetDataNode(id, type);
            if (node == null)
            {
                return;
            }
            selectedNodes.Clear();
            selectedNodes.Add(node);
            FireSelectionChange(false, selectedIndex);
        }

        /// <summary>
        /// Both completions walk the graph from the current selection, downstream by successors or
        /// upstream by predecessors.
        /// </summary>
        public void CompleteSetectionDownstream() => CompleteSelection(GetSuccessors);

        public void CompleteSelectionUpstream() => CompleteSelection(GetPredecessors);

        private void CompleteSelection(Func<WorkflowNode, WorkflowNode[]> next)
        {
            // A breadth-first walk: only nodes newly added to the selection are queued, so each
            // node is expanded at most once and the walk ends even on a cycle.
            Queue<WorkflowNode> queue = new Queue<WorkflowNode>(selectedNodes);
            while (queue.Count > 0)
            {
                foreach (WorkflowNode n in next(queue.Dequeue()))
                {
                    if (selectedNodes.Add(n))
                    {
                        queue.Enqueue(n);
                    }
                }
            }
            FireSelectionChange(false, 0);
        }

        /// <summary>
        /// Removes the selected nodes and every node downstream of them (which would lose their
        /// input), with their edges and data. A selected data node whose shown component is an
        /// analysis loses only that analysis, with the nodes made from its result.
        /// </summary>
        public void RemoveSelectedNodes(Action<string> showMessage, Func<string, bool> confirm)
        {
            // Works on a snapshot so later changes to the selection do not alter this run.
            WorkflowNode[] selected = selectedNodes.ToArray();
            if (selected.Length == 0)
            {
                showMessage("Please select the nodes to remove.");
                return;
            }
            // Component 0 is the data itself, and components 1 to the analysis count are the
            // analyses, so a shown component of 2 means analysis index 1.
            bool ShowsAnalysis(WorkflowNode n) => n is DataNode d && d.selectedComponent >= 1 && d.selectedComponent <= d.analysisNames.Count;
            DataNode[] analysisOwners = selected.Where(ShowsAnalysis).Cast<DataNode>().ToArray();
            // Selected nodes that do not show an analysis go, together with the nodes made from
            // each shown analysis's result.
            HashSet<WorkflowNode> removed = new HashSet<WorkflowNode>(selected.Where(n => !ShowsAnalysis(n))
                .Concat(analysisOwners.SelectMany(d => d.AnalysisResults(d.selectedComponent - 1))));
            // An owner that is itself being removed loses its analyses with its node, so it is not
            // handled as an owner.
            analysisOwners = analysisOwners.Where(d => !removed.Contains(d)).ToArray();
            // The prompt names "N nodes" for a multiple selection, "<analysis> of <node>" for a
            // single node showing an analysis, and the node's name otherwise.
            string what = selected.Length > 1 ? selected.Length + " nodes" :
                analysisOwners.Length == 1 ? $"{analysisOwners[0].analysisNames[analysisOwners[0].selectedComponent - 1]} of {selected[0].Name}" :
                selected[0].Name;
            // If one selected data node shows an analysis whose result made two nodes, below is 2
            // and the prompt reads "Remove … and the 2 nodes made from it?".
            int below = removed.Count(n => !selected.Contains(n));
            if (!confirm(below == 0 ? $"Remove {what}?" : $"Remove {what} and the {below} node{(below == 1 ? "" : "s")} made from it?"))
            {
                return;
            }
            // Analyses go first, while selectedComponent still points at them, since
            // RemoveAnalysis resets it to 0.
            foreach (DataNode d in analysisOwners)
            {
                RemoveAnalysis(d, d.selectedComponent - 1);
            }
            foreach (WorkflowNode node in removed)
            {
                RemoveNode(node);
            }
            selectedNodes.Clear();
            Changed();
            FireSelectionChange(false, 0);
        }

        private void RemoveNode(WorkflowNode node)
        {
            if (node is ActivityNode a && a.running)
            {
                // A running activity is stopped before its node disappears.
                a.processInfo?.Abort();
            }
            nodes.Remove(node);
            lock (order) order.Remove(node);
            // The matching edges are copied first so that the set is not changed while it is being
            // enumerated.
            foreach (WorkflowEdge e in edges.Where(e => e.from == node || e.to == node).ToArray())
            {
                edges.Remove(e);
            }
            if (node is DataNode dataNode)
            {
                // Other data nodes may list this node as an analysis result; that reference is
                // dropped.
                foreach (DataNode d in nodes.OfType<DataNode>())
                {
                    d.ForgetAnalysisResult(dataNode);
                }
                lock (dataRepository)
                {
                    // The stored data and their analysis list go together, found by the node's id
                    // and type.
                    if (dataRepository.TryGetValue((dataNode.id, dataNode.DataType), out IData2 data))
                    {
                        dataRepository.Remove((dataNode.id, dataNode.DataType));
                        analysisRepository.Remove(data);
                    }
                }
                DataRemoved?.Invoke(this, (dataNode.DataType, dataNode.id));
            }
        }

        /// <summary>
        /// Takes analysis <paramref name="index"/> off the node; the outputs of later analyses
        /// move down by one, their edges too.
        /// </summary>
        private void RemoveAnalysis(DataNode node, int index)
        {
            // Only edges from the node to data nodes with a higher index shift down: with analyses
            // 0, 1 and 2, removing 1 turns the edge index 2 into 1, while the edge with index 1
            // goes with its node.
            node.RemoveAnalysis(index);
            foreach (WorkflowEdge e in edges.Where(e => e.from == node && e.to is DataNode && e.index > index).ToArray())
            {
                edges.Remove(e);
                // The edge is replaced by a new one with an index one lower rather than changed in
                // place.
                edges.Add(new WorkflowEdge(e.from, e.to, e.index - 1));
            }
            lock (dataRepository)
            {
                if (dataRepository.TryGetValue((node.id, node.DataType), out IData2 data) &&
                    analysisRepository.TryGetValue(data, out List<IAnalysisResult> results) && index < results.Count)
                {
                    results.RemoveAt(index);
                }
            }
            // The node goes back to showing its data, since the shown analysis is gone.
            node.selectedComponent = 0;
            AnalysisRemoved?.Invoke(this, (node.DataType, node.id, index));
        }

        /// <summary>
        /// Stops the selected running activity after asking.
        /// </summary>
        public void CancelSelectedActivity(Action<string> showMessage, Func<string, bool> confirm)
        {
            // Each running activity in the selection is confirmed on its own, and declining one
            // does not skip the others.
            ActivityNode[] running = selectedNodes.OfType<ActivityNode>().Where(a => a.running).ToArray();
            if (running.Length == 0)
            {
                showMessage("Please select a running activity.");
                return;
            }
            foreach (ActivityNode a in running)
            {
                if (confirm($"Stop {a.Name}?"))
                {
                    a.processInfo?.Abort();
                }
            }
        }

        /// <summary>
        /// Stops every running activity.
        /// </summary>
        public void Abort()
        {
            // Stops without asking; Clear relies on this.
            foreach (ActivityNode a in nodes.OfType<ActivityNode>().Where(a => a.running))
            {
                a.processInfo?.Abort();
            }
        }

        #endregion

        #region Activities

        /// <summary>
        /// Adds a step with its input and output nodes, then runs it on a worker thread. On success
        /// the outputs are filled in order (the main one first, then supplementary tables and
        /// documents, which get nodes of their own) and each goes to <paramref name="addNewData"/>;
        /// an error goes to <paramref name="showMessage"/>.
        /// </summary>
        private void Start(ActivityNode activityNode, IActivity activity, Parameters parameters, DataNode[] inputs,
            DataType2 outType, string outName, bool keepDataName, Action<string> status, Action<int> progress, Action<IData2> addNewData,
            Action repaint, Action<string> showMessage, Func<ProcessInfo, IData2[]> work)
        {
            // Everything up to the thread start runs on the calling thread, so the activity and
            // its inputs appear in the graph at once.
            activityNode.Name = activity.Name;
            activityNode.parameters = parameters;
            AddNode(activityNode);
            // Input edges carry the position of each input, which GetPredecessors sorts by.
            for (int i = 0; i < inputs.Length; i++)
            {
                AddEdge(inputs[i], activityNode, i);
            }
            DataNode main = null;
            // A null outName means no output node is made here; the results then go straight to
            // addNewData, as visualizations and exports do.
            if (outName != null)
            {
                // The output node waits with id -1 until its data arrive, so that id lookups do
                // not find it yet.
                main = new DataNode { DataType = outType, Name = UniqueName(outName), id = -1 };
                AddNode(main);
                AddEdge(activityNode, main, 0);
            }
            // The ProcessInfo carries the status and progress callbacks and the thread limit the
            // activity gives for these parameters.
            ProcessInfo processInfo = new ProcessInfo(new Settings(), status, progress, activity.GetMaxThreads(parameters));
            activityNode.processInfo = processInfo;
            activityNode.running = true;
            activityNode.error = null;
            // Called before the thread starts so the running activity and its empty output are
            // shown right away.
            Changed();
            Thread thread = new Thread(() =>
            {
                Stopwatch watch = Stopwatch.StartNew();
                try
                {
                    status(activity.Name + "...");
                    IData2[] results = work(processInfo);
                    activityNode.timeSpan = watch.Elapsed;
                    activityNode.running = false;
                    // A reported error is stored on the node and shown, and no results are taken;
                    // the return still runs the finally block, and the output node keeps id -1.
                    if (!string.IsNullOrEmpty(processInfo.ErrString))
                    {
                        activityNode.error = processInfo.ErrString;
                        showMessage(processInfo.ErrString);
                        return;
                    }
                    for (int i = 0; i < results.Length; i++)
                    {
                        IData2 data = results[i];
                        // Null results are skipped, so a null main result leaves the waiting
                        // output node empty.
                        if (data == null) continue;
                        if (outName == null)
                        {
                            addNewData(data);
                            continue;
                        }
                        // Result 0 fills the waiting node, and every other result gets a new node
                        // with edge index i; a matrix upload with two supplementary tables and one
                        // document yields results [main, s1, s2, d1] and edges 0 to 3.
                        DataNode node = i == 0 ? main : null;
                        if (node == null)
                        {
                            node = new DataNode { DataType = data.DataType2 };
                            AddNode(node);
                            AddEdge(activityNode, node, i);
                        }
                        // The main result keeps its own name only when keepDataName is set and it
                        // has one, otherwise it takes outName; other results keep their own name
                        // or get outName plus their index, so output 2 of "Join" becomes "Join 2".
                        string name = i == 0 ? (keepDataName && !string.IsNullOrEmpty(data.Name) ? data.Name : outName) :
                            string.IsNullOrEmpty(data.Name) ? outName + " " + i : data.Name;
                        // Clearing the name first keeps the node's old name from counting as taken
                        // in UniqueName.
                        node.Name = null;
                        node.Name = UniqueName(name);
                        data.Name = node.Name;
                        // The real id and type are set only now, which makes the node findable by
                        // GetDataNode; the type may differ from outType.
                        node.id = data.Id;
                        node.DataType = data.DataType2;
                        addNewData(data);
                    }
                    status(activity.Name + " done.");
                }
                catch (ThreadAbortException)
                {
                    Thread.ResetAbort();
                    activityNode.error = "Stopped.";
                    status(activity.Name + " stopped.");
                }
                catch (Exception e)
                {
                    activityNode.error = e.Message;
                    showMessage(activity.Name + ": " + e.Message);
                }
                finally
                {
                    // Repeated here so that the error paths also get a time and leave the running
                    // state; progress is reset and the graph is refreshed from the worker thread.
                    activityNode.timeSpan = watch.Elapsed;
                    activityNode.running = false;
                    progress(0);
                    Changed();
                    repaint();
                }
            }) { IsBackground = true, Name = activity.Name };
            processInfo.RegisterThread(thread);
            thread.Start();
        }

        /// <summary>
        /// Throws on the calling thread, before anything is added, if the data have no enabled
        /// node.
        /// </summary>
        private DataNode InputNode(IData2 data, DataType2 type) =>
            GetDataNode(data.Id, type) ?? throw new InvalidOperationException($"The data {data.Name} has no node.");

        /// <summary>
        /// n fresh objects from create; for n = 0 an empty array.
        /// </summary>
        private static T[] New<T>(int n, Func<T> create) => Enumerable.Range(0, n).Select(_ => create()).ToArray();

        public void AddUpload(Action<string> status, Action<int> progress, InternalData data, IUpload upload, Parameters parameters,
            Action<IData2> addNewData, Action repaint, Action<string> showMessage)
        {
            // The window's own column choice becomes the plain kind that workflow files know.
            parameters = new Parameters(parameters.ToArray().Select(p => p is PerseusPasteMatrixParam m && p.GetType() != typeof(PerseusPasteMatrixParam)
                ? new PerseusPasteMatrixParam(m.Name, "") { Value = m.Value } : p).ToArray());
            // An upload has no input edges and keeps the name the loaded data carry.
            Start(new LoadNode { DataType = data.DataType2 }, upload, parameters, new DataNode[0], data.DataType2, upload.Name, true,
                status, progress, addNewData, repaint, showMessage, pi =>
                {
                    IData[] more = new IData[0];
                    switch (upload)
                    {
                        case IMatrixUpload m:
                            // The prepared arrays are passed by ref, so the plug-in may replace
                            // them; the outputs are read from whatever arrays it leaves.
                            IMatrixData[] suppl = New(m.NumSupplTables, PerseusFactory.CreateMatrixData);
                            IDocumentData[] docs = New(m.NumDocuments, PerseusFactory.CreateDocumentData);
                            m.LoadData((IMatrixData)data, parameters, ref suppl, ref docs, pi);
                            more = suppl.Cast<IData>().Concat(docs).ToArray();
                            break;
                        case INetworkUpload n:
                            // Other data types get an array of nulls that the plug-in fills;
                            // entries it leaves null are skipped by Start.
                            more = new IData[n.NumSupplTables];
                            n.LoadData((INetworkData)data, parameters, ref more, pi);
                            break;
                        case IDocumentUpload d:
                            more = new IData[d.NumSupplTables];
                            d.LoadData((IDocumentData)data, parameters, ref more, pi);
                            break;
                        case ISequenceUpload s:
                            more = new IData[s.NumSupplTables];
                            s.LoadData((ISequenceData)data, parameters, ref more, pi);
                            break;
                        default:
                            throw new NotSupportedException($"{upload.Name} cannot load {data.DataType2} data.");
                    }
                    if (string.IsNullOrEmpty(data.Name)) data.Name = upload.Name;
                    // The loaded data come first, so they fill the waiting output node; the extra
                    // outputs follow in array order.
                    return new IData2[] { data }.Concat(more.Cast<IData2>()).ToArray();
                });
        }

        public void AddProcessing(Action<string> status, Action<int> progress, InternalData data, IProcessing processing,
            Parameters parameters, Action<IData2> addNewData, Action repaint, Action<string> showMessage, DataType2 type)
        {
            Start(new ProcessingNode { DataType = type }, processing, parameters, new[] { InputNode(data, type) }, type,
                processing.Name, false, status, progress, addNewData, repaint, showMessage, pi =>
                {
                    // The processing works on a clone, and the clone becomes the output, so the
                    // input node's data stay as they were.
                    IData2 copy = (IData2)data.Clone();
                    IData[] more;
                    switch (processing)
                    {
                        case IMatrixProcessing m:
                            IMatrixData[] suppl = New(m.NumSupplTables, PerseusFactory.CreateMatrixData);
                            IDocumentData[] docs = New(m.NumDocuments, PerseusFactory.CreateDocumentData);
                            m.ProcessData((IMatrixData)copy, parameters, ref suppl, ref docs, pi);
                            more = suppl.Cast<IData>().Concat(docs).ToArray();
                            break;
                        case INetworkProcessing n:
                            more = new IData[n.NumSupplTables];
                            n.ProcessData((INetworkData)copy, parameters, ref more, pi);
                            break;
                        case IDocumentProcessing d:
                            more = new IData[d.NumSupplTables];
                            d.ProcessData((IDocumentData)copy, parameters, ref more, pi);
                            break;
                        case ISequenceProcessing s:
                            more = new IData[s.NumSupplTables];
                            s.ProcessData((ISequenceData)copy, parameters, ref more, pi);
                            break;
                        default:
                            throw new NotSupportedException($"{processing.Name} cannot process {type} data.");
                    }
                    return new[] { copy }.Concat(more.Cast<IData2>()).ToArray();
                });
        }

        public void AddToMatrix(Action<string> status, Action<int> progress, InternalData data, IToMatrix processing,
            Parameters parameters, Action<IData2> addNewData, Action repaint, Action<string> showMessage, DataType2 type)
        {
            Start(new ToMatrixNode { DataType = type }, processing, parameters, new[] { InputNode(data, type) }, DataType2.Matrix,
                processing.Name, false, status, progress, addNewData, repaint, showMessage, pi =>
                {
                    // The output matrix starts empty and is filled by the plug-in from a clone of
                    // the input.
                    IMatrixData outData = PerseusFactory.CreateMatrixData();
                    // Sized by the plug-in's count of supplementary tables; the matrix branch
                    // replaces it with its own tables and documents.
                    IData[] more = new IData[processing.NumSupplTables];
                    switch (processing)
                    {
                        case IMatrixToMatrix m:
                            IMatrixData[] suppl = New(m.NumSupplTables, PerseusFactory.CreateMatrixData);
                            IDocumentData[] docs = New(m.NumDocuments, PerseusFactory.CreateDocumentData);
                            m.ProcessData((IMatrixData)data.Clone(), outData, parameters, ref suppl, ref docs, pi);
                            more = suppl.Cast<IData>().Concat(docs).ToArray();
                            break;
                        case INetworkToMatrix n:
                            n.ProcessData((INetworkData)data.Clone(), outData, parameters, ref more, pi);
                            break;
                        case IDocumentToMatrix d:
                            d.ProcessData((IDocumentData)data.Clone(), outData, parameters, ref more, pi);
                            break;
                        case ISequenceToMatrix s:
                            s.ProcessData((ISequenceData)data.Clone(), outData, parameters, ref more, pi);
                            break;
                        default:
                            throw new NotSupportedException($"{processing.Name} cannot be run on {type} data.");
                    }
                    return new IData2[] { outData }.Concat(more.Cast<IData2>()).ToArray();
                });
        }

        public void AddFromMatrix(Action<string> status, Action<int> progress, IMatrixData mdata, IFromMatrix processing,
            Parameters parameters, Action<IData2> addNewData, Action repaint, Action<string> showMessage, DataType2 type,
            InternalData dataOut)
        {
            // The input edge comes from the matrix's node, while the output node takes the type of
            // dataOut, which the caller creates and the plug-in fills.
            Start(new FromMatrixNode { DataType = type }, processing, parameters, new[] { InputNode(mdata, DataType2.Matrix) },
                dataOut.DataType2, processing.Name, false, status, progress, addNewData, repaint, showMessage, pi =>
                {
                    IMatrixData input = (IMatrixData)mdata.Clone();
                    IData[] more = new IData[processing.NumSupplTables];
                    switch (processing)
                    {
                        case IMatrixFromMatrix m:
                            IMatrixData[] suppl = New(m.NumSupplTables, PerseusFactory.CreateMatrixData);
                            IDocumentData[] docs = New(m.NumDocuments, PerseusFactory.CreateDocumentData);
                            m.ProcessData(input, (IMatrixData)dataOut, parameters, ref suppl, ref docs, pi);
                            more = suppl.Cast<IData>().Concat(docs).ToArray();
                            break;
                        case INetworkFromMatrix n:
                            n.ProcessData(input, (INetworkData)dataOut, parameters, ref more, pi);
                            break;
                        case IDocumentFromMatrix d:
                            d.ProcessData(input, (IDocumentData)dataOut, parameters, ref more, pi);
                            break;
                        case ISequenceFromMatrix s:
                            s.ProcessData(input, (ISequenceData)dataOut, parameters, ref more, pi);
                            break;
                        default:
                            throw new NotSupportedException($"{processing.Name} cannot make {dataOut.DataType2} data.");
                    }
                    return new IData2[] { dataOut }.Concat(more.Cast<IData2>()).ToArray();
                });
        }

        public void AddMergeWithMatrix(Action<string> status, Action<int> progress, InternalData data, IMatrixData mdata,
            IMergeWithMatrix processing, Parameters parameters, Action<IData2> addNewData, Action repaint,
            Action<string> showMessage, DataType2 type)
        {
            // Two inputs: the data on edge 0 and the matrix on edge 1.
            Start(new MergeWithMatrixNode { DataType = type }, processing, parameters,
                new[] { InputNode(data, type), InputNode(mdata, DataType2.Matrix) }, type, processing.Name, false, status, progress,
                addNewData, repaint, showMessage, pi =>
                {
                    IMatrixData matrix = (IMatrixData)mdata.Clone();
                    IData[] more = new IData[processing.NumSupplTables];
                    IData2 result;
                    switch (processing)
                    {
                        case IMatrixMergeWithMatrix m:
                            IMatrixData[] suppl = New(m.NumSupplTables, PerseusFactory.CreateMatrixData);
                            IDocumentData[] docs = New(m.NumDocuments, PerseusFactory.CreateDocumentData);
                            // The output is whatever object the plug-in returns, not necessarily
                            // one of the clones passed in.
                            result = m.ProcessData((IMatrixData)data.Clone(), matrix, parameters, ref suppl, ref docs, pi);
                            more = suppl.Cast<IData>().Concat(docs).ToArray();
                            break;
                        case INetworkMergeWithMatrix n:
                            result = n.ProcessData((INetworkData)data.Clone(), matrix, parameters, ref more, pi);
                            break;
                        case IDocumentMergeWithMatrix d:
                            result = d.ProcessData((IDocumentData)data.Clone(), matrix, parameters, ref more, pi);
                            break;
                        case ISequenceMergeWithMatrix s:
                            result = s.ProcessData((ISequenceData)data.Clone(), matrix, parameters, ref more, pi);
                            break;
                        default:
                            throw new NotSupportedException($"{processing.Name} cannot be run on {type} data.");
                    }
                    return new[] { result }.Concat(more.Cast<IData2>()).ToArray();
                });
        }

        public void AddMultiProcessing(Action<string> status, Action<int> progress, InternalData[] data,
            IMultiProcessing processing, Parameters parameters, Action<IData2> addNewData, Action repaint,
            Action<string> showMessage, DataType2 type)
        {
            // Each input's edge index is its position in data.
            Start(new MultiProcessingNode { DataType = type }, processing, parameters, data.Select(d => InputNode(d, type)).ToArray(),
                type, processing.Name, false, status, progress, addNewData, repaint, showMessage, pi =>
                {
                    IData[] more = new IData[processing.NumSupplTables];
                    IData2 result;
                    switch (processing)
                    {
                        case IMatrixMultiProcessing m:
                            IMatrixData[] suppl = New(m.NumSupplTables, PerseusFactory.CreateMatrixData);
                            IDocumentData[] docs = New(m.NumDocuments, PerseusFactory.CreateDocumentData);
                            // Every input is cloned before being handed over.
                            result = m.ProcessData(data.Select(d => (IMatrixData)d.Clone()).ToArray(), parameters, ref suppl, ref docs, pi);
                            more = suppl.Cast<IData>().Concat(docs).ToArray();
                            break;
                        case INetworkMultiProcessing n:
                            result = n.ProcessData(data.Select(d => (INetworkData)d.Clone()).ToArray(), parameters, ref more, pi);
                            break;
                        case IDocumentMultiProcessing d:
                            result = d.ProcessData(data.Select(x => (IDocumentData)x.Clone()).ToArray(), parameters, ref more, pi);
                            break;
                        case ISequenceMultiProcessing s:
                            result = s.ProcessData(data.Select(x => (ISequenceData)x.Clone()).ToArray(), parameters, ref more, pi);
                            break;
                        default:
                            throw new NotSupportedException($"{processing.Name} cannot be run on {type} data.");
                    }
                    return new[] { result }.Concat(more.Cast<IData2>()).ToArray();
                });
        }

        public void AddVisualization(Action<string> status, Action<int> progress, InternalData[] data, IVisualization visualization,
            Parameters parameters, Action<IData2> addNewData, Action repaint, Action<string> showMessage)
        {
            // With a null outName, Start hands each result to the callback below instead of to an
            // output node it made.
            VisualizationNode activityNode = new VisualizationNode { DataType = DataType2.Visualization };
            Start(activityNode, visualization, parameters, data.Select(d => InputNode(d, d.DataType2)).ToArray(),
                DataType2.Visualization, null, true, status, progress, result =>
                {
                    VisualizationDataNode node = new VisualizationDataNode
                    {
                        DataType = DataType2.Visualization, parameters = parameters, timeSpan = activityNode.timeSpan
                    };
                    node.SetData(result);
                    node.Name = UniqueName(string.IsNullOrEmpty(result.Name) ? visualization.Name : result.Name);
                    result.Name = node.Name;
                    AddNode(node);
                    AddEdge(activityNode, node, 0);
                    addNewData(result);
                }, repaint, showMessage, pi => new[] { visualization.CreateVisualization(data, parameters, pi) });
        }

        public void AddExport(Action<string> status, Action<int> progress, InternalData data, IExport export, Parameters parameters,
            Action repaint, Action<string> showMessage)
        {
            DataType2 type = data.DataType2;
            // An export makes no output: outName is null, the result callback does nothing and the
            // data are passed as they are, not cloned.
            Start(new ExportNode { DataType = type }, export, parameters, new[] { InputNode(data, type) }, type, null, false, status,
                progress, _ => { }, repaint, showMessage, pi =>
                {
                    switch (export)
                    {
                        case IMatrixExport m:
                            m.Export(parameters, (IMatrixData)data, pi);
                            break;
                        case INetworkExport n:
                            n.Export(parameters, (INetworkData)data, pi);
                            break;
                        case IDocumentExport d:
                            d.Export(parameters, (IDocumentData)data, pi);
                            break;
                        case ISequenceExport s:
                            s.Export(parameters, (ISequenceData)data, pi);
                            break;
                        default:
                            throw new NotSupportedException($"{export.Name} cannot export {type} data.");
                    }
                    // No results, so Start only reports "done".
                    return new IData2[0];
                });
        }

        /// <summary>
        /// Records the analysis on the data node, runs it on a worker thread and hands the result
        /// to <paramref name="finished"/>; a failed analysis is taken off the node again.
        /// </summary>
        public void AddAnalysis(Action<string> status, Action<int> progress, InternalData data, IAnalysis analysis, Parameters parameters,
            Action<IAnalysisResult> finished, Action repaint, Action<string> showMessage, DataType2 type)
        {
            // Throws before the analysis is recorded if the data have no enabled node.
            DataNode node = InputNode(data, type);
            int index;
            // The three lists grow together under the node's lock, so one index addresses the
            // name, parameters and time of the same analysis; with two analyses already present,
            // index is 2.
            lock (node)
            {
                node.analysisNames.Add(analysis.Name);
                node.analysisParameters.Add(parameters);
                node.analysisTimeSpans.Add(TimeSpan.Zero);
                index = node.analysisNames.Count - 1;
            }
            // The new analysis is shown before it runs.
            Changed();
            ProcessInfo processInfo = new ProcessInfo(new Settings(), status, progress, analysis.GetMaxThreads(parameters));
            Thread thread = new Thread(() =>
            {
                Stopwatch watch = Stopwatch.StartNew();
                string error = null;
                try
                {
                    status(analysis.Name + "...");
                    IAnalysisResult result = data.AnalysisAction(analysis, parameters, processInfo);
                    // An error reported by ProcessInfo wins; a null result is also treated as an
                    // error.
                    error = processInfo.ErrString ?? (result == null ? analysis.Name + " gave no result." : null);
                    // The time is written at the index captured when the analysis was recorded.
                    node.analysisTimeSpans[index] = watch.Elapsed;
                    if (string.IsNullOrEmpty(error))
                    {
                        // finished receives only a successful result.
                        finished(result);
                        status(analysis.Name + " done.");
                    }
                }
                catch (ThreadAbortException)
                {
                    Thread.ResetAbort();
                    error = analysis.Name + " stopped.";
                }
                catch (Exception e)
                {
                    error = analysis.Name + ": " + e.Message;
                }
                finally
                {
                    if (!string.IsNullOrEmpty(error))
                    {
                        lock (node)
                        {
                            // A failed or stopped analysis is taken off the node again; the bound
                            // check covers a list that has meanwhile grown shorter.
                            if (index < node.analysisNames.Count) node.RemoveAnalysis(index);
                        }
                        showMessage(error);
                    }
                    // Always runs, so progress resets and the graph refreshes whatever the
                    // outcome.
                    progress(0);
                    Changed();
                    repaint();
                }
            }) { IsBackground = true, Name = analysis.Name };
            processInfo.RegisterThread(thread);
            thread.Start();
        }

        #endregion
    }
}
