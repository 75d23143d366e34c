using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BaseLibS.Param;
using BaseLibS.Parse;
using PerseusApi.Utils;

namespace PerseusLibS
{
    /// <summary>
    /// The choice of which columns of a matrix text are main, numerical, categorical, text and
    /// multi-numerical, with the layout <see cref="PerseusUtils.ReadMatrix"/> reads. Its first
    /// value follows the "Type" annotation row of the text where there is one.
    /// </summary>
    [Serializable]
    public class PerseusPasteMatrixParam : Parameter<string[]>
    {
        protected string text;

        public PerseusPasteMatrixParam(string name, string text) : base(name)
        {
            this.text = text;
            Value = GetValue(text);
        }

        private PerseusPasteMatrixParam() : this(null, "") { }

        /// <summary>
        /// The table text the columns are read from.
        /// </summary>
        public string Text => text;

        public string Filter { get; set; }
        public IList<Parameters[]> FilterParameterValues { get; set; }

        private static string[] GetValue(string text)
        {
            Dictionary<string, string[]> annotationRows = new Dictionary<string, string[]>();
            string[] names = TabSep.GetColumnNames(new StreamReader(PerseusConstants.ToStream(text)), 0, PerseusUtils.commentPrefix,
                PerseusUtils.commentPrefixExceptions, annotationRows, PerseusConstants.GuessCsv(text) ? ',' : '\t');
            annotationRows.TryGetValue("Type", out string[] types);
            return new[] { string.Join(";", names) }.Concat(PerseusUtils.typeCodes.Select(code =>
                string.Join(";", Enumerable.Range(0, names.Length).Where(i => types != null && i < types.Length && types[i].Trim() == code)))).ToArray();
        }
    }
}
