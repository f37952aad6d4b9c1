/*
 * Renders the chatbot markup for the page being requested. It resolves the current request URL to
 * page data and finds the routed page path. When both are found, it asks IChatBotService for that
 * page's configuration markup. Otherwise it returns an empty HTML string.
 */
using System.Web;
using System.Web.Mvc;
using Bright.ChatBotConnector.Helpers.Routing;
using Bright.ChatBotConnector.Helpers.Services;
using EPiServer;
using EPiServer.ServiceLocation;
using EPiServer.Web.Routing;


namespace Bright.ChatBotConnector.Controllers
{
    public class ChatBotController : Controller
    {
        private readonly IChatBotService _chatBotService;
        private readonly UrlResolver _urlResolver;
        private readonly IContentLoader _contentLoader;
        private readonly IContentRepository _contentRepository;
        private readonly IContentRouteHelper _contentRouteHelper;

        public ChatBotController(
            IChatBotService chatBotService, UrlResolver urlResolver, IContentLoader contentLoader, IContentRepository contentRepository, IContentRouteHelper contentRouteHelper)
        {
            _chatBotService = chatBotService;
            _urlResolver = urlResolver;
            _contentLoader = contentLoader;
            _contentRepository = contentRepository;
            _contentRouteHelper = contentRouteHelper;
        }

        public ChatBotController()
            : this(ServiceLocator.Current.GetInstance<IChatBotService>(), ServiceLocator.Current.GetInstance<UrlResolver>(), ServiceLocator.Current.GetInstance<IContentLoader>(), ServiceLocator.Current.GetInstance<IContentRepository>(), ServiceLocator.Current.GetInstance<IContentRouteHelper>())
        { }

        public MvcHtmlString Index()
        {
            
            // HttpContext.Current can be null outside a request, and the null-conditional then
            // passes null as the URL to UrlToPageData.
            var pageData = RoutingHelper.UrlToPageData(System.Web.HttpContext.Current?.Request.Url.AbsoluteUri, _urlResolver, _contentLoader);
            var pagePath = RoutingHelper.GetPagePath(_contentRouteHelper, _contentRepository);
            // Both the path and the page data are required; if either is missing, the empty string
            // below is returned and no chatbot markup is emitted.
            if (!string.IsNullOrEmpty(pagePath) && pageData != null)
            {
                // Passing true sets isManual, which defaults to false in IChatBotService.
                return _chatBotService.GetConfigurationForPage(pageData, pagePath, true);
            }

            return new MvcHtmlString(string.Empty);
        }
    }
}
