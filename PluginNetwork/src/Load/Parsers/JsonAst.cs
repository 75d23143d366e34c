/*
 * Represents a parsed document as a tree: each value is a number, a string, or an ordered list of
 * key/value pairs whose values are themselves trees. Callers branch on the value's kind through
 * Match instead of casting.
 */
using System;
using System.Collections.Generic;

namespace PluginNetwork.Load.Parsers {
    /// <summary>
    /// A List keeps pairs in their insertion order and allows duplicate keys, so looking up a key
    /// means scanning the list.
    /// </summary>
    public class KeyValueListT : List<KeyValuePair<KeyT, OneOrManyT>> { }

    public abstract class OneOrManyT
    {
        public class OneNumericT : OneOrManyT
        {
            public double Value{ get; set; }
            public OneNumericT(double value) => Value = value;
            /// <summary>
            /// Each subclass calls only the callback for its own kind, so the other two delegates
            /// are never invoked and may be null.
            /// </summary>
            public override void Match(Action<OneNumericT> oneNumeric, Action<OneStringT> oneString, Action<ManyT> many) => oneNumeric(this);
            public override TResult Match<TResult>(Func<OneNumericT, TResult> oneNumeric, Func<OneStringT, TResult> oneString, Func<ManyT, TResult> many) => oneNumeric(this);
        }

        public class OneStringT : OneOrManyT
        {
            public string Value{ get; set; }
            public OneStringT(string value) => Value = value;
            public override void Match(Action<OneNumericT> oneNumeric, Action<OneStringT> oneString, Action<ManyT> many) => oneString(this);
            public override TResult Match<TResult>(Func<OneNumericT, TResult> oneNumeric, Func<OneStringT, TResult> oneString, Func<ManyT, TResult> many) => oneString(this);
        }

        public class ManyT : OneOrManyT
        {
            /// <summary>
            /// Nesting goes as deep as ManyT values contain further ManyT values.
            /// </summary>
            public KeyValueListT ValueList{ get; set; }
            public ManyT(KeyValueListT valueList) => ValueList = valueList;
            public override void Match(Action<OneNumericT> oneNumeric, Action<OneStringT> oneString, Action<ManyT> many) => many(this);
            public override TResult Match<TResult>(Func<OneNumericT, TResult> oneNumeric, Func<OneStringT, TResult> oneString, Func<ManyT, TResult> many) => many(this);
        }

        public abstract void Match(Action<OneNumericT> oneNumeric, Action<OneStringT> oneString, Action<ManyT> many);
        /// <summary>
        /// Returns the chosen callback's result. For example, count leaves by returning 1 for
        /// numbers and strings and, for ManyT, summing Match over ValueList.
        /// </summary>
        public abstract TResult Match<TResult>(Func<OneNumericT, TResult> oneNumeric, Func<OneStringT, TResult> oneString, Func<ManyT, TResult> many);
    }
}
