using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace BaseLib.Forms
{
    public static class FormUtils
    {
        /// <summary>
        /// The one-letter codes of the "Type" row of the matrix text format, in the order of the
        /// groups of the column selector: main (expression), numerical, categorical, text and
        /// multi-numerical.
        /// </summary>
        private static readonly string[] typeCodes = { "E", "N", "C", "T", "M" };

        /// <summary>
        /// Names whose words mark a text column (identifiers and descriptions).
        /// </summary>
        private static readonly string[] textWords =
        {
            "name", "names", "id", "ids", "identifier", "accession", "accessions", "description", "gene", "genes",
            "protein", "proteins", "sequence", "symbol", "label", "title", "header", "headers"
        };

        private static readonly string[] numericPrefixes =
        {
            "score", "q-value", "pep", "mol. weight", "sequence coverage", "sequence length", "peptides", "unique peptides",
            "razor + unique peptides", "ms/ms count", "number of"
        };

        private static readonly string[] categoricalNames = { "reverse", "potential contaminant", "contaminant", "only identified by site" };

        /// <summary>
        /// The scale of the screen against the standard 96 dpi.
        /// </summary>
        public static float GetDpiScale(Graphics g) => g.DpiX / 96f;

        /// <summary>
        /// Puts item i into the group that <paramref name="types"/>[i] names: by the group's name
        /// (any case) or by the type code (E, N, C, T or M for the groups in that order).
        /// </summary>
        public static void SelectExact(IList<string> names, IList<string> types, MultiListSelectorControl c)
        {
            for (int i = 0; i < Math.Min(names.Count, types.Count); i++)
            {
                string type = types[i]?.Trim() ?? "";
                int group = Array.FindIndex(c.GroupNames, n => string.Equals(n, type, StringComparison.OrdinalIgnoreCase));
                if (group < 0) group = Array.IndexOf(typeCodes, type.ToUpperInvariant());
                if (group >= 0 && group < c.GroupNames.Length) c.SetSelected(group, i, true);
            }
        }

        /// <summary>
        /// Guesses the group of each item from its name: known flag columns (e.g. "Reverse") are
        /// categorical, known count and score columns numerical, names with words such as "name",
        /// "id" or "protein" text, and all others main. Groups are taken in the order main,
        /// numerical, categorical, text.
        /// </summary>
        public static void SelectHeuristic(IList<string> names, MultiListSelectorControl c)
        {
            for (int i = 0; i < names.Count; i++)
            {
                int group = GuessGroup(names[i] ?? "");
                if (group < c.GroupNames.Length) c.SetSelected(group, i, true);
            }
        }

        private static int GuessGroup(string name)
        {
            string lower = name.Trim().ToLowerInvariant();
            if (categoricalNames.Contains(lower)) return 2;
            if (numericPrefixes.Any(lower.StartsWith)) return 1;
            string[] words = lower.Split(new[] { ' ', '_', '-', '.', '(', ')', '[', ']', '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Any(textWords.Contains)) return 3;
            return 0;
        }
    }
}
