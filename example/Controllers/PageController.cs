/*
 * The example host's one page controller: serves the stand-in content store's pages by URL and
 * creates a child page when its form posts a name, as an editor would in the CMS.
 */
using System.Web.Mvc;
using EPiServer;
using EPiServer.Core;
using EPiServer.ServiceLocation;
using EPiServer.Web.Routing;

namespace Example.Controllers
{
    public class PageController : Controller
    {
        public ActionResult Index()
        {
            var page = ServiceLocator.Current.GetInstance<UrlResolver>().Route(new UrlBuilder(Request.Url.AbsoluteUri)) as PageData;
            return page == null ? (ActionResult)HttpNotFound() : View(page);
        }

        [HttpPost]
        public ActionResult Index(string name)
        {
            var parent = ServiceLocator.Current.GetInstance<UrlResolver>().Route(new UrlBuilder(Request.Url.AbsoluteUri));
            ServiceLocator.Current.GetInstance<ContentStore>().Create(new PageData { ParentLink = parent.ContentLink, Name = name });
            return Redirect(Request.Url.AbsolutePath.TrimEnd('/') + "/" + name.ToLowerInvariant());
        }
    }
}
