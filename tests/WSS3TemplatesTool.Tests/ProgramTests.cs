/*
 * Runs the tool with wrong arguments, and then with no farm at all, and checks the exit code and
 * that each '|'-separated expected text appears in its output.
 */
using Xunit;

namespace ValneRex.PEM.SharePoint.WSS3TemplatesTool.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// Exit code 1 comes from get_gtid alone and from the command remove. Exit code 3 comes
        /// from installing an archive name the tool does not know, which also prints usage, and
        /// from installing a path that does not exist.
        /// </summary>
        [Theory]
        [InlineData(1, "Usage:", "get_gtid")]
        [InlineData(1, "Usage:", "remove", "ServerAdminTemplates-WSS3.0.exe")]
        [InlineData(3, "Usage:|Unknown archive_filename", "install", "Templates.exe")]
        [InlineData(3, "not found", "install", "/nonexistent/ServerAdminTemplates-WSS3.0.exe")]
        public void WrongArgumentsGiveUsageOrExitCode(int code, string texts, params string[] args) {
            string output;
            Assert.Equal(code, Tool.Run(Tool.Farm(), out output, args));
            foreach (string text in texts.Split('|'))
                Assert.Contains(text, output);
        }

        [Fact]
        public void NoFarmExits3() {
            string output;
            // The arguments are valid, so the exit code 3 and the message come only from having no
            // farm file named.
            Assert.Equal(3, Tool.Run(null, out output, "uninstall", "ServerAdminTemplates-WSS3.0.exe"));
            Assert.Contains("Can't access to WSS Farm", output);
        }
    }
}
