/*
 * Registers the add-on with the CMS at startup, after the service container has been set up. It
 * maps fixed admin URLs to actions on the AdminPage and EditConfiguration controllers and puts the
 * module's view engine ahead of all others. When the whole initialization engine finishes, it
 * registers CustomHttpModule with the application. None of the routes has URL parameters, so each
 * URL matches exactly one action and the order of registration does not matter.
 */
namespace Bright.ChatBotConnector.Helpers
{
    using System;
    using System.Web;
    using System.Web.Mvc;
    using System.Web.Routing;

    using EPiServer.Data.Dynamic;
    using EPiServer.Framework;
    using EPiServer.Framework.Initialization;
    using EPiServer.ServiceLocation;

    using Bright.ChatBotConnector.Helpers;
    using Bright.ChatBotConnector.Initialization;
    using Bright.ChatBotConnector.Models.DataModels;

    [InitializableModule]
    [ModuleDependency(typeof(ServiceContainerInitialization))]
    public class ModuleInitialization : IConfigurableModule
    {
        public void Initialize(InitializationEngine context)
        {
            // Each route is registered with a null name, so none can be looked up by name; links
            // have to use the literal URLs.
            RouteTable.Routes.MapRoute(
                    null, 
                    "solleRa-modules/ChatBotModule", 
                    new { controller = "AdminPage", action = "Index" }
            );

            RouteTable.Routes.MapRoute(
                    null,
                    "solleRa-modules/ChatBotModuleAddAction",
                    new { controller = "AdminPage", action = "AddConfiguration" }
            );

            RouteTable.Routes.MapRoute(
                null,
                "solleRa-modules/ChatBotModule/Edit",
                new { controller = "AdminPage", action = "EditConfiguration" }
            );

            RouteTable.Routes.MapRoute(
                null,
                "solleRa-modules/ChatBotModule/Delete",
                new { controller = "AdminPage", action = "DeleteConfiguration" }
            );

            RouteTable.Routes.MapRoute(
                    null,
                    "solleRa-modules/ChatBotModule/Add",
                    new { controller = "EditConfiguration", action = "Index" }
            );

            RouteTable.Routes.MapRoute(
                null,
                "solleRa-modules/ChatBotModule/Save",
                new { controller = "EditConfiguration", action = "SaveConfiguration" }
            );

            // Inserting at index 0 makes MVC ask this engine first, so the module's view locations
            // are searched before the site's defaults.
            ViewEngines.Engines.Insert(0, new ChatBotViewEngine());
            // The HTTP module is registered only after every initializable module has run, not
            // while this method runs.
            context.InitComplete += InitCompleteHandler;
        }

        private void InitCompleteHandler(object sender, EventArgs e)
        {
            HttpApplication.RegisterModule(typeof(CustomHttpModule));
        }

        public void Uninitialize(InitializationEngine context)
        {
        }

        public void ConfigureContainer(ServiceConfigurationContext context)
        {
        }
    }
}
