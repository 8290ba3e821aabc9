/*
 * Installs and removes a fixed list of site templates (.stp files) as global custom web templates.
 * Templates are found by scanning the web templates of every site collection in the local
 * administration web application. Install extracts the archive to a temp folder, deploys each
 * Template from there, and deletes the folder afterward. Each Template first searches by file
 * name, so deployment skips templates already present and deletion skips missing ones. The Name
 * SharePoint assigns to a deployed template is logged, and get_gtid prints the same value.
 */
using System;
using System.Collections.Generic;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.IO;

namespace ValneRex.PEM.SharePoint.WSS3TemplatesTool
{
    class SiteAdminTemplatesManager
    {
        /// <summary>
        /// A null local administration web application is turned into a descriptive exception;
        /// EnumTemplates depends on this lookup.
        /// </summary>
        private static SPAdministrationWebApplication getLocalAdminWebApp() {
            SPAdministrationWebApplication application = SPAdministrationWebApplication.Local;
            if (application == null)
                throw new Exception("Can't access to local Administration Web Application. Check the deployment of WSS.");
            return application;
        }

        #region Templates

        /// <summary>
        /// Every entry uses LCID 1033. Each file name must match a file in the extracted archive,
        /// and each title and description is what gets registered for that template.
        /// </summary>
        static Template[] templates = {
			new Template(1033, 
				"BoardDirectors.stp",
				"Board of Directors",
				"The Board of Directors application template provides a single location for an external group of members to store and locate common documents such as quarterly reviews, shareholder meeting notes and annual strategy documents."
			),
			new Template(1033, 
				"BusinessPerformance.stp",
				"Business Performance Reporting", 
				"The Business Performance Reporting application template helps organization managers track the satisfaction of customers through a combination of surveys and discussions."
			),
			new Template(1033, 
				"CaseManagement.stp",
				"Case Management for Government Agencies",
				"The Case Management for Government Agencies application template helps case managers track the status and tasks required to complete their work."
			),
			new Template(1033, 
				"ClassroomManagement.stp",
				"Classroom Management", 
				"The Classroom Management application template helps instructors and students organize and store information related to a particular class."
			),
			new Template(1033, 
				"ClinicalTrial.stp",
				"Clinical Trial Initiation and Management",
				"The Clinical Trial Initiation and Management application template helps teams manage the process of tracking clinical trial protocols, objective setting, subject selection and budget activities."
			),
			new Template(1033, 
				"CompetitiveAnalysis.stp",
				"Competitive Analysis Site",
				"The Competitive Analysis Site application template helps teams organize information about competitors and their products."
			),
			new Template(1033, 
				"DiscussionDatabase.stp",
				"Discussion Database",
				"The Discussion Database application template provides a location where team members can create and reply to discussion topics."
			),
			new Template(1033, 
				"DisputedInvoice.stp",
				"Disputed Invoice Management",
				"The Disputed Invoice Management application template helps accounts payable departments track open invoices including the potential savings associated with paying the invoice early."
			),
			new Template(1033, 
				"EmployeeActivities.stp",
				"Employee Activities Site",
				"The Employee Activities Site application template helps manage the creation and attendance of events for employees."
			),
			new Template(1033, 
				"EmployeeBenefits.stp",
				"Employee Self-Service Benefits",
				"The Employee Self-Service Benefits application template provides tools for an organization to inform employees about available benefits as well as enabling them to enroll for each benefit."
			),
			new Template(1033, 
				"EmployeeTraining.stp",
				"Employee Training Scheduling and Materials", 
				"The Employee Training Scheduling and Materials application template helps instructors and employees manage courses and related materials."
			),
			new Template(1033,
				"EquityResearch.stp",
				"Equity Research", 
				"The Equity Research application template helps teams collaborate on researching stocks and other equities."
			),
			new Template(1033, 
				"ManufacturingProcess.stp",
				"Manufacturing Process Management", 
				"The Manufacturing Process Management application template helps teams to model and track manufacturing processes as well as tasks and issues that arise in the upkeep of these processes."
			),
			new Template(1033, 
				"MarketingCampaign.stp",
				"Integrated Marketing Campaign Tracking", 
				"The Integrated Marketing Campaign Tracking application template helps marketing managers track the implementation and success of outbound marketing activities."
			),
			new Template(1033, 
				"NewStoreOpening.stp",
				"New Store Opening", 
				"The New Store Opening application template helps a team manage the opening of new store locations or re-modeling of existing store location."
			),
			new Template(1033, 
				"ProductPlanning.stp",
				"Product and Marketing Requirements Planning",
				"The Product and Marketing Requirements Planning application template enables teams to manage the process of collecting and documenting requirements for new products."
			),
			new Template(1033, 
				"RequestForProposal.stp",
				"Request for Proposal", 
				"The Request for Proposal application template helps manage the process of creating and releasing an initial RFP.  The site also helps simplify the process of notifying individuals about the status of the RFP and submitted proposals."
			),
			new Template(1033, 
				"SportsLeague.stp",
				"Sports League", 
				"The Sports League Site application template helps an intra-company league administrator manage a baseball league."
			),
			new Template(1033, 
				"TeamWorkSite.stp",
				"Team Work Site", 
				"The Team Work Site application template provides a place where project teams can upload background documents, track scheduled calendar events and submit action items that result from team meetings."
			),
			new Template(1033, 
				"TimecardManagement.stp",
				"Timecard Management",
				"The Timecard Management application template helps teams track hours spent working on various projects. Team members ‘punch in’ and ‘punch out’ of work on project tasks. Managers can view the total hours spent by project and by person."
			),
		};

