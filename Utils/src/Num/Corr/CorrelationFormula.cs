using System;
using System.Collections.Generic;
using System.Linq;
using BaseLibS.Num.Test;

namespace Utils.Num.Corr
{
    /// <summary>
    /// A measure of association between two vectors, or its p-value. Calculate gets the full
    /// vectors (which may hold NaN) and their intersection from <see cref="CalcIntersect"/>.
    /// </summary>
    [Serializable]
    public abstract class CorrelationFormula
    {
        public abstract string Name { get; }

        /// <summary>
        /// The formulas offered for choice, their names in the same order, and the index of Pearson.
        /// </summary>
        public static readonly CorrelationFormula[] allTypes =
        {
            new PearsonCorrelation(), new PearsonPval(), new SpearmanCorrelation(), new SpearmanPval(),
            new AbsencePresenceEnrichment(), new AbsencePresencePval(), new LinearRegressionFormula()
        };

        public static readonly string[] allNames = allTypes.Select(t => t.Name).ToArray();

        public const int pearsonCorrInd = 0;

        /// <summary>
        /// The measure for the full vectors <paramref name="x"/>, <paramref name="y"/> and their
        /// valid pairs <paramref name="xIsect"/>, <paramref name="yIsect"/>. None of the formulas
        /// here depends on <paramref name="flag"/>.
        /// </summary>
        public abstract double Calculate(IList<double> x, IList<double> y, double[] xIsect, double[] yIsect, bool flag);

        /// <summary>
        /// The pairs (x[i], y[i]) in which both values are finite.
        /// </summary>
        public static void CalcIntersect(IList<double> x, IList<double> y, out double[] xIsect, out double[] yIsect)
        {
            int[] valid = Enumerable.Range(0, Math.Min(x.Count, y.Count)).Where(i => IsValid(x[i]) && IsValid(y[i])).ToArray();
            xIsect = valid.Select(i => x[i]).ToArray();
            yIsect = valid.Select(i => y[i]).ToArray();
        }

        protected static bool IsValid(double v) => !double.IsNaN(v) && !double.IsInfinity(v);

        /// <summary>
        /// Pearson's r; NaN for fewer than two pairs or a constant vector.
        /// </summary>
        protected static double Pearson(IList<double> x, IList<double> y)
        {
            int n = x.Count;
            if (n < 2) return double.NaN;
            double mx = x.Average();
            double my = y.Average();
            double sxy = 0, sxx = 0, syy = 0;
            for (int i = 0; i < n; i++)
            {
                sxy += (x[i] - mx) * (y[i] - my);
                sxx += (x[i] - mx) * (x[i] - mx);
                syy += (y[i] - my) * (y[i] - my);
            }
            return sxy / Math.Sqrt(sxx * syy);
        }

        /// <summary>
        /// The two-sided p-value of a correlation r of n pairs: t = r √((n-2)/(1-r²)) with n - 2
        /// degrees of freedom; NaN for fewer than three pairs.
        /// </summary>
        protected static double CorrelationPvalue(double r, int n)
        {
            if (n < 3 || double.IsNaN(r)) return double.NaN;
            double t = r * Math.Sqrt((n - 2) / Math.Max(0, 1 - r * r));
            return Math.Min(1, 2 * Distributions.StudentT(-Math.Abs(t), n - 2, true));
        }

        /// <summary>
        /// Ranks from 1, ties getting their mean rank.
        /// </summary>
        protected static double[] Ranks(IList<double> x)
        {
            int[] order = Enumerable.Range(0, x.Count).OrderBy(i => x[i]).ToArray();
            double[] ranks = new double[x.Count];
            for (int start = 0; start < order.Length;)
            {
                int end = start;
                while (end + 1 < order.Length && x[order[end + 1]] == x[order[start]]) end++;
                for (int k = start; k <= end; k++) ranks[order[k]] = 0.5 * (start + end) + 1;
                start = end + 1;
            }
            return ranks;
        }

        /// <summary>
        /// For the absence-presence measures: the columns where the first vector is valid, the
        /// first vector there, and whether the second one is present (valid) there.
        /// </summary>
        protected static void Presence(IList<double> x, IList<double> y, out double[] weights, out double[] present)
        {
            int[] valid = Enumerable.Range(0, Math.Min(x.Count, y.Count)).Where(i => IsValid(x[i])).ToArray();
            weights = valid.Select(i => x[i]).ToArray();
            present = valid.Select(i => IsValid(y[i]) ? 1.0 : 0.0).ToArray();
        }
    }

