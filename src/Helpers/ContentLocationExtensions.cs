/*
 * Builds a tree of page nodes for the configuration editor by walking the content tree down from a
 * given page. CreateNode loads the page and looks up its saved entry in a flat list of stored
 * nodes. It then recurses into each child page, skipping the waste basket, so the result follows
 * the current site structure while keeping each page's saved selection and identity. Pages with no
 * saved entry start unselected and get a fresh identity.
 */
namespace Bright.ChatBotConnector.Helpers
{
    using System.Collections.Generic;
    using System.Linq;
    using EPiServer;
    using EPiServer.Core;
    using EPiServer.Data;

    using Models.ViewModels;

    public static class ContentLocationExtensions
    {
        public static List<ContentReference> GetPageDescendants(ContentReference currentPage, IContentLoader contentLoader)
        {
            return contentLoader.GetDescendents(currentPage).ToList();
        }

        public static IEnumerable<PageData> GetChildren(ContentReference currentPage, IContentLoader contentLoader)
        {
            // AutoDetect(true) takes the language from the current context and falls back to the
            // master language, so children without a translation still appear in the tree.
            return contentLoader.GetChildren<PageData>(currentPage, LanguageSelector.AutoDetect(true));
        }

        public static IContent GetParent(ContentReference currentPage, IContentLoader contentLoader)
        {
            return contentLoader.Get<IContent>(contentLoader.Get<IContent>(currentPage).ParentLink);
        }

        public static PageNode CreateNode(ContentReference currentPage, List<PageNode> flatData, IContentLoader contentLoader)
        {
            var page = contentLoader.Get<PageData>(currentPage);
            // The match tests whether the stored Guid text contains the page's GUID text; when
            // several entries match, the first in list order wins.
            var selected = flatData.FirstOrDefault(item => item.Guid.Contains(page.ContentGuid.ToString()));

            return new PageNode(page)
            {
                Children = GetChildren(currentPage, contentLoader)
                    .FilterOutSystemPages()
                    .Fold(new List<PageNode>(), (sum, next) =>
                    {
                        sum.Add(CreateNode(next.ContentLink, flatData, contentLoader));
                        return sum;
                    }),
                Selected = selected?.Selected ?? false,
                Id = selected?.Id ?? Identity.NewIdentity(),
            };
        }
    }
}
