/*
 * The example host: does what the CMS does for the add-on and no more. At pre-start it runs the
 * stand-in initialization engine (so the add-on's module maps its routes and registers its HTTP
 * module) and fills the stand-in content store with a small page tree in two languages. The
 * sign-in stand-in makes every request user a member of WebAdmins.
 */
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Web;
using System.Web.Compilation;
using System.Web.Mvc;
using System.Web.Routing;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Framework.Initialization;
using EPiServer.ServiceLocation;

[assembly: PreApplicationStartMethod(typeof(Example.SiteStart), "Start")]

namespace Example
{
    public static class SiteStart
    {
        public static void Start()
        {
            new InitializationEngine(BuildManager.GetReferencedAssemblies().Cast<Assembly>()).Initialize();
            Seed(ServiceLocator.Current.GetInstance<ContentStore>(), ServiceLocator.Current.GetInstance<LanguageBranchRepository>());
        }

        public static void Seed(ContentStore content, LanguageBranchRepository languages)
        {
            languages.Enabled.Add(new LanguageBranch { ID = 1, LanguageID = "en", Name = "English" });
            languages.Enabled.Add(new LanguageBranch { ID = 2, LanguageID = "sv", Name = "Svenska" });
            content.Create(new PageData { ContentLink = ContentReference.RootPage, Name = "Root" });
            content.Create(new PageData { ContentLink = ContentReference.WasteBasket, ParentLink = ContentReference.RootPage, Name = "Recycle Bin" });
            ContentReference.StartPage = content.Create(new PageData { ParentLink = ContentReference.RootPage, Name = "Start" });
            content.Create(new PageData { ParentLink = ContentReference.StartPage, Name = "About" });
            var news = content.Create(new PageData { ParentLink = ContentReference.StartPage, Name = "News" });
            content.Create(new PageData { ParentLink = news, Name = "Article" });
        }
    }

    public class Global : HttpApplication
    {
        protected void Application_Start()
        {
            RouteTable.Routes.MapRoute(null, "{*url}", new { controller = "Page", action = "Index" });
            RouteTable.Routes.MapRoute(null, "{controller}/{action}");
        }

        protected void Application_AuthenticateRequest()
        {
            Context.User = new GenericPrincipal(new GenericIdentity("admin"), new[] { "WebAdmins" });
        }
    }
}
