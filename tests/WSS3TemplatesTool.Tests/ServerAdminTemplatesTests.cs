/*
 * Drives the tool's install and uninstall of the ServerAdminTemplates archive against a farm file
 * of each test's own. Each test then reads the file back to check which solutions, server
 * deployments and applied services were recorded. The install and uninstall tests run their
 * command twice, so the second run must change nothing and must report each skipped item. Both
 * archive-running tests also check that the temporary folder named in the output is gone
 * afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace ValneRex.PEM.SharePoint.WSS3TemplatesTool.Tests
{
    public class ServerAdminTemplatesTests
    {
        /// <summary>
        /// Solution ids of the core solution and one other. The install test expects core to be the
        /// first of the 21 solutions written.
        /// </summary>
        const string core = "0273f170-f34b-4f05-9973-494e875dee24";
        const string bugDatabase = "0e2f7540-e92f-4eb2-b916-cb2364c3941c";

        [Fact]
        public void InstallDeploysAllSolutionsCoreFirstAndOnlyAppliesOnlineServices() {
            // Content is Disabled, so only Administration may get an Applied record.
            string farm = Tool.Farm("<Farm><Instance Service='Content' Status='Disabled'/>"
                + "<Instance Service='Administration' Status='Online'/></Farm>");
            string output;
            Assert.Equal(0, Tool.Run(farm, out output, "install", Tool.Stub("ServerAdminTemplates-WSS3.0.exe")));
            // The folder path is parsed from the "Creating temporary folder:" line of the output,
            // and that folder must be removed after a successful run.
            Assert.False(Directory.Exists(Tool.TempFolder(output)));

            XElement root = XElement.Load(farm);
            XElement[] solutions = root.Elements("Solution").ToArray();
            Assert.Equal(21, solutions.Length);
            Assert.Equal(core, (string)solutions[0].Attribute("Id"));
            // Every solution must be deployed to exactly one server, this machine.
            Assert.All(solutions, solution => Assert.Equal(Environment.MachineName,
                (string)solution.Elements("Server").Single().Attribute("Name")));
            Assert.Equal(new[] { "Administration" }, root.Elements("Applied").Select(a => (string)a.Attribute("Service")));

            // The second install must report all 21 solutions as already existing and add none.
            Assert.Equal(0, Tool.Run(farm, out output, "install", Tool.Stub("ServerAdminTemplates-WSS3.0.exe")));
            Assert.Equal(21, Tool.Count(output, "already exist"));
            Assert.Equal(21, XElement.Load(farm).Elements("Solution").Count());
        }

        [Fact]
        public void UninstallRetractsLocallyAndKeepsSolutionsDeployedElsewhere() {
            // Core is deployed here and on 'other', and BugDatabase only here. Retracting locally
            // must delete BugDatabase outright but keep core, with 'other' as its only server.
            string farm = Tool.Farm(string.Format("<Farm>"
                + "<Solution Id='{0}' Name='ApplicationTemplateCore.wsp'><Server Name='{2}'/><Server Name='other'/></Solution>"
                + "<Solution Id='{1}' Name='BugDatabase.wsp'><Server Name='{2}'/></Solution></Farm>",
                core, bugDatabase, Environment.MachineName));
            string output;
            Assert.Equal(0, Tool.Run(farm, out output, "uninstall", "ServerAdminTemplates-WSS3.0.exe"));
            XElement remaining = XElement.Load(farm).Elements("Solution").Single();
            Assert.Equal(core, (string)remaining.Attribute("Id"));
            Assert.Equal("other", (string)remaining.Elements("Server").Single().Attribute("Name"));

            Assert.Equal(0, Tool.Run(farm, out output, "uninstall", "ServerAdminTemplates-WSS3.0.exe"));
            // There are 20 not-found reports: the 21 solutions less core, which is still in the
            // farm.
            Assert.Equal(20, Tool.Count(output, "not found"));
        }

        [Fact]
        public void FailingArchiveExits3AndRemovesTempFolder() {
            // The fake archive is a shell script that exits 1, made executable so the tool can run
            // it. The tool must then exit 3, print "failed." and still remove its temporary
            // folder.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            string archive = Path.Combine(Directory.CreateDirectory(folder).FullName, "ServerAdminTemplates-WSS3.0.exe");
            File.WriteAllText(archive, "#!/bin/sh\nexit 1\n");
            System.Diagnostics.Process.Start("chmod", "+x " + archive).WaitForExit();

            string output;
            Assert.Equal(3, Tool.Run(Tool.Farm(), out output, "install", archive));
            Assert.Contains("failed.", output);
            Assert.False(Directory.Exists(Tool.TempFolder(output)));
        }
    }
}
