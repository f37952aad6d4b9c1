/*
 * Serves the admin-menu pages for chatbot configurations: a list view, an empty edit form with a
 * page tree and the enabled languages, an edit form for a stored configuration, and a delete
 * action that renders the list again. Data comes from IChatBotService, the language branch
 * repository and the content loader. These are either injected or taken from the service locator
 * by the parameterless constructor. Posted edits go to EditConfigurationController, which uses the
 * same edit view path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using Bright.ChatBotConnector.Helpers;
using Bright.ChatBotConnector.Models.ViewModels;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.PlugIn;
using EPiServer.ServiceLocation;
using EPiServer.Shell;
using EPiServer.Web.Routing;
using Bright.ChatBotConnector.Helpers.Services;
using Bright.ChatBotConnector.Initialization;

namespace Bright.ChatBotConnector.Controllers
{
    /// <summary>
    /// The Authorize attribute limits every action to the Administrators and WebAdmins roles, and
    /// the GuiPlugIn attribute lists the page in both admin menus.
    /// </summary>
    [GuiPlugIn(DisplayName = "Cognigy chatbot", Description = "Cognigy chatbot plugin", Area = PlugInArea.AdminMenu | PlugInArea.AdminConfigMenu, Url = "/solleRa-modules/ChatBotModule")]
    [Authorize(Roles = "Administrators, WebAdmins")]
    public class AdminPageController : Controller
    {
        private readonly IChatBotService _chatBotService;

        private readonly ILanguageBranchRepository _iLanguageBranchRepository;
        private readonly IContentLoader _iContentLoader;

        public AdminPageController(
            IChatBotService chatBotService,  ILanguageBranchRepository iLanguageBranchRepository, IContentLoader iContentLoader)
        {
            _chatBotService = chatBotService;
            _iLanguageBranchRepository = iLanguageBranchRepository;
            _iContentLoader = iContentLoader;
        }

        /// <summary>
        /// Resolves the same three services from ServiceLocator.Current, so the controller can be
        /// created without constructor injection.
        /// </summary>
        public AdminPageController()
            : this(ServiceLocator.Current.GetInstance<IChatBotService>(), ServiceLocator.Current.GetInstance<ILanguageBranchRepository>(), ServiceLocator.Current.GetInstance<IContentLoader>())
        { }


        /// <summary>
        /// Both view paths join the protected root path, the module name and a view path. They are
        /// virtual, so a subclass can return other locations.
        /// </summary>
        protected virtual string GetAdminPath => 
            $"{Paths.ProtectedRootPath}{ModuleSettings.MODULE_NAME}/{ModuleSettings.MODULE_ADMIN_VIEW_PATH}";

        protected virtual string GetEditPath =>
            $"{Paths.ProtectedRootPath}{ModuleSettings.MODULE_NAME}/{ModuleSettings.MODULE_EDIT_VIEW_PATH}";


        public ActionResult Index()
        {
            return View(GetAdminPath, _chatBotService.GetConfigListViewModel());
        }

        public ActionResult AddConfiguration()
        {
            // Builds the page tree from the root page with an empty page list, where
            // SaveConfiguration passes the posted pages instead.
            var pagesTree = ContentLocationExtensions.CreateNode(ContentReference.RootPage, new List<PageNode>() ,_iContentLoader);
            return View(GetEditPath, new ConfigurationItemViewModel { ChoosedLanguages = GetSystemLanguages(), PagesTree = pagesTree });
        }
        public ActionResult EditConfiguration(int id)
        {
            var config = _chatBotService.LoadConfiguration(id);
         
            // Merges the stored languages with the currently enabled ones. Union keeps the stored
            // entries first and adds only enabled languages whose LanguageEpiId is not already
            // present, e.g. stored {1} and enabled {1, 2} give {1 (stored), 2}.
            config.ChoosedLanguages = SanitizeLanguages(config.ChoosedLanguages);
            
            return View(GetEditPath, config);
        }

        public ActionResult DeleteConfiguration(int id)
        {
            _chatBotService.DeleteConfiguration(id);
            // After deleting, renders the list view directly instead of redirecting, so the
            // browser stays on the delete URL.
            return View(GetAdminPath, _chatBotService.GetConfigListViewModel());
        }

        private List<LanguageInfo> GetSystemLanguages()
        {
            return new List<LanguageInfo>(_iLanguageBranchRepository.ListEnabled().Select(item => new LanguageInfo(item)));
        }
        private List<LanguageInfo> SanitizeLanguages(IEnumerable<LanguageInfo> existingLanguages)
        {
            return existingLanguages.Union(GetSystemLanguages(), new LanguageComparer()).ToList();
        }

    }

    /// <summary>
    /// Treats two LanguageInfo values as equal when their LanguageEpiId matches and uses that id as
    /// the hash code, so all other fields are ignored by the Union above.
    /// </summary>
    internal class LanguageComparer : IEqualityComparer<LanguageInfo>
    {
        public bool Equals(LanguageInfo p1, LanguageInfo p2)
        {
            return p1.LanguageEpiId == p2.LanguageEpiId;
        }

        public int GetHashCode(LanguageInfo p)
        {
            return p.LanguageEpiId;
        }
    }
}