    /// <summary>
    /// Pearson's correlation coefficient of the valid pairs.
    /// </summary>
    [Serializable]
    public class PearsonCorrelation : CorrelationFormula
    {
        public override string Name => "Pearson";

        public override double Calculate(IList<double> x, IList<double> y, double[] xIsect, double[] yIsect, bool flag) =>
            Pearson(xIsect, yIsect);
    }

    /// <summary>
    /// The two-sided p-value of Pearson's correlation of the valid pairs (t-test).
    /// </summary>
    [Serializable]
    public class PearsonPval : CorrelationFormula
    {
        public override string Name => "Pearson p-value";

        public override double Calculate(IList<double> x, IList<double> y, double[] xIsect, double[] yIsect, bool flag) =>
            CorrelationPvalue(Pearson(xIsect, yIsect), xIsect.Length);
    }

    /// <summary>
    /// Spearman's rank correlation: Pearson's r of the ranks of the valid pairs.
    /// </summary>
    [Serializable]
    public class SpearmanCorrelation : CorrelationFormula
    {
        public override string Name => "Spearman";

        public override double Calculate(IList<double> x, IList<double> y, double[] xIsect, double[] yIsect, bool flag) =>
            Pearson(Ranks(xIsect), Ranks(yIsect));
    }

    /// <summary>
    /// The two-sided p-value of Spearman's rank correlation, by the t approximation.
    /// </summary>
    [Serializable]
    public class SpearmanPval : CorrelationFormula
    {
        public override string Name => "Spearman p-value";

        public override double Calculate(IList<double> x, IList<double> y, double[] xIsect, double[] yIsect, bool flag) =>
            CorrelationPvalue(Pearson(Ranks(xIsect), Ranks(yIsect)), xIsect.Length);
    }

    /// <summary>
    /// How much the presence of values in the second vector (a value that is not NaN) is enriched
    /// where the first vector is large: log2 of the presence rate weighted by the first vector over
    /// the plain presence rate, over the columns where the first vector is valid. With a 0/1 first
    /// vector this is log2(P(present | 1) / P(present)).
    /// </summary>
    [Serializable]
    public class AbsencePresenceEnrichment : CorrelationFormula
    {
        public override string Name => "Absence-presence enrichment";

        public override double Calculate(IList<double> x, IList<double> y, double[] xIsect, double[] yIsect, bool flag)
        {
            Presence(x, y, out double[] weights, out double[] present);
            double weighted = weights.Select((w, i) => w * present[i]).Sum() / weights.Sum();
            return Math.Log(weighted / present.Average(), 2);
        }
    }

    /// <summary>
    /// The two-sided p-value of the association between presence in the second vector and the
    /// first vector: the correlation t-test of the 0/1 presence indicator against the first vector.
    /// </summary>
    [Serializable]
    public class AbsencePresencePval : CorrelationFormula
    {
        public override string Name => "Absence-presence p-value";

        public override double Calculate(IList<double> x, IList<double> y, double[] xIsect, double[] yIsect, bool flag)
        {
            Presence(x, y, out double[] weights, out double[] present);
            return CorrelationPvalue(Pearson(weights, present), weights.Length);
        }
    }

    /// <summary>
    /// The slope of the least-squares line of the second vector on the first, over the valid pairs.
    /// </summary>
    [Serializable]
    public class LinearRegressionFormula : CorrelationFormula
    {
        public override string Name => "Linear regression";

        public override double Calculate(IList<double> x, IList<double> y, double[] xIsect, double[] yIsect, bool flag)
        {
            if (xIsect.Length < 2) return double.NaN;
            double mx = xIsect.Average();
            double my = yIsect.Average();
            double sxy = 0, sxx = 0;
            for (int i = 0; i < xIsect.Length; i++)
            {
                sxy += (xIsect[i] - mx) * (yIsect[i] - my);
                sxx += (xIsect[i] - mx) * (xIsect[i] - mx);
            }
            return sxy / sxx;
        }
    }
}
