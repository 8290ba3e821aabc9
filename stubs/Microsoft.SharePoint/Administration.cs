// Stand-in for SharePoint's (WSS 3.0) object model, Microsoft.SharePoint.Administration: only the
// members that WSS3TemplatesTool calls. The farm is kept in the XML file named by the environment
// variable WSS_FARM; unset means no farm on this machine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Administration
{
    /// <summary>
    /// The farm file, read once per run and written back after every change. Its root Farm holds
    /// Instance (Service, Status), Solution (Id, Name) with a Server (Name) for each server it is
    /// deployed on, Applied (Service, Server) and Template (Name, FileName, Title, Description,
    /// Lcid). A file that does not exist yet is a new farm with both local instances Online.
    /// </summary>
    internal static class FarmFile
    {
        private static readonly string path = Environment.GetEnvironmentVariable("WSS_FARM");
        private static XElement root;

        public static XElement Root {
            get {
                if (root == null && !string.IsNullOrEmpty(path))
                    root = File.Exists(path) ? XElement.Load(path) : new XElement("Farm",
                        new XElement("Instance", new XAttribute("Service", "Content"), new XAttribute("Status", "Online")),
                        new XElement("Instance", new XAttribute("Service", "Administration"), new XAttribute("Status", "Online")));
                return root;
            }
        }

        public static void Save() {
            Root.Save(path);
        }
    }

    public class SPFarm
    {
        public static SPFarm Local {
            get { return FarmFile.Root == null ? null : new SPFarm(); }
        }

        public SPSolutionCollection Solutions {
            get { return new SPSolutionCollection(); }
        }
    }

    public class SPSolutionCollection : IEnumerable<SPSolution>
    {
        /// <summary>
        /// The package stands in as its manifest: &lt;Solution SolutionId="..."/&gt;.
        /// </summary>
        public SPSolution Add(string path) {
            Guid id = new Guid((string)XElement.Load(path).Attribute("SolutionId"));
            if (this.Any(solution => solution.Id == id))
                throw new InvalidOperationException(string.Format("A solution with id {0} already exists.", id));
            XElement element = new XElement("Solution", new XAttribute("Id", id), new XAttribute("Name", Path.GetFileName(path)));
            FarmFile.Root.Add(element);
            FarmFile.Save();
            return new SPSolution(element);
        }

        public IEnumerator<SPSolution> GetEnumerator() {
            return FarmFile.Root.Elements("Solution").Select(element => new SPSolution(element)).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }
    }

    public class SPSolution
    {
        private readonly XElement element;

        internal SPSolution(XElement element) {
            this.element = element;
        }

        public Guid Id {
            get { return new Guid((string)element.Attribute("Id")); }
        }

        public string Name {
            get { return (string)element.Attribute("Name"); }
        }

        public List<SPServer> DeployedServers {
            get { return element.Elements("Server").Select(server => new SPServer((string)server.Attribute("Name"))).ToList(); }
        }

        /// <summary>
        /// Both flags are ignored in this stub, which only records the local machine as a Server of
        /// the solution, replacing any earlier entry for it. SharePoint's DeployLocal uses them to
        /// install the package's assemblies globally and to force the deployment.
        /// </summary>
        public void DeployLocal(bool globalInstallWPPackDlls, bool force) {
            LocalServer().Remove();
            element.Add(new XElement("Server", new XAttribute("Name", SPServer.Local.Name)));
            FarmFile.Save();
        }

        public void RetractLocal() {
            LocalServer().Remove();
            FarmFile.Save();
        }

        public void Delete() {
            element.Remove();
            FarmFile.Save();
        }

        private IEnumerable<XElement> LocalServer() {
            return element.Elements("Server").Where(server => (string)server.Attribute("Name") == SPServer.Local.Name);
        }
    }

    public class SPServer
    {
        internal SPServer(string name) {
            Name = name;
        }

        public static SPServer Local {
            get { return FarmFile.Root == null ? null : new SPServer(Environment.MachineName); }
        }

        public string Name { get; private set; }
    }

    /// <summary>
    /// Only three statuses here; SharePoint's enum has more, such as Provisioning.
    /// </summary>
    public enum SPObjectStatus
    {
        Online,
        Disabled,
        Offline
    }

    public class SPPersistedObject
    {
        public SPObjectStatus Status { get; internal set; }
    }

    public class SPWebServiceInstance : SPPersistedObject
    {
        public static SPWebServiceInstance LocalContent {
            get { return Local("Content"); }
        }

        public static SPWebServiceInstance LocalAdministration {
            get { return Local("Administration"); }
        }

        private static SPWebServiceInstance Local(string service) {
            if (FarmFile.Root == null)
                return null;
            foreach (XElement instance in FarmFile.Root.Elements("Instance"))
                if ((string)instance.Attribute("Service") == service)
                    return new SPWebServiceInstance {
                        Status = (SPObjectStatus)Enum.Parse(typeof(SPObjectStatus), (string)instance.Attribute("Status"))
                    };
            return null;
        }
    }

    public class SPWebService
    {
        private readonly string service;

        private SPWebService(string service) {
            this.service = service;
        }

        public static SPWebService ContentService {
            get { return new SPWebService("Content"); }
        }

        public static SPWebService AdministrationService {
            get { return new SPWebService("Administration"); }
        }

        /// <summary>
        /// This stub only appends a record of the service and machine to the farm file, even when
        /// one already exists. SharePoint copies the application content files onto the local
        /// server.
        /// </summary>
        public void ApplyApplicationContentToLocalServer() {
            FarmFile.Root.Add(new XElement("Applied", new XAttribute("Service", service), new XAttribute("Server", SPServer.Local.Name)));
            FarmFile.Save();
        }
    }

    public class SPAdministrationWebApplication
    {
        public static SPAdministrationWebApplication Local {
            get { return FarmFile.Root == null ? null : new SPAdministrationWebApplication(); }
        }

        /// <summary>
        /// The central administration's one site.
        /// </summary>
        public List<SPSite> Sites {
            get { return new List<SPSite> { new SPSite() }; }
        }
    }

    public class SPGlobalAdmin : IDisposable
    {
        /// <summary>
        /// The stand-in holds nothing to release.
        /// </summary>
        public void Dispose() {
        }

        /// <summary>
        /// The .stp stands in as its manifest, &lt;Web Lcid="..."/&gt;; the template gets a new
        /// unique name, its GTID.
        /// </summary>
        public void AddCustomGlobalWebTemplate(string fileName, string title, string description) {
            string lcid = (string)XElement.Load(fileName).Attribute("Lcid");
            int gtid = ((int?)FarmFile.Root.Attribute("LastGtid") ?? 0) + 1;
            FarmFile.Root.SetAttributeValue("LastGtid", gtid);
            FarmFile.Root.Add(new XElement("Template", new XAttribute("Name", "_GLOBAL_#" + gtid),
                new XAttribute("FileName", Path.GetFileName(fileName)), new XAttribute("Title", title),
                new XAttribute("Description", description), new XAttribute("Lcid", lcid)));
            FarmFile.Save();
        }

        public void DeleteCustomGlobalWebTemplate(string title, uint lcid) {
            XElement template = FarmFile.Root.Elements("Template").FirstOrDefault(
                t => (string)t.Attribute("Title") == title && (uint)t.Attribute("Lcid") == lcid);
            if (template == null)
                throw new ArgumentException(string.Format("No custom global web template {0} {1}.", title, lcid));
            template.Remove();
            FarmFile.Save();
        }
    }
}
