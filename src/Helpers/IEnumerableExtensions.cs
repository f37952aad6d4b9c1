/*
 * Removes the waste basket from a sequence of pages by comparing content IDs only, which keeps it
 * out of the configuration page tree.
 */
namespace Bright.ChatBotConnector.Helpers
{
    using System.Collections.Generic;

    using EPiServer.Core;

    public static class IEnumerableExtensions
    {
        public static IEnumerable<PageData> FilterOutSystemPages(this IEnumerable<PageData> collection)
        {
            return collection.Filter(m => m.ContentLink.ID != ContentReference.WasteBasket.ID);
        }
        
    }
}
