// Stand-in for SharePoint's (WSS 3.0) object model, Microsoft.SharePoint: only the members that
// WSS3TemplatesTool calls, over the farm file of Microsoft.SharePoint.Administration.FarmFile.
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    public class SPSite : IDisposable
    {
        internal SPSite() {
        }

        /// <summary>
        /// The stand-in holds nothing to release.
        /// </summary>
        public void Dispose() {
        }

        /// <summary>
        /// One standard template, then every custom global template of that locale.
        /// </summary>
        public List<SPWebTemplate> GetWebTemplates(uint lcid) {
            List<SPWebTemplate> templates = new List<SPWebTemplate> { new SPWebTemplate("STS#0", "Team Site") };
            foreach (XElement template in FarmFile.Root.Elements("Template"))
                if ((uint)template.Attribute("Lcid") == lcid)
                    templates.Add(new SPCustomWebTemplate((string)template.Attribute("Name"),
                        (string)template.Attribute("Title"), (string)template.Attribute("FileName")));
            return templates;
        }
    }

    public class SPWebTemplate
    {
        internal SPWebTemplate(string name, string title) {
            Name = name;
            Title = title;
        }

        public string Name { get; private set; }
        public string Title { get; private set; }
    }

    public class SPCustomWebTemplate : SPWebTemplate
    {
        internal SPCustomWebTemplate(string name, string title, string fileName) : base(name, title) {
            FileName = fileName;
        }

        public string FileName { get; private set; }
    }
}