		public class Template
		{
			/// <summary>
			/// Holds the Name SharePoint gave the template, filled in by Deploy; it stays null
			/// until Deploy finds or adds the template, and Delete never reads it.
			/// </summary>
			public string id;
			/// <summary>
			/// Locale used both when searching sites' templates and when deleting.
			/// </summary>
			public uint lcid;
			public string filename;
			public string title;
			public string description;

			public Template(uint lcid, string filename, string title, string description) {
				this.lcid = lcid;
				this.filename = filename;
				this.title = title;
				this.description = description;
			}

			#region GlobalAdmin
			/// <summary>
			/// Created on first use; Deploy and Delete dispose and clear it after their one call on it.
			/// </summary>
			protected SPGlobalAdmin GlobalAdmin {
				get {
					if (m_GlobalAdmin == null)
						m_GlobalAdmin = new SPGlobalAdmin();

					return m_GlobalAdmin;
				}
			}
			private SPGlobalAdmin m_GlobalAdmin;
			#endregion

			private SPCustomWebTemplate SearchTemplate(string filename, uint lcid) {
				Log.Message("Search {0}", filename);
				// Case-insensitive match on file name; the first match across all site collections
				// is returned, and stopping early still disposes the site being walked.
				foreach (SPCustomWebTemplate template in EnumTemplates(lcid))
					if (string.Compare(template.FileName, filename, true) == 0)
						return template;
				return null;
			}

			private void LogGTID(string filename, string gtid) {
				// Each line has a fixed prefix joined by a dash to the file name, then the GTID;
				// for example, CaseManagement.stp gives prefix-CaseManagement.stp followed by its
				// Name.
				Log.Message("c345f2ad-0250-4e9f-b053-e5d4261d0dc4-{0} {1}", filename, gtid);
			}

			public void Deploy(string path) {
				Log.Message("Deploying {0}", filename);
				SPCustomWebTemplate template = SearchTemplate(filename, lcid);
				// An existing match ends deployment early, recording and logging its Name without
				// adding anything.
				if (template != null) {
					id = template.Name;
					Log.Message("{0} already deployed. GTID: {1}", filename, id);
					LogGTID(filename, id);
					return;
				}

				Log.Message("{0} not found, deploing.", filename);
				// Both uses of GlobalAdmin here return the same instance because the first getter
				// call stores it; clearing the field afterwards stops a later access from
				// returning the disposed one.
				using (GlobalAdmin)
					GlobalAdmin.AddCustomGlobalWebTemplate(Path.Combine(path, filename), title, description);
				m_GlobalAdmin = null;

				// The search is repeated to confirm registration and to pick up the assigned Name;
				// if there is still no match, an error is raised.
				template = SearchTemplate(filename, lcid);
				if (template != null) {
					id = template.Name;
					Log.Message("{0} successfully deployed. GTID: {1}", filename, id);
					LogGTID(filename, id);
					return;
				}

				throw new ApplicationException(string.Format("Unable to deploy {0}", filename));
			}

			public void Delete() {
				Log.Message("Deleting {0} {1}", filename, lcid);
				SPCustomWebTemplate template = SearchTemplate(filename, lcid);
				// A missing template is logged and skipped, so Delete can run more than once.
				if (template == null) {
					Log.Message("{0} {1} not exist.", title, lcid);
					return;
				}

				using (GlobalAdmin)
					GlobalAdmin.DeleteCustomGlobalWebTemplate(template.Title, lcid);
				m_GlobalAdmin = null;
				Log.Message("{0} {1} deleted.", title, lcid);
			}
		}

        #endregion

        /// <summary>
        /// Enumerates all templates
        /// </summary>
        /// <param name="lcid">Specifies Geographic preference. Should be 1033.</param>
		public static IEnumerable<SPCustomWebTemplate> EnumTemplates(uint lcid) {
			// This is an iterator, so nothing runs until the result is enumerated; each site is
			// disposed once its templates have been walked or the caller stops enumerating.
			foreach (SPSite site in getLocalAdminWebApp().Sites) {
				using (site) {
					foreach (SPWebTemplate template in site.GetWebTemplates(lcid)) {
						// Templates that are not SPCustomWebTemplate are skipped.
						SPCustomWebTemplate customTemplate = template as SPCustomWebTemplate;
						if (customTemplate != null)
							yield return customTemplate;
					}
				}
			}
		}

		public static void Install(string stpArchiveFileName) {
			Log.Message("Installation started at {0}", DateTime.Now);
            Misc.CheckFileExist(stpArchiveFileName);
            string destPath = Misc.CreateTempDirectory();

			try {
				Misc.ExtractArchive(stpArchiveFileName, destPath);
				// Templates deploy in list order; the first failure stops the loop, leaving
				// earlier ones deployed, and the finally block still removes the temp folder.
				foreach (Template template in templates)
					template.Deploy(destPath);
			} finally {
                Directory.Delete(destPath, true);
			}
		}

		public static void Uninstall() {
			Log.Message("Uninstallation started at {0}", DateTime.Now);
			// Needs no archive: each entry is looked up by file name and removed if found.
			foreach (Template template in templates)
				template.Delete();
		}
	}
}
