/*
 * Defines what the command-line parser fills in: an off-by-default TeamCity reporting switch and
 * the positional workflow folders or files.
 */
using CommandLine;
using System.Collections.Generic;

namespace PerseusCmd
{
    class CommandLineOptions
    {
        [Option(Default = false, HelpText = "Report teamcity unit test control strings.")]
        public bool Teamcity { get; set; }

        [Value(0, HelpText = "Folder with, or direct .xml files to run.")]
        public IEnumerable<string> Workflows { get; set; }
    }
}
