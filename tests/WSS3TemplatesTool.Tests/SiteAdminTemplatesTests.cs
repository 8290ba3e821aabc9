/*
 * Installs, looks up and uninstalls the site templates of the SiteAdminTemplates archive through
 * the tool. Each test uses a farm file that starts empty or holds one Case Management template
 * under the name _GLOBAL_#7. Results are checked both in the tool's output and in the farm file
 * that the stub writes.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace ValneRex.PEM.SharePoint.WSS3TemplatesTool.Tests
{
    public class SiteAdminTemplatesTests
    {
        /// <summary>
        /// Each output line that pairs a template's file name with its GTID starts with this
        /// prefix, as the SportsLeague check shows.
        /// </summary>
        const string prefix = "c345f2ad-0250-4e9f-b053-e5d4261d0dc4-";
        const string caseManagement = "<Farm><Template Name='_GLOBAL_#7' FileName='CaseManagement.stp'"
            + " Title='Case Management for Government Agencies' Description='' Lcid='1033'/></Farm>";

        [Fact]
        public void InstallAddsEachTemplateOnceAndLogsItsGtid() {
            string farm = Tool.Farm();
            string output;
            Assert.Equal(0, Tool.Run(farm, out output, "install", Tool.Stub("SiteAdminTemplates-WSS3.0.exe")));
            Assert.False(Directory.Exists(Tool.TempFolder(output)));
            // 20 templates are deployed, each logged with its GTID and on a line of its own that
            // starts with the prefix.
            Assert.Equal(20, Tool.Count(output, "successfully deployed. GTID: _GLOBAL_#"));
            Assert.Equal(20, Tool.Count(output, "\n" + prefix));

            XElement[] templates = XElement.Load(farm).Elements("Template").ToArray();
            // The names are distinct, so each template got its own GTID.
            Assert.Equal(20, templates.Select(t => (string)t.Attribute("Name")).Distinct().Count());
            XElement sportsLeague = templates.Single(t => (string)t.Attribute("FileName") == "SportsLeague.stp");
            Assert.Equal("Sports League", (string)sportsLeague.Attribute("Title"));
            Assert.StartsWith("The Sports League Site application template", (string)sportsLeague.Attribute("Description"));
            Assert.Contains(prefix + "SportsLeague.stp " + (string)sportsLeague.Attribute("Name"), output);

            // On the rerun all 20 are found already deployed and still logged, and none is added
            // to the farm.
            Assert.Equal(0, Tool.Run(farm, out output, "install", Tool.Stub("SiteAdminTemplates-WSS3.0.exe")));
            Assert.Equal(20, Tool.Count(output, "already deployed. GTID: _GLOBAL_#"));
            Assert.Equal(20, Tool.Count(output, "\n" + prefix));
            Assert.Equal(20, XElement.Load(farm).Elements("Template").Count());
        }

        [Fact]
        public void GetGtidPrintsOnlyTheMatchingTemplatesName() {
            string farm = Tool.Farm(caseManagement);
            string output;
            // The lookup ignores case, so casemanagement.STP matches CaseManagement.stp. The
            // output is exactly the name, with no trailing newline.
            Assert.Equal(0, Tool.Run(farm, out output, "get_gtid", "casemanagement.STP"));
            Assert.Equal("_GLOBAL_#7", output);
            // A file with no template still exits 0, with empty output.
            Assert.Equal(0, Tool.Run(farm, out output, "get_gtid", "BoardDirectors.stp"));
            Assert.Equal("", output);
        }

        [Fact]
        public void UninstallDeletesInstalledTemplatesAndSkipsMissingOnes() {
            string farm = Tool.Farm(caseManagement);
            string output;
            Assert.Equal(0, Tool.Run(farm, out output, "uninstall", "SiteAdminTemplates-WSS3.0.exe"));
            // The deletion is reported by title and locale 1033, and the farm is left with no
            // Template.
            Assert.Contains("Case Management for Government Agencies 1033 deleted.", output);
            Assert.Empty(XElement.Load(farm).Elements("Template"));

            Assert.Equal(0, Tool.Run(farm, out output, "uninstall", "SiteAdminTemplates-WSS3.0.exe"));
            // The rerun reports all 20 templates as not existing and still exits 0.
            Assert.Equal(20, Tool.Count(output, " 1033 not exist."));
        }
    }
}
