/*
 * Widens the Razor view engine's search paths so the module's views are found under either the
 * EPiServer path or the protected modules path. Full views always resolve to Index.cshtml in a
 * folder named after the controller ({1}), whatever view name is requested. Partial views resolve
 * by name ({0}). Each list gets two new locations after the defaults.
 */
namespace Bright.ChatBotConnector.Helpers
{
    using System.Linq;
    using System.Web.Mvc;

    public class ChatBotViewEngine : RazorViewEngine
    {
        public ChatBotViewEngine()
        {
            ViewLocationFormats = ViewLocationFormats.Union(new[]
            {
                "~/EPiServer/Bright.ChatBotConnector/Views/{1}/Index.cshtml",
                "~/modules/_protected/Bright.ChatBotConnector/Views/{1}/Index.cshtml"
            }).ToArray();

            PartialViewLocationFormats = PartialViewLocationFormats.Union(new[]
            {
                "~/EPiServer/Bright.ChatBotConnector/Views/{0}.cshtml",
                "~/modules/_protected/Bright.ChatBotConnector/Views/{0}.cshtml"
            }).ToArray();
        }
    }
}
