/*
 * Stand-in for the CMS host's content repository (EPiServer), which no registry serves here: an
 * in-memory page tree that the loader and repository interfaces read, raising CreatedContent when
 * a page is created. A page is held once and handed out in the language of the request, which the
 * first segment of its URL names (the first enabled language when none does).
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web;
using EPiServer.Core;
using EPiServer.DataAbstraction;

namespace EPiServer
{
    public interface IContentLoader
    {
        T Get<T>(ContentReference contentLink) where T : IContent;
        bool TryGet<T>(ContentReference contentLink, out T content) where T : IContent;
        IEnumerable<T> GetChildren<T>(ContentReference contentLink, LanguageSelector selector) where T : IContent;
        IEnumerable<ContentReference> GetDescendents(ContentReference contentLink);
    }

    public interface IContentRepository : IContentLoader
    {
        IEnumerable<IContent> GetAncestors(ContentReference contentLink);
    }

    public interface IContentEvents
    {
        event EventHandler<ContentEventArgs> CreatedContent;
    }

    public class UrlBuilder
    {
        public UrlBuilder(string url)
        {
            // Only the path of the URL is kept, resolved against a fixed local host, whereas
            // EPiServer's UrlBuilder also keeps the scheme, host, query and fragment.
            Path = new Uri(new Uri("http://localhost/"), url).AbsolutePath;
        }

        public string Path { get; }
    }

    public class ContentStore : IContentRepository, IContentEvents
    {
        private readonly ConcurrentDictionary<int, IContent> _contents = new ConcurrentDictionary<int, IContent>();
        private readonly ILanguageBranchRepository _languages;

        public ContentStore(ILanguageBranchRepository languages)
        {
            _languages = languages;
        }

        public event EventHandler<ContentEventArgs> CreatedContent;

        /// <summary>Adds the page under its ParentLink, with the next free ID unless it has one.</summary>
        public ContentReference Create(PageData page)
        {
            lock (_contents)
            {
                page.ContentLink = page.ContentLink ?? new ContentReference(_contents.Keys.DefaultIfEmpty().Max() + 1);
                page.ContentGuid = page.ContentGuid == Guid.Empty ? Guid.NewGuid() : page.ContentGuid;
                _contents[page.ContentLink.ID] = page;
            }
            CreatedContent?.Invoke(this, new ContentEventArgs(page));
            return page.ContentLink;
        }

        public T Get<T>(ContentReference contentLink) where T : IContent
        {
            var content = Load(contentLink, LanguageOf(HttpContext.Current?.Request.Path));
            if (content == null)
            {
                throw new ContentNotFoundException($"Content {contentLink?.ID} was not found.");
            }
            if (!(content is T result))
            {
                throw new TypeMismatchException($"Content {contentLink.ID} is not a {typeof(T).Name}.");
            }
            return result;
        }

        public bool TryGet<T>(ContentReference contentLink, out T content) where T : IContent
        {
            var found = Load(contentLink, LanguageOf(HttpContext.Current?.Request.Path));
            content = found is T result ? result : default(T);
            return found is T;
        }

        /// <summary>
        /// The selector is ignored here. Children come in the language named by the request path,
        /// whereas EPiServer's loader chooses their language by the selector.
        /// </summary>
        public IEnumerable<T> GetChildren<T>(ContentReference contentLink, LanguageSelector selector) where T : IContent
        {
            return Children(contentLink).Select(c => Get<IContent>(c.ContentLink)).OfType<T>().ToList();
        }

        public IEnumerable<ContentReference> GetDescendents(ContentReference contentLink)
        {
            return Children(contentLink).SelectMany(c => new[] { c.ContentLink }.Concat(GetDescendents(c.ContentLink))).ToList();
        }

        /// <summary>Nearest first, ending with the root.</summary>
        public IEnumerable<IContent> GetAncestors(ContentReference contentLink)
        {
            var ancestors = new List<IContent>();
            for (var c = Load(Load(contentLink, null)?.ParentLink, null); c != null; c = Load(c.ParentLink, null))
            {
                ancestors.Add(c);
            }
            return ancestors;
        }

        internal IEnumerable<IContent> Children(ContentReference contentLink)
        {
            return _contents.Values.Where(c => c.ParentLink?.ID == contentLink?.ID).OrderBy(c => c.ContentLink.ID).ToList();
        }

        internal IContent Load(ContentReference contentLink, CultureInfo language)
        {
            if (contentLink == null || !_contents.TryGetValue(contentLink.ID, out var content))
            {
                return null;
            }
            return content is PageData page && language != null ? page.InLanguage(language) : content;
        }

        internal CultureInfo LanguageOf(string path)
        {
            var segment = (path ?? "").Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
            var enabled = _languages.ListEnabled().ToList();
            var branch = enabled.FirstOrDefault(l => l.LanguageID == segment) ?? enabled.FirstOrDefault();
            return branch == null ? CultureInfo.InvariantCulture : new CultureInfo(branch.LanguageID);
        }
    }
}
