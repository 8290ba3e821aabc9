/*
 * Installs and removes a fixed set of SharePoint farm solutions (.wsp files) shipped inside the
 * server-admin archive. Install extracts the archive to a temp folder and adds and deploys the
 * core solution. It then pushes application content to the local server, and adds every listed
 * solution before deploying them. The temp folder is deleted whether or not install succeeds.
 * Uninstall retracts the listed solutions and then the core one, deleting each that no server
 * still has deployed.
 */
using System;
using Microsoft.SharePoint.Administration;
using System.IO;

namespace ValneRex.PEM.SharePoint.WSS3TemplatesTool
{
    class ServerAdminTemplatesManager
    {
        /// <summary>
        /// One farm solution, identified by GUID and file name; instances are built once in the
        /// static arrays and hold state between Add and Deploy.
        /// </summary>
        class Wsp
        {
            #region Private Members

            // GUID of the solution.
            private Guid id;
            private string filename;
            /// <summary>
            /// Set by Add, either to an existing farm solution with the same GUID or to the newly
            /// added one; Deploy needs Add to have run first.
            /// </summary>
            private SPSolution spSolution;

            private SPFarm getLocalFarm() {
                SPFarm farm = SPFarm.Local;
                // A null local farm is reported here with a readable message instead of failing
                // later on a null reference.
                if (farm == null)
                    throw new Exception("Can't access to WSS Farm. Check the deployment of WSS.");
                return farm;
            }
            #endregion

            public Wsp(string id, string filename) {
                // The GUID string is parsed once; mixed-case hex such as "4e38" is accepted.
                this.id = new Guid(id);
                this.filename = filename;
            }

            public void Add(string path) {
                Log.Message("Adding solution {0} {1}", id, filename);
                SPFarm localFarm = getLocalFarm();
                // Matching by GUID rather than name means a rerun reuses the existing solution
                // instead of adding it again.
                foreach (SPSolution solution in localFarm.Solutions)
                {
                    if (solution.Id == id)
                    {
                        Log.Message("{0} {1} already exist", id, filename);
                        spSolution = solution;
                        return;
                    }
                }

                string path2Wsp = Path.Combine(path, filename);
                // The .wsp file is expected in the extracted folder under exactly this file name.
                spSolution = localFarm.Solutions.Add(path2Wsp);
            }

            private bool IsSolutionDeployed() {
                Log.Message("Check {0} deployed status", spSolution.Name);
                // Any error during the check is logged and treated as not deployed, which makes
                // Deploy attempt deployment.
                try {
                    SPServer localServer = SPServer.Local;
                    bool bDeployed = false;

                    // Deployment is judged for this machine only, by comparing each deployed
                    // server's name with the local server's name.
                    foreach (SPServer server in spSolution.DeployedServers)
                        if (server.Name == localServer.Name)
                        {
                            bDeployed = true;
                            break;
                        }

                    Log.Message("{0} {1}", spSolution.Name, bDeployed ? "deployed" : "not deployed");
                    return bDeployed;
                } catch (Exception e) {
                    Log.Exception (e);
                    return false;
                }
            }

            public void Deploy() {
                // Solutions already on this server are skipped, so rerunning Install does not
                // deploy them again.
                if (!IsSolutionDeployed()) {
                    spSolution.DeployLocal(true, true);
                    // The status is read again after DeployLocal; if the solution is still not on
                    // this server, an error is raised.
                    if (IsSolutionDeployed())
                        Log.Message("successfully deployed");
                    else
                        throw new ApplicationException("Solution not deployed.");
                }
            }

