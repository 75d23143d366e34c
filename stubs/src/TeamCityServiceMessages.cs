// Stand-in for the TeamCity service-message writer (not served by NuGet): writes real
// ##teamcity[...] service messages to standard output, with TeamCity's escaping.
using System;

namespace JetBrains.TeamCity.ServiceMessages.Write.Special
{
    public interface ITeamCityWriter : IDisposable
    {
        ITeamCityWriter OpenTestSuite(string name);
        ITeamCityWriter OpenTest(string name);
        void WriteFailed(string message, string details);
    }

    public class TeamCityServiceMessages
    {
        public ITeamCityWriter CreateWriter()
        {
            return new Writer(null, null);
        }

        public static string Escape(string s)
        {
            // Only |, ', newline, carriage return, [ and ] are escaped here, while TeamCity's
            // service-message format also has escapes such as |x, |l and |p for the next-line,
            // line-separator and paragraph-separator characters, which this leaves as they are.
            return (s ?? "").Replace("|", "||").Replace("'", "|'").Replace("\n", "|n").Replace("\r", "|r")
                .Replace("[", "|[").Replace("]", "|]");
        }

        private class Writer : ITeamCityWriter
        {
            private readonly string closeMessage;
            private readonly string name;

            public Writer(string closeMessage, string name)
            {
                this.closeMessage = closeMessage;
                this.name = name;
            }

            private static Writer Open(string open, string close, string name)
            {
                Write(open, $"name='{Escape(name)}'");
                return new Writer(close, name);
            }

            private static void Write(string message, string attributes)
            {
                Console.Out.WriteLine($"##teamcity[{message} {attributes}]");
                Console.Out.Flush();
            }

            public ITeamCityWriter OpenTestSuite(string suiteName) => Open("testSuiteStarted", "testSuiteFinished", suiteName);

            public ITeamCityWriter OpenTest(string testName) => Open("testStarted", "testFinished", testName);

            public void WriteFailed(string message, string details)
            {
                Write("testFailed", $"name='{Escape(name)}' message='{Escape(message)}' details='{Escape(details)}'");
            }

            public void Dispose()
            {
                if (closeMessage != null)
                {
                    Write(closeMessage, $"name='{Escape(name)}'");
                }
            }
        }
    }
}
