using BaseLibS.Param;
using PerseusApi.Generic;
using PerseusLibS.Data;

namespace PerseusLibS.Api.PluginApi
{
    /// <summary>
    /// A plug-in that draws a view over several data objects of any type.
    /// </summary>
    public interface IVisualization : IActivityWithHeading
    {
        Parameters GetParameters(InternalData[] inputData, ref string errString);

        /// <summary>
        /// The data object (of type <see cref="DataType2.Visualization"/>) that the window shows.
        /// </summary>
        IData2 CreateVisualization(InternalData[] inputData, Parameters param, ProcessInfo processInfo);
    }
}
