/*
 * Appends the chat-bot script to HTML page responses. After each request handler runs, the module
 * checks the content type, routes the request URL to content and loads it as a page. It then
 * builds the page's ancestor path and asks IChatBotService for the matching script, which it
 * writes to the end of the response. Services are resolved once, at construction, and any step
 * that finds nothing stops quietly.
 */
using Bright.ChatBotConnector.Helpers.Services;
using EPiServer;
using EPiServer.Core;
using EPiServer.Logging;
using EPiServer.ServiceLocation;
using EPiServer.Web.Routing;
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace Bright.ChatBotConnector.Initialization
{
    // The functionality of this class is to chatbot floating widget render on all pages.  
    public class CustomHttpModule : IHttpModule
    {
        private static readonly ILogger Logger = LogManager.GetLogger();
        private UrlResolver _urlResolver;
        private readonly IContentLoader _contentLoader;
        private readonly IContentRepository _contentRepository;
        private IChatBotService _chatBotService;
        /// <summary>
        /// A null service makes the handler's guard skip every request. _contentRepository is not
        /// in that guard; GetPagePath handles its null instead.
        /// </summary>
        public CustomHttpModule()
        {
            _urlResolver = ServiceLocator.Current.GetInstance<UrlResolver>();
            _contentLoader = ServiceLocator.Current.GetInstance<IContentLoader>();
            _contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();
            _chatBotService = ServiceLocator.Current.GetInstance<IChatBotService>();
        }

        public void Dispose()
        { }

        public void Init(HttpApplication context)
        {
            // Removing before adding keeps a repeated Init on the same application from
            // subscribing twice; removing a handler that is not attached does nothing.
            context.PostRequestHandlerExecute -= Context_PostRequestHandlerExecute;
            context.PostRequestHandlerExecute += Context_PostRequestHandlerExecute;
        }

        private void Context_PostRequestHandlerExecute(object sender, EventArgs e)
        {
            if (!(sender is HttpApplication)
                 || _urlResolver == null
                 || _contentLoader == null
                 || _chatBotService == null)
            {
                return;
            }
            // only for HTML fromat
            if (((HttpApplication)sender).Response.ContentType != "text/html")
            {
                return;
            }
            // Reached only when ContentType equals text/html exactly, by case-sensitive
            // comparison.
            var absoluteUri = GetAbsolutePageUri((HttpApplication)sender);
            if (string.IsNullOrEmpty(absoluteUri))
            {
                return;
            }
            var content = _urlResolver.Route(new UrlBuilder(absoluteUri));
            if (content == null || content.ContentLink == null)
            {
                return;
            }
            // Built from the numeric ID alone, so the version and provider parts of ContentLink
            // are not carried into the page load.
            var contentReference = new ContentReference(content.ContentLink.ID);
            // Comes from the route helper's current content, not from the content routed above.
            var contentRouteName = GetContentName();
            var contentPath = GetPagePath(content.ContentLink, contentRouteName, _contentRepository);
            var pageData = GetPageData(contentReference, _contentLoader);
            if (pageData == null)
            {
                return;
            }
            // Written after the handler's output, so the script ends up after the page markup
            // already in the response.
            var script = _chatBotService.GetConfigurationForPage(pageData, contentPath, false);
            ((HttpApplication)sender).Response.Write(script.ToHtmlString());
        }

        private string GetAbsolutePageUri(HttpApplication sender)
        {
            string result = null;
            try
            {
                // Reading the URL can throw either exception below; each is logged, and the null
                // result stops the handler.
                result = sender.Request.Url.AbsoluteUri;
            }
            catch (HttpException e)
            {
                Logger?.Warning(e.Message);
            }
            catch (InvalidOperationException e)
            {
                Logger?.Warning(e.Message);
            }
            return result;
        }

        private PageData GetPageData(ContentReference contentReference, IContentLoader contentLoader)
        {
            if (contentReference == null || contentLoader == null)
            {
                return null;
            }

            try
            {
                // Throws ContentNotFoundException when nothing has the reference, and
                // TypeMismatchException when the content is not a page, such as a block. Both give
                // null, so only pages get a script.
                var result = contentLoader.Get<PageData>(contentReference);
                return result;
            }
            catch (ContentNotFoundException e)
            {
                Logger?.Warning(e.Message);
            }
            catch (TypeMismatchException e)
            {
                Logger?.Warning(e.Message);
            }
            return null;
        }

        /// <summary>
        /// Gets the routed content name.
        /// </summary>
        /// <returns></returns>
        private string GetContentName()
        {
            var contentRouteHelper = ServiceLocator.Current.GetInstance<IContentRouteHelper>();
            if (contentRouteHelper == null || contentRouteHelper.Content == null)
            {
                return null;
            }
            return contentRouteHelper.Content.Name;
        }


        private string GetPagePath(ContentReference contentReference, string contentRouteName, IContentRepository contentRepository)
        {   
            if(contentRepository == null)
            {
                return null;
            }
            // Example: ancestors listed nearest-first as Start, Root are reversed to Root, Start,
            // giving "Root\Start\" plus the route name; a null name leaves the trailing backslash.
            return contentRepository.GetAncestors(contentReference).Reverse().Aggregate("", (sum, next) =>
            {
                return sum + next.Name + "\\";
            }) + contentRouteName;
        }
    }
}
