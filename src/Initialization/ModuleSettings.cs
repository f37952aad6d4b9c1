/*
 * Holds constant names and paths for the module's views, along with the Cognigy webchat script
 * link.
 */
using EPiServer.Core;
using EPiServer.Framework;
using EPiServer.PlugIn;

namespace Bright.ChatBotConnector.Initialization
{
    /// <summary>
    /// Basic constants used across plugin
    /// </summary>
    public class ModuleSettings
    {
        // General
        public static readonly string MODULE_NAME = "Bright.ChatBotConnector";
        private static readonly string MODULE_VIEWS_FOLDER = "Views";
        private static readonly string ADMIN_CONTROLLER_NAME = "AdminPage";
        private static readonly string EDIT_CONTROLLER_NAME = "EditConfiguration";
        private static readonly string ADMIN_VIEW_NAME = "Index.cshtml";
        private static readonly string EDIT_VIEW_NAME = "Index.cshtml";
        /// <summary>
        /// Joined with slashes: Views/AdminPage/Index.cshtml, and for the edit view
        /// Views/EditConfiguration/Index.cshtml.
        /// </summary>
        public static readonly string MODULE_ADMIN_VIEW_PATH = $"{MODULE_VIEWS_FOLDER}/{ADMIN_CONTROLLER_NAME}/{ADMIN_VIEW_NAME}";
        public static readonly string MODULE_EDIT_VIEW_PATH = $"{MODULE_VIEWS_FOLDER}/{EDIT_CONTROLLER_NAME}/{EDIT_VIEW_NAME}";

        // Cognigy script settings
        private static readonly string COGNIGY_SCRIPT_VERSION = "v1.1.11";
        /// <summary>
        /// One double-quote character, so the link below comes out wrapped in quotes for use as an
        /// attribute value.
        /// </summary>
        private static readonly string _QUOTE = "\"";
        /// <summary>
        /// The version is inserted between the fixed folder and the file name, and the whole string
        /// starts and ends with a quote.
        /// </summary>
        public static readonly string COGNIGY_SCRIPT_LINK = $"{_QUOTE}https://downloads.cognigy.com/CognigyWebchat/{COGNIGY_SCRIPT_VERSION}/cognigyWebChat.js{_QUOTE}";
    }
}
