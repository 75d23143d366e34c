namespace PerseusPluginLib.Utils
{
    /// <summary>
    /// Helpers shared by the matrix plug-ins.
    /// </summary>
    public static class PerseusPluginUtils
    {
    }
}
