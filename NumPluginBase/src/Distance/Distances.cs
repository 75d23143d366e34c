using BaseLibS.Api;
using BaseLibS.Param;

namespace NumPluginBase.Distance
{
    /// <summary>
    /// The choice of distance function offered by the clustering plug-ins.
    /// </summary>
    public static class Distances
    {
        private static readonly string[] names = { "Euclidean" };

        public static Parameter GetDistanceParameters(string help = "Distance function.", int paramNameWidth = 100,
            int totalWidth = 400)
        {
            return new SingleChoiceWithSubParams("Distance")
            {
                Values = names, SubParams = new[] { new Parameters() }, Help = help,
                ParamNameWidth = paramNameWidth, TotalWidth = totalWidth
            };
        }

        /// <summary>
        /// The distance chosen in the set that holds the parameter of <see cref="GetDistanceParameters"/>.
        /// </summary>
        public static IDistance GetDistanceFunction(Parameters parameters)
        {
            switch (parameters.GetParam<int>("Distance").Value)
            {
                default: return new EuclideanDistance();
            }
        }
    }
}
