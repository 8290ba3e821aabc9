/*
 * Helpers used by the entry point and both template managers. They check that the process runs as
 * a Windows administrator, check that an input file exists, create a uniquely named temp folder,
 * and run a self-extracting archive into that folder.
 */
using System;
using System.IO;
using System.Security.Principal;

namespace ValneRex.PEM.SharePoint.WSS3TemplatesTool
{
    class Misc
    {
        public static void ExtractArchive(string fileName, string destPath) {
            Log.Message("Extracting {0} to {1}", fileName, destPath);

            using (System.Diagnostics.Process proc = new System.Diagnostics.Process()) {
                proc.StartInfo.FileName = fileName;
                // The archive is started as an executable with quiet and target-folder switches;
                // destPath is quoted so spaces in the temp path stay inside one argument.
                string arguments = string.Format("/Q /T:\"{0}\"", destPath);
                proc.StartInfo.Arguments = arguments;
                proc.Start();

                // Extraction gets 20 seconds; on timeout the process is killed before the caller
                // removes its folder.
                if (!proc.WaitForExit(20000)) {
                    proc.Kill();
                    proc.WaitForExit();
                    throw new TimeoutException(string.Format("{0} {1}\ntime out.", fileName, arguments));
                }
                // Once the process has exited, any nonzero exit code counts as failure, and the
                // command line is included in the error.
                if (proc.ExitCode != 0)
                    throw new ApplicationException(
                        string.Format("{0} {1}\nfailed.", fileName, arguments));
            }
        }

        public static bool IsCurrentUserMachineAdmin() {
            // Tests whether the current Windows identity is in the built-in Administrators role.
            WindowsPrincipal p = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            return p.IsInRole(WindowsBuiltInRole.Administrator);
        }

        public static void CheckFileExist(string fileName) {
            Log.Message("Check {0}", fileName);
            if (!File.Exists(fileName))
                throw new FileNotFoundException(string.Format("{0} not found", fileName));
        }

        public static string CreateTempDirectory() {
            string destPath = Path.Combine(Path.GetTempPath(),
                System.Guid.NewGuid().ToString("N"));
            Log.Message("Creating temporary folder: {0}", destPath);
            Directory.CreateDirectory(destPath);
            return destPath;
        }
    }
}