            public void Delete() {
                Log.Message("Deleting solution {0}", filename);
                SPFarm localFarm = getLocalFarm();
                foreach (SPSolution solution in localFarm.Solutions) {
                    if (solution.Id == id) {
                        // Only this server's copy is retracted. The solution is removed from the
                        // farm only when no server still lists it as deployed.
                        solution.RetractLocal();
                        Log.Message("{0} {1} is retracted", id, filename);
                        if (solution.DeployedServers.Count == 0) {
                            solution.Delete();
                            Log.Message(
                                "{0} {1} is deleted because it is retracted from all servers in farm",
                                id, filename);
                        }
                        return;
                    }
                }
                // A solution missing from the farm is logged rather than treated as an error, so
                // uninstalling twice still succeeds.
                Log.Message("{0} {1} not found", id, filename);
            }
        }
        /*
		 * We have extracted wsp's from ServerAdminTemplates-WSS3.0.exe in advance. Many of wsp's listen
		 * below need those wsp's because have a link to them from their manifest.xml. For example:
		 *	<Solution
		 *		SolutionId="25d59dca-500c-41c0-bc5d-1894b9bb1e11"
		 *		ResetWebServerModeAllowed="TRUE"
		 *		DeploymentServerType="WebFrontEnd">
		 *		<AssemblyDirectory>Microsoft.Office.DocumentManagement/</AssemblyDirectory>
		 *		<FeatureReceivers/>
		 *		<DwpFiles/>
		 *		<ApplicationDefinition
		 *			... 
		 *			DefaultLanguage="*"
		 *			LocaleSiteTemplateToUse="1033#DMS#0#../ApplicationTemplateCore.wsp"
		 *			/>
		 *	</Solution>
		*/
        static Wsp[] wspList = {
            new Wsp("D9D569E3-EC65-4e38-A1B0-B3B3FF1AEF8E", "AbsenceVacationSchedule.wsp"),
            new Wsp("25D59DCA-500C-41c0-BC5D-1894B9BB1E11", "BudgetingTrackingMultipleProjects.wsp"),
            new Wsp("0E2F7540-E92F-4eb2-B916-CB2364C3941C", "BugDatabase.wsp"),
            new Wsp("08EC3335-C9B0-458b-A848-6D739B6A74E5", "CallCenter.wsp"),
            new Wsp("6EC9E585-6D56-4d2b-911E-2E3B99948E35", "ChangeRequest.wsp"),
            new Wsp("8B9300AF-E90F-4b49-9309-EBAFB126A7BF", "ComplianceProcessSupport.wsp"),
            new Wsp("96555D19-E225-44f9-92E7-5EFC880BC8C4", "ContactsManagement.wsp"),
            new Wsp("5E33B0A9-1AAA-4509-8B2D-0E60ABEFDBCA", "DocumentLibraryReview.wsp"),
            new Wsp("C5932B68-E0B1-4879-AA4A-C3099D183297", "EventPlanning.wsp"),
            new Wsp("C430946F-CA17-4925-BDC6-868A47F7877F", "ExpenseReimbursementApproval.wsp"),
            new Wsp("3D7FB834-5D7D-48e9-B66F-194FDE445C0C", "HelpDesk.wsp"),
            new Wsp("F9DBE862-60D5-4de5-92F1-1544F51647D3", "InventoryTracking.wsp"),
            new Wsp("BED8BD64-D0AC-469a-96FC-CB867001368A", "ITTeamWorkspace.wsp"),
            new Wsp("0EBCF2CC-6297-4354-BF55-2962F423A386", "JobRequisition.wsp"),
            new Wsp("975D6932-0820-41e3-82FE-BB4F8889D935", "KnowledgeBase.wsp"),
            new Wsp("1A76AEE6-BAD7-4934-B8D7-5CC4D933DB21", "LendingLibrary.wsp"),
            new Wsp("8ED0BE87-C777-421e-88CF-024A5A76DBC5", "PhysicalAssetTracking.wsp"),
            new Wsp("538C0384-48AB-483d-90AC-E3A09F755CA5", "ProjectTrackingWorkspace.wsp"),
            new Wsp("1DF107E5-6D9B-4490-BF91-28CB419748C7", "RoomEquipmentReservations.wsp"),
            new Wsp("964E2241-BAA9-49d4-8AE8-AEF77D4A07D6", "SalesLeadPipeline.wsp")
        };
        /// <summary>
        /// Added and deployed before any listed solution, and deleted last on uninstall.
        /// </summary>
        static Wsp coreWsp = new Wsp("0273F170-F34B-4f05-9973-494E875DEE24", "ApplicationTemplateCore.wsp");

        public static void Install(string wspArchiveFileName) {
            Log.Message("Installation started at {0}", DateTime.Now);
            Misc.CheckFileExist(wspArchiveFileName);
            string destPath = Misc.CreateTempDirectory();

            try {
                Misc.ExtractArchive(wspArchiveFileName, destPath);
                coreWsp.Add(destPath);
                coreWsp.Deploy();

                // Runs after the core solution is deployed and before the listed solutions are
                // added.
                CopyAppBinContent();
                // Every listed solution is added before any is deployed; if one Add throws, none
                // of the listed solutions gets deployed.
                foreach (Wsp wsp in wspList)
                    wsp.Add(destPath);
                foreach (Wsp wsp in wspList)
                    wsp.Deploy();
            } finally {
                // Runs on success or failure; any extraction process has already exited or been
                // killed by this point.
                Directory.Delete(destPath, true);
            }
        }

        public static void Uninstall()
        {
            Log.Message("Uninstallation started at {0}", DateTime.Now);
            // The reverse of install order: listed solutions first, the core solution last.
            foreach (Wsp wsp in wspList)
                wsp.Delete();
            coreWsp.Delete();
        }

        static private void CopyAppBinContent()
        {
            SPPersistedObject localContent = SPWebServiceInstance.LocalContent;
            // Each service's content is applied only when its local instance exists and is Online;
            // otherwise it is skipped without a message.
            if (localContent != null && localContent.Status == SPObjectStatus.Online)
                SPWebService.ContentService.ApplyApplicationContentToLocalServer();

            SPPersistedObject localAdministration = SPWebServiceInstance.LocalAdministration;
            if (localAdministration != null && localAdministration.Status == SPObjectStatus.Online)
                SPWebService.AdministrationService.ApplyApplicationContentToLocalServer();
        }

    }
}
