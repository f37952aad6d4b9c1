/*
 * Converts between URLs, content references and pages through the CMS router, and builds a
 * backslash-separated path of page names. The methods return null or an empty string when an input
 * or a service is missing or a URL resolves to nothing.
 */
namespace Bright.ChatBotConnector.Helpers.Routing
{
	using System.Collections.Generic;
	using System.Web.Caching;
	using System.Web.Mvc;

	using EPiServer;
	using EPiServer.Core;
	using EPiServer.Web.Routing;

	public class RoutingHelper
    {
        private static ContentReference UrlToContentReference(string url, UrlResolver urlResolver)
        {
            if (string.IsNullOrEmpty(url))
                return null;

			UrlBuilder internalUrlBuilder = new UrlBuilder(url);
            IContent content = urlResolver.Route(internalUrlBuilder);

            // An ID of 0 counts as no content.
            if (content == null || content.ContentLink == null || content.ContentLink.ID == 0)
                return null;

            // The reference is rebuilt from the ID alone, so the version and provider parts of the
            // routed reference are dropped.
            return new ContentReference(content.ContentLink.ID);
        }

        public static PageData UrlToPageData(string url,  UrlResolver urlResolver, IContentLoader contentLoader)
        {
            if (urlResolver == null || contentLoader == null)
            {
                return null;
            }

            ContentReference contentRef = UrlToContentReference(url, urlResolver);
            if (contentRef == null)
            {
                return null;
            }
            PageData currentPage;
            // TryGet leaves currentPage null when the content can't be loaded as a page, so a URL
            // that routes to other content returns null.
            contentLoader.TryGet(contentRef, out currentPage);

            return currentPage;
        }

		public static string GetPagePath(IContentRouteHelper contentRouteHelper, IContentRepository contentRepository)
		{
			if (contentRouteHelper == null || contentRouteHelper.ContentLink == null || contentRouteHelper.Content == null || contentRepository == null)
			{
				return string.Empty;
			}

			// The ancestors are reversed before they are joined. If GetAncestors yields Start and
			// then Root for a page named About, the path is Root\Start\About.
			var result = GetAncestors(contentRouteHelper.ContentLink, contentRepository).Rev()
				.Fold("", (sum, next) => sum + next.Name + "\\") +
			             contentRouteHelper.Content.Name;

			return result;
		}

		private static IEnumerable<IContent> GetAncestors(ContentReference contentReference, IContentRepository contentRepository)
		{
			return contentRepository.GetAncestors(contentReference);
		}
	}
}
