/*
 * Stand-in for smaller parts of the CMS host (EPiServer.Shell, EPiServer.PlugIn, EPiServer.Logging,
 * EPiServer.Framework.Web.Resources), which no registry serves here: the protected modules path,
 * the admin plug-in attribute, a logger writing to the trace, and client resources read from the
 * module.config files under the protected modules path.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Hosting;
using System.Xml.Linq;

namespace EPiServer.Shell
{
    public static class Paths
    {
        /// <summary>
        /// Fixed here, whereas EPiServer takes the protected root path from the site's protected
        /// modules configuration.
        /// </summary>
        public static string ProtectedRootPath => "~/modules/_protected/";
    }
}

namespace EPiServer.PlugIn
{
    [Flags]
    public enum PlugInArea
    {
        None = 0,
        AdminMenu = 1,
        AdminConfigMenu = 2
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class GuiPlugInAttribute : Attribute
    {
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public PlugInArea Area { get; set; }
        public string Url { get; set; }
    }
}

namespace EPiServer.Logging
{
    public interface ILogger
    {
        void Warning(string message);
    }

    public static class LogManager
    {
        /// <summary>
        /// Every logger here writes its warnings to the trace, whereas EPiServer's LogManager hands
        /// messages to the configured log provider.
        /// </summary>
        public static ILogger GetLogger()
        {
            return new TraceLogger();
        }

        private class TraceLogger : ILogger
        {
            public void Warning(string message)
            {
                Trace.TraceWarning(message);
            }
        }
    }
}

namespace EPiServer.Framework.Web.Resources
{
    public class ClientResource
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public string ResourceType { get; set; }
    }

    public interface IClientResourceService
    {
        IEnumerable<ClientResource> GetClientResources(string name);
    }

    /// <summary>
    /// Reads &lt;module&gt;&lt;clientResources&gt;&lt;add name path resourceType /&gt; from each
    /// module folder's module.config; path is relative to the module folder.
    /// </summary>
    public class ClientResourceService : IClientResourceService
    {
        public IEnumerable<ClientResource> GetClientResources(string name)
        {
            var root = HostingEnvironment.IsHosted ? HostingEnvironment.MapPath(Shell.Paths.ProtectedRootPath) : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "modules", "_protected");
            var urlRoot = HostingEnvironment.IsHosted ? VirtualPathUtility.ToAbsolute(Shell.Paths.ProtectedRootPath) : "/modules/_protected/";
            if (!Directory.Exists(root))
            {
                return Enumerable.Empty<ClientResource>();
            }
            return Directory.GetFiles(root, "module.config", SearchOption.AllDirectories)
                .SelectMany(config => XDocument.Load(config).Descendants("clientResources").Elements("add")
                    .Select(add => new ClientResource
                    {
                        Name = (string)add.Attribute("name"),
                        Path = urlRoot + Path.GetFileName(Path.GetDirectoryName(config)) + "/" + (string)add.Attribute("path"),
                        ResourceType = (string)add.Attribute("resourceType"),
                    }))
                .Where(resource => resource.Name == name).ToList();
        }
    }

    public static class ClientResources
    {
        public static string Render(ClientResource resource)
        {
            return resource.ResourceType == "Style"
                ? $"<link rel=\"stylesheet\" type=\"text/css\" href=\"{resource.Path}\" />"
                : $"<script type=\"text/javascript\" src=\"{resource.Path}\"></script>";
        }
    }
}
