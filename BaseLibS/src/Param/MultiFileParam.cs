using System;
using System.Linq;

namespace BaseLibS.Param
{
    /// <summary>
    /// Several file paths; as text they are separated by '|'. A dropped file is added.
    /// </summary>
    [Serializable]
    public class MultiFileParam : Parameter<string[]>
    {
        public MultiFileParam(string name) : base(name)
        {
            Value = new string[0];
        }

        private MultiFileParam() : this(null) { }

        public string Filter { get; set; }
        public override bool IsDropTarget => true;
        public override void Drop(string file) => Value = Value.Concat(new[] { file }).ToArray();
    }
}
