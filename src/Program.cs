/*
 * Command-line entry point that registers a console log sink and refuses to run unless the user is
 * a Windows administrator. It then dispatches on the first argument to get_gtid, install or
 * uninstall, passing the second argument. install and uninstall choose the farm-solution manager
 * or the site-template manager from the archive's file name alone. Any failure inside a command is
 * logged and turned into a numeric exit code.
 */
using System;
using System.IO;
using Microsoft.SharePoint;

namespace ValneRex.PEM.SharePoint.WSS3TemplatesTool
{
    class Program
    {
        /// <summary>
        /// Process exit codes returned by Main; 0 means success.
        /// </summary>
        class RESULT
        {
            public const int OK = 0;
            public const int INCORRECT_PARAMS = 1;
            public const int ACCESSDENIED = 2;
            public const int UNKNOWN_EXCEPTION = 3;
        }

        /// <summary>
        /// The AppDomain friendly name is put in place of the program name in every usage line.
        /// </summary>
        static string usage() {
            return string.Format(
@"Usage:
{0} install|uninstall archive_filename
or
{0} get_gtid stp_file_name

archive_filename: ServerAdminTemplates-WSS3.0.exe or SiteAdminTemplates-WSS3.0.exe
stp_file_name: stp file name

examples:
{0} install C:\ServerAdminTemplates-WSS3.0.exe
{0} uninstall SiteAdminTemplates-WSS3.0.exe
{0} get_gtid CaseManagement.stp", 
System.AppDomain.CurrentDomain.FriendlyName);
        }

        static void get_gtid(string filename) {
            // Scans custom templates for LCID 1033 and writes the Name of each one whose file name
            // matches case-insensitively, with no newline; nothing is written when there is no
            // match.
            foreach (SPCustomWebTemplate template in SiteAdminTemplatesManager.EnumTemplates(1033)) {
                if (string.Compare(template.FileName, filename, true) == 0) {
                    Console.Write(template.Name);
                }
            }
        }
        static void install(string filename) {
            if (isServerAdminTemplates(filename)) {
                ServerAdminTemplatesManager.Install(filename);
            } else {
                SiteAdminTemplatesManager.Install(filename);
            }
        }
        static void uninstall(string filename) {
            if (isServerAdminTemplates(filename)) {
                // Uninstall takes no path: the archive name only selects which manager runs, so
                // the file itself need not exist.
                ServerAdminTemplatesManager.Uninstall();
            } else {
                SiteAdminTemplatesManager.Uninstall();
            }
        }

        static bool isServerAdminTemplates(string filename) {
            // Only the file-name part is compared, ignoring case and folder; for example,
            // C:\X\serveradmintemplates-wss3.0.exe selects the server manager, and any other name
            // logs usage and throws.
            string name = Path.GetFileName(filename);
            if (string.Compare(name, "ServerAdminTemplates-WSS3.0.exe", true) == 0)
                return true;
            if (string.Compare(name, "SiteAdminTemplates-WSS3.0.exe", true) == 0)
                return false;
            Log.Message(usage());
            throw new ApplicationException("Unknown archive_filename");
        }

        static int Main(string[] args) {
            // The console sink is added first so that every later message, including usage text,
            // reaches the console.
            Log.Logs.Add(new ConsoleLog());

            // The admin check runs before argument validation, so a non-admin gets exit code 2
            // even when the arguments are wrong.
            if (!Misc.IsCurrentUserMachineAdmin()) {
                Log.Message("Access denied.");
                return RESULT.ACCESSDENIED;
            }

            if (args.Length != 2) {
                Log.Message(usage());
                return RESULT.INCORRECT_PARAMS;
            }

            try {
                if (string.Compare(args[0], "get_gtid", true) == 0) {
                    get_gtid(args[1]);
                } else
                if (string.Compare(args[0], "install", true) == 0) {
                    install(args[1]);
                } else
                if (string.Compare(args[0], "uninstall", true) == 0) {
                    uninstall(args[1]);
                } else {
                    Log.Message(usage());
                    return RESULT.INCORRECT_PARAMS;
                }
            } catch (Exception e) {
                Log.Exception(e);
                return RESULT.UNKNOWN_EXCEPTION;
            }
            return RESULT.OK;
        }
    }
}
