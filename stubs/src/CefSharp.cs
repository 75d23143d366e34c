// Stand-in for CefSharp (not served by NuGet; its browser engine is not rebuilt): the members
// the window calls at start and end, doing nothing, so that the window starts.
namespace CefSharp
{
    public enum LogSeverity
    {
        Default, Verbose, Info, Warning, Error, Disable
    }

    public class CefSettings
    {
        public LogSeverity LogSeverity { get; set; }
    }

    public static class CefSharpSettings
    {
        public static bool LegacyJavascriptBindingEnabled { get; set; }
    }

    public static class Cef
    {
        public static void EnableHighDPISupport() { }

        public static bool Initialize(CefSettings settings) => true;

        public static void Shutdown() { }
    }
}
