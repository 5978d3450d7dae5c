using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// The dialogs are answered on one shared display, so no two runs may overlap.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Runs a built exe of this folder under Mono, as its caller would, in its own working folder.
    /// </summary>
    static class Mono
    {
        /// <summary>
        /// Linux keeps only the low byte of an exit code: 1001 is seen as 233, 1602 as 66.
        /// </summary>
        public static int ExitCode(int iCode)
        {
            return iCode & 0xFF;
        }

        public static string NewFolder()
        {
            string sDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(sDir);
            return sDir;
        }

        /// <summary>
        /// Starts sExe with its own registry under sDir; Trace.WriteLine goes to its stderr.
        /// </summary>
        public static Process Start(string sDir, string sExe, params string[] sArgs)
        {
            ProcessStartInfo oInfo = new ProcessStartInfo("mono", string.Join(" ", new[] { Path.Combine(AppDomain.CurrentDomain.BaseDirectory, sExe) }.Concat(sArgs).Select(s => "\"" + s + "\"")));
            oInfo.WorkingDirectory = sDir;
            oInfo.UseShellExecute = false;
            oInfo.RedirectStandardError = true;
            oInfo.EnvironmentVariables["MONO_TRACE_LISTENER"] = "Console.Error";
            oInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(sDir, "registry");
            return Process.Start(oInfo);
        }

        public static int Run(string sDir, out string sErr, string sExe, params string[] sArgs)
        {
            using (Process oProcess = Start(sDir, sExe, sArgs))
            {
                sErr = oProcess.StandardError.ReadToEnd();
                oProcess.WaitForExit();
                return oProcess.ExitCode;
            }
        }

        /// <summary>
        /// Runs sExe and answers each dialog titled sTitle, in the order they come, with the next of
        /// sKeys ("Return" is OK, "Escape" is Cancel), as a user would. Returns the exit code; the
        /// height of each dialog that came is added to iHeights.
        /// </summary>
        public static int RunAnswering(string sDir, string sTitle, List<int> iHeights, string[] sKeys, out string sErr, string sExe, params string[] sArgs)
        {
            HashSet<string> oSeen = new HashSet<string>();
            using (Process oProcess = Start(sDir, sExe, sArgs))
            {
                try
                {
                    System.Threading.Tasks.Task<string> oErr = oProcess.StandardError.ReadToEndAsync();
                    while (!oProcess.WaitForExit(250))
                    {
                        foreach (string sId in Xdotool("search", "--onlyvisible", "--name", "^" + sTitle + "$").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            if (!oSeen.Add(sId))
                                continue;
                            System.Threading.Thread.Sleep(500);
                            iHeights.Add(int.Parse(Regex.Match(Xdotool("getwindowgeometry", sId), @"Geometry: \d+x(\d+)").Groups[1].Value));
                            Assert.True(oSeen.Count <= sKeys.Length, "unexpected dialog " + oSeen.Count);
                            Xdotool("key", "--window", sId, sKeys[oSeen.Count - 1]);
                        }
                    }
                    sErr = oErr.Result;
                    return oProcess.ExitCode;
                }
                finally
                {
                    if (!oProcess.HasExited)
                        oProcess.Kill();
                }
            }
        }

        private static string Xdotool(params string[] sArgs)
        {
            ProcessStartInfo oInfo = new ProcessStartInfo("xdotool", string.Join(" ", sArgs.Select(s => "\"" + s + "\"")));
            oInfo.UseShellExecute = false;
            oInfo.RedirectStandardOutput = true;
            oInfo.RedirectStandardError = true;
            using (Process oProcess = Process.Start(oInfo))
            {
                string sOut = oProcess.StandardOutput.ReadToEnd();
                oProcess.WaitForExit();
                return sOut;
            }
        }
    }
}
