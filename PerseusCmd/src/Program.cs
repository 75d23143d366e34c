/*
 * Runs Perseus workflow .xml files named on the command line, one group per argument, and can
 * report each file as a TeamCity test. Main turns each argument into a label and its .xml files,
 * runs a group's files in parallel through RunWorkflow, and waits for them before it starts the
 * next group. RunWorkflow returns each file with an error text and stack trace, both empty on
 * success.
 */
using CommandLine;
using JetBrains.TeamCity.ServiceMessages.Write.Special;
using PerseusCmdLib;
using PerseusCmdLib.Impl;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace PerseusCmd
{
    class Program
    {
        static void Main(string[] args)
        {
            // This starts empty, so if parsing fails and WithParsed never runs, the loop below
            // does nothing.
            IEnumerable<(string,IEnumerable<string>)> workflowLists = new (string,IEnumerable<string>)[0];
            bool teamcity = false;
            Parser.Default.ParseArguments<CommandLineOptions>(args).WithParsed(options =>
            {
                teamcity = options.Teamcity;
                // Select is lazy, so the paths are expanded only when the foreach below enumerates
                // them.
                workflowLists = options.Workflows.Select(folderOrFile =>
                {
                    if (Directory.Exists(folderOrFile))
                    {
                        // Only the folder's top-level files with a .xml extension in any case are
                        // taken, so "A.XML" counts but files in subfolders do not.
                        return (folderOrFile,Directory.EnumerateFiles(folderOrFile).Where(path => Path.GetExtension(path).Equals(".xml", StringComparison.OrdinalIgnoreCase)));
                    }
                    else
                    {
                        // A file argument without a .xml extension yields an empty list, so its
                        // group runs nothing but still opens an empty suite when reporting.
                        return (folderOrFile,(IEnumerable<string>)(Path.GetExtension(folderOrFile).Equals(".xml", StringComparison.OrdinalIgnoreCase) ? new[] { folderOrFile } : new string[0]));
                    }
                });
            });
            using (ITeamCityWriter writer = new TeamCityServiceMessages().CreateWriter())
            {
                foreach ((string folder, IEnumerable<string> workflows) in workflowLists)
                {
                    // ToArray starts every workflow in the group before the wait. Without it, the
                    // lazy Select would call RunWorkflow again when the tasks are enumerated
                    // below.
                    var tasks = workflows.Select(RunWorkflow).ToArray();
                    Task.WaitAll(tasks);
                    //write team city reports for folder
                    if (teamcity)
                    using (var testSuite = writer.OpenTestSuite(folder))
                    {
                        foreach (var task in tasks)
                        {
                            (string workflowFile, string error, string stackTrace) = task.Result;
                            // A test that has no failure written to it is reported as passed when
                            // it is disposed.
                            using (var test = testSuite.OpenTest(workflowFile))
                            {
                                if (!string.IsNullOrEmpty(error))
                                {
                                    test.WriteFailed(error, stackTrace);
                                }
                            }
                        }
                    }
                }
            }
        }

        private static async Task<(string workflowFile, string error, string stackTrace)> RunWorkflow(string workflowFile)
        {
            try
            {
                var dataRepository = new DataRepository();
                var analysisRepository = new AnalysisRepository();
                var workflowData = await Task.Run(() => Helper.ReadWorkflow(workflowFile));

                await Helper.RunWorkflow(workflowData, dataRepository, analysisRepository, new PerseusConstantsPluginManager());

                // The session is saved next to the workflow, so "run.xml" becomes "run.xml.sps".
                var sessionFile = workflowFile + ".sps";
                await Task.Run(() => Helper.SaveSession(workflowData, dataRepository, analysisRepository, sessionFile));

                return (workflowFile,string.Empty, string.Empty);
            }
            catch (Exception e)
            {
                // A failed unit arrives as an AggregateException; any other error (a missing file,
                // a failed save) is wrapped so that it is reported the same way.
                AggregateException ag = e as AggregateException ?? new AggregateException(e);
                StringBuilder error = new StringBuilder();
                StringBuilder traces = new StringBuilder();
                // Returning true marks each inner exception as handled, so Handle does not rethrow
                // and every message is collected.
                ag.Handle(ex =>
                {
                    error.AppendLine(ex.Message);
                    traces.AppendLine(ex.StackTrace);
                    return true;
                });
                return (workflowFile,error.ToString(), traces.ToString());
            }
        }
    }
}
