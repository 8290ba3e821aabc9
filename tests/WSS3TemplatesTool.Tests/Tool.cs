using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace ValneRex.PEM.SharePoint.WSS3TemplatesTool.Tests
{
    /// <summary>
    /// Runs the built WSS3TemplatesTool.exe under mono, as a user does, on a farm file of the test's own.
    /// </summary>
    static class Tool
    {
        static readonly string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WSS3TemplatesTool.exe");

        public static string Stub(string name) {
            DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs")))
                dir = dir.Parent;
            return Path.Combine(dir.FullName, "stubs", name);
        }

        /// <summary>
        /// A path for a new farm file, written with the given XML when there is any.
        /// </summary>
        public static string Farm(string xml = null) {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
            if (xml != null)
                File.WriteAllText(path, xml);
            return path;
        }

        /// <summary>
        /// A null farm leaves WSS_FARM unset: no farm on this machine.
        /// </summary>
        public static int Run(string farm, out string output, params string[] args) {
            ProcessStartInfo start = new ProcessStartInfo("mono",
                string.Join(" ", new[] { exe }.Concat(args).Select(arg => "\"" + arg + "\""))) {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            start.EnvironmentVariables.Remove("WSS_FARM");
            if (farm != null)
                start.EnvironmentVariables["WSS_FARM"] = farm;
            using (Process process = Process.Start(start)) {
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        public static int Count(string output, string text) {
            return Regex.Matches(output, Regex.Escape(text)).Count;
        }

        public static string TempFolder(string output) {
            return Regex.Match(output, "Creating temporary folder: (.+)").Groups[1].Value.Trim();
        }
    }
}
