/*
 * Stand-in for the CMS host's URL routing (EPiServer.Web.Routing), which no registry serves here.
 * A URL is an optional language segment followed by the lower-case names of the pages below the
 * start page: /sv/news/article. The route helper routes the current request's URL.
 */
using System;
using System.Linq;
using System.Web;
using EPiServer.Core;

namespace EPiServer.Web.Routing
{
    public class UrlResolver
    {
        private readonly ContentStore _store;

        public UrlResolver(ContentStore store)
        {
            _store = store;
        }

        public virtual IContent Route(UrlBuilder url)
        {
            var language = _store.LanguageOf(url.Path);
            var segments = url.Path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            if (segments.FirstOrDefault() == language.Name)
            {
                segments.RemoveAt(0);
            }
            var link = ContentReference.StartPage;
            foreach (var segment in segments)
            {
                link = _store.Children(link).FirstOrDefault(c => c.Name.ToLowerInvariant() == segment.ToLowerInvariant())?.ContentLink;
            }
            return _store.Load(link, language);
        }
    }

    public interface IContentRouteHelper
    {
        ContentReference ContentLink { get; }
        IContent Content { get; }
    }

    public class ContentRouteHelper : IContentRouteHelper
    {
        private readonly UrlResolver _urlResolver;

        public ContentRouteHelper(UrlResolver urlResolver)
        {
            _urlResolver = urlResolver;
        }

        public IContent Content => HttpContext.Current == null ? null : _urlResolver.Route(new UrlBuilder(HttpContext.Current.Request.Url.AbsoluteUri));

        public ContentReference ContentLink => Content?.ContentLink;
    }
}
