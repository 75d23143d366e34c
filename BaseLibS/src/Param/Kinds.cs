/*
 * Concrete parameter kinds, each holding a typed Value set by its constructor. Each private
 * parameterless constructor serves Parameter.ReadXml, which creates the object through it and then
 * assigns Name, ValueText, Items and the sub-parameter sets. The choice kinds keep their item
 * texts in Values and expose them as Items, so the texts travel with the value in workflow files.
 * The kinds with sub-parameters hold one Parameters set per choice, which ReadXml fills by index
 * through SetSubParameterSet.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BaseLibS.Param
{
    [Serializable]
    public class IntParam : Parameter<int>
    {
        /// <summary>
        /// Leaves the name null and Value at 0 until ReadXml assigns them.
        /// </summary>
        private IntParam() : base(null) { }

        public IntParam(string name, int value) : base(name)
        {
            Value = value;
        }
    }

    [Serializable]
    public class DoubleParam : Parameter<double>
    {
        private DoubleParam() : base(null) { }

        public DoubleParam(string name, double value) : base(name)
        {
            Value = value;
        }
    }

    [Serializable]
    public class BoolParam : Parameter<bool>
    {
        public BoolParam(string name) : this(name, false) { }

        public BoolParam(string name, bool value) : base(name)
        {
            Value = value;
        }

        private BoolParam() : base(null) { }
    }

    [Serializable]
    public class StringParam : Parameter<string>
    {
        public StringParam(string name) : this(name, "") { }

        public StringParam(string name, string value) : base(name)
        {
            Value = value;
        }

        /// <summary>
        /// Goes through the one-argument constructor, so Value starts as an empty string rather
        /// than null before ReadXml sets it.
        /// </summary>
        private StringParam() : this(null) { }
    }

    /// <summary>
    /// A file name; the first one of a set takes files dropped on the window.
    /// </summary>
    [Serializable]
    public class FileParam : Parameter<string>
    {
        public FileParam(string name) : this(name, "") { }

        public FileParam(string name, string value) : base(name)
        {
            Value = value;
        }

        private FileParam() : this(null) { }

        public string Filter { get; set; }
        public override bool IsDropTarget => true;
        /// <summary>
        /// A drop replaces the path, and because IsDropTarget is true this kind is listed by
        /// GetDropTargets.
        /// </summary>
        public override void Drop(string file) => Value = file;
    }

    [Serializable]
    public class SingleChoiceParam : Parameter<int>
    {
        public SingleChoiceParam(string name) : this(name, 0) { }

        public SingleChoiceParam(string name, int value) : base(name)
        {
            Value = value;
        }

        private SingleChoiceParam() : this(null) { }

        public IList<string> Values { get; set; } = new string[0];

        public override IList<string> Items
        {
            get => Values;
            set => Values = value;
        }

        /// <summary>
        /// An index outside the item list shows as an empty string: with Values {"A", "B"}, Value 1
        /// gives "B" and Value 2 gives "".
        /// </summary>
        public override string StringValue => Value >= 0 && Value < Values.Count ? Values[Value] : "";
    }

    [Serializable]
    public class MultiChoiceParam : Parameter<int[]>
    {
        public MultiChoiceParam(string name) : this(name, new int[0]) { }

        public MultiChoiceParam(string name, int[] value) : base(name)
        {
            Value = value;
        }

        private MultiChoiceParam() : this(null) { }

        public IList<string> Values { get; set; } = new string[0];

        public override IList<string> Items
        {
            get => Values;
            set => Values = value;
        }

        /// <summary>
        /// Whether an item may be chosen more than once.
        /// </summary>
        public bool Repeats { get; set; }

        /// <summary>
        /// Indices past the end of Values show as their number: with Values {"A", "B"} and Value
        /// {1, 3} the text is "B;3".
        /// </summary>
        public override string StringValue => string.Join(";", Value.Select(i => i < Values.Count ? Values[i] : i.ToString()));
    }

    /// <summary>
    /// Items sorted into bins: one index list per bin.
    /// </summary>
    [Serializable]
    public class MultiChoiceMultiBinParam : Parameter<int[][]>
    {
        /// <summary>
        /// Starts with no bins; as text the bins are joined by '|' and the indices within a bin by
        /// ';', so {{0, 2}, {1}} is written as "0;2|1".
        /// </summary>
        public MultiChoiceMultiBinParam(string name) : this(name, new int[0][]) { }

        public MultiChoiceMultiBinParam(string name, int[][] value) : base(name)
        {
            Value = value;
        }

        private MultiChoiceMultiBinParam() : this(null) { }

        public IList<string> Values { get; set; } = new string[0];

        public override IList<string> Items
        {
            get => Values;
            set => Values = value;
        }
        public IList<string> Bins { get; set; } = new string[0];
    }

    [Serializable]
    public class SingleChoiceWithSubParams : ParameterWithSubParams<int>
    {
        public SingleChoiceWithSubParams(string name) : this(name, 0) { }

        public SingleChoiceWithSubParams(string name, int value) : base(name)
        {
            Value = value;
        }

        private SingleChoiceWithSubParams() : this(null) { }

        public IList<string> Values { get; set; } = new string[0];

        public override IList<string> Items
        {
            get => Values;
            set => Values = value;
        }
        public IList<Parameters> SubParams { get; set; } = new Parameters[0];

        public override string StringValue => Value >= 0 && Value < Values.Count ? Values[Value] : "";

        /// <summary>
        /// Out of range gives a new empty set that is not stored, so changes made to it are lost.
        /// </summary>
        public override Parameters GetSubParameters() => Value >= 0 && Value < SubParams.Count ? SubParams[Value] : new Parameters();

        public override IList<Parameters> SubParameterSets => SubParams;

        /// <summary>
        /// Copies to a list because the default SubParams is a fixed-size array, pads missing slots
        /// with empty sets, then replaces the slot, so indices may arrive in any order; with one
        /// set and index 3, slots 1 and 2 become empty sets.
        /// </summary>
        public override void SetSubParameterSet(int index, Parameters parameters)
        {
            List<Parameters> sets = SubParams.ToList();
            while (sets.Count <= index) sets.Add(new Parameters());
            sets[index] = parameters;
            SubParams = sets;
        }
    }

    [Serializable]
    public class BoolWithSubParams : ParameterWithSubParams<bool>
    {
        public BoolWithSubParams(string name, bool value = false) : base(name)
        {
            Value = value;
        }

        private BoolWithSubParams() : this(null, false) { }

        public Parameters SubParamsFalse { get; set; } = new Parameters();
        public Parameters SubParamsTrue { get; set; } = new Parameters();

        public override Parameters GetSubParameters() => Value ? SubParamsTrue : SubParamsFalse;

        /// <summary>
        /// Builds a new array on each call with the false set first, so indices 0 and 1 written by
        /// WriteXml map back to the same sets in SetSubParameterSet.
        /// </summary>
        public override IList<Parameters> SubParameterSets => new[] { SubParamsFalse, SubParamsTrue };

        public override void SetSubParameterSet(int index, Parameters parameters)
        {
            // Index 0 sets the false branch; any other index sets the true branch.
            if (index == 0) SubParamsFalse = parameters; else SubParamsTrue = parameters;
        }
    }
}
