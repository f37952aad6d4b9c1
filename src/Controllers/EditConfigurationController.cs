/*
 * Handles the configuration edit form. Index shows the edit view for a given model.
 * SaveConfiguration flattens the posted page tree into a page list and checks the model state.
 * When it is valid, it saves through IChatBotService and redirects to the admin list; otherwise it
 * rebuilds the tree from the posted pages and shows the form again.
 */
using System;
using System.Collections.Generic;
using System.Web.Mvc;
using Bright.ChatBotConnector.Helpers;
using Bright.ChatBotConnector.Models.ViewModels;
using EPiServer;
using EPiServer.Core;
using EPiServer.ServiceLocation;
using EPiServer.Shell;
using Bright.ChatBotConnector.Helpers.Services;
using Bright.ChatBotConnector.Initialization;

namespace Bright.ChatBotConnector.Controllers
{
    public class EditConfigurationController : Controller
    {
        private readonly IChatBotService _chatBotService;
        private readonly IContentLoader _iContentLoader;
        private readonly string _editViewPath;

        public EditConfigurationController(
            IChatBotService chatBotService, IContentLoader iContentLoader)
        {
            _chatBotService = chatBotService;
            _iContentLoader = iContentLoader;

            // configure view path
            _editViewPath = $"{Paths.ProtectedRootPath}{ModuleSettings.MODULE_NAME}/{ModuleSettings.MODULE_EDIT_VIEW_PATH}";
        }

        public EditConfigurationController()
            : this(ServiceLocator.Current.GetInstance<IChatBotService>(), ServiceLocator.Current.GetInstance<IContentLoader>())
        { }

        public ActionResult Index(ConfigurationItemViewModel model)
        {
            return View(_editViewPath, model ?? new ConfigurationItemViewModel());
        }

        [HttpPost]
        public ActionResult SaveConfiguration(ConfigurationItemViewModel input)
        {
            // A null header logo URL is replaced with an empty string, but only when BasicConfig
            // itself exists.
            if (input == null || input.BasicConfig?.HeaderLogoUrl == null )
            {
                if (input?.BasicConfig != null)
                {
                    input.BasicConfig.HeaderLogoUrl = "";
                }
            }
            // Pages is recomputed from the tree on every post, so any value posted in Pages
            // directly is overwritten.
            input.Pages = FlattenTree(input.PagesTree);

            if (ModelState.IsValid)
            {
                _chatBotService.SaveConfiguration(input);
                return RedirectToAction("Index", "AdminPage");
            }
           

            // On invalid input the tree is rebuilt from the root page using the flattened list
            // before the form is shown again.
            input.PagesTree = ContentLocationExtensions.CreateNode(ContentReference.RootPage, input.Pages, _iContentLoader);
            return View(_editViewPath, input);
        }

        /// <summary>
        /// Flattens in depth-first pre-order, so each node comes before its descendants, e.g. root
        /// with children A (child C) and B gives root, A, C, B. A node with null Children ends its
        /// branch.
        /// </summary>
        private static List<PageNode> FlattenTree(PageNode currentNode)
        {
            var list = new List<PageNode>{currentNode};

            if (currentNode.Children == null)
            {
                return list;
            }
            foreach (var node in currentNode.Children)
            {
                list.AddRange(FlattenTree(node));
            }
            return list;
        }
    }

}
