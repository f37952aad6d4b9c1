/*
 * Stores chatbot configurations in the Dynamic Data Store and serves them both to the admin
 * screens and to page rendering. Each public method opens the store for the configuration type,
 * reads or writes records matched by their store ID, and disposes the store. A handler for the
 * content-created event keeps the page list of every stored configuration current by adding each
 * new page with its parent's selection state. Rendering picks the first enabled configuration
 * whose language and page selections match the current page and turns its basic settings into a
 * script.
 */
using System.Collections.Generic;
using System.Linq;
using EPiServer;
using EPiServer.Core;
using EPiServer.Data.Dynamic;
using EPiServer.ServiceLocation;

using Bright.ChatBotConnector.Helpers.Resources;
using Bright.ChatBotConnector.Models.DataModels;
using Bright.ChatBotConnector.Models.ViewModels;

namespace Bright.ChatBotConnector.Helpers.Services
{
    /// <summary>
    /// As a singleton, one instance and its event subscription last for the application's lifetime.
    /// </summary>
    [ServiceConfiguration(ServiceType = typeof(IChatBotService), Lifecycle = ServiceInstanceScope.Singleton)]
    public class DataDdsService : IChatBotService
    {
        private readonly IResourceProvider _resourceProvider;
        private readonly IContentLoader _contentLoader;

        // this is needed so edit booth works, don't use it for anything besides this
        public DataDdsService()
        {
            // Resolves its dependencies from the service locator instead of taking them as
            // parameters.
            _resourceProvider = ServiceLocator.Current.GetInstance<IResourceProvider>();
            _contentLoader = ServiceLocator.Current.GetInstance<IContentLoader>();

            var contentEvents = ServiceLocator.Current.GetInstance<IContentEvents>();
            // Removing the handler before adding it keeps a single subscription if the same
            // instance runs this code again; a different instance adds its own handler.
            contentEvents.CreatedContent -= OnCreatedContent;
            contentEvents.CreatedContent += OnCreatedContent;

        }

        public DataDdsService(IContentLoader contentLoader, IContentEvents contentEvents, IResourceProvider resourceProvider)
        {
            _resourceProvider = resourceProvider;
            _contentLoader = contentLoader;

            contentEvents.CreatedContent -= OnCreatedContent;
            contentEvents.CreatedContent += OnCreatedContent;

        }

        private void OnCreatedContent(object sender, ContentEventArgs newPage)
        {
            // Only pages are tracked; blocks, media and other content are ignored.
            if (!(newPage.Content is PageData))
            {
                return;
            }

            using (var store = DynamicDataStoreFactory.Instance.GetOrCreateStore(typeof(ConfigurationItemDataModel)))
            {
                // The parent is loaded as IContent by GetParent and then loaded again as PageData.
                var newParentPageData = _contentLoader.Get<PageData>(ContentLocationExtensions.GetParent(newPage.ContentLink, _contentLoader).ContentLink);

                if (newParentPageData == null)
                {
                    return;
                }

                store.Items<ConfigurationItemDataModel>().ToList().ForEach(configuration =>
                {
                    // The new node takes its parent's Selected state in each configuration. If the
                    // parent is selected in configuration A and missing from B, the page is
                    // selected in A and unselected in B. Every configuration is saved, whatever
                    // its parent state.
                    PageNode newNode = new PageNode(newPage.Content as PageData)
                    {
                        Selected = configuration.Pages.FirstOrDefault(p => p.Guid == newParentPageData.ContentGuid.ToString())?.Selected ?? false,
                    };

                    configuration.Pages.Add(newNode);
                    store.Save(configuration); 
                });
            }

        }

        public ConfigurationListViewModel GetConfigListViewModel()
        {
            using (var store = DynamicDataStoreFactory.Instance.GetOrCreateStore(typeof(ConfigurationItemDataModel)))
            {
                // LoadAll reads every record into a list before the store is disposed.
                var configurations = store.LoadAll<ConfigurationItemDataModel>().ToList();

                var model = new ConfigurationListViewModel
                {
                    Configurations = configurations.Select(x => x.ToViewModel()),
                };

                return model;
            }
        }
        public ConfigurationItemViewModel SaveConfiguration(ConfigurationItemViewModel userInput)
        {
            using (var store = DynamicDataStoreFactory.Instance.GetOrCreateStore(typeof(ConfigurationItemDataModel)))
            {
                // Matches an existing record by the numeric store ID inside its identity; a
                // ConfigurationId with no match leaves alreadyExist null.
                var alreadyExist = store.Items<ConfigurationItemDataModel>().FirstOrDefault(m => m.Id.StoreId == userInput.ConfigurationId);

                var toSave = userInput.ToDataModel();
                if (alreadyExist != null)
                {
                    // Copying both identities makes the save overwrite the stored record and its
                    // nested basic configuration instead of adding new ones.
                    toSave.Id = alreadyExist.Id;
                    toSave.BasicConfig.Id = alreadyExist.BasicConfig.Id;
                }
                store.Save(toSave);

                return toSave.ToViewModel();
            }
        }

        public ConfigurationItemViewModel LoadConfiguration(int id)
        {
            using (var store = DynamicDataStoreFactory.Instance.GetOrCreateStore(typeof(ConfigurationItemDataModel)))
            {
                var configuration = store.Items<ConfigurationItemDataModel>().FirstOrDefault(item => item.Id.StoreId == id);
                // An unknown id gives an empty view model, and its tree is built from an empty
                // saved list, so every page starts unselected.
                var vm = configuration?.ToViewModel() ?? new ConfigurationItemViewModel();

                var flatData = (configuration != null && configuration.Pages != null) ? configuration.Pages.ToList() : new List<PageNode>();

                // The tree always starts at the site root page, so selections are shown for the
                // whole site.
                vm.PagesTree = ContentLocationExtensions.CreateNode(ContentReference.RootPage, flatData, _contentLoader);

                return vm;
            }
        }
        public ConfigurationItemViewModel DeleteConfiguration(int id)
        {
            using (var store = DynamicDataStoreFactory.Instance.GetOrCreateStore(typeof(ConfigurationItemDataModel)))
            {
                var toDelete = store.Items<ConfigurationItemDataModel>().FirstOrDefault(m => m.Id.StoreId == id);
                if (toDelete != null)
                {
                    // An id with no stored record is ignored; the method returns null either way.
                    store.Delete(toDelete);
                }
            }

            return null;
        }

        public System.Web.Mvc.MvcHtmlString GetConfigurationForPage(PageData pageData, string pagePath, bool isManual = false)
        {
            // An empty path renders nothing, and the store is never opened.
            if (string.IsNullOrEmpty(pagePath))
            {
                return new System.Web.Mvc.MvcHtmlString("");
            }

            using (var store = DynamicDataStoreFactory.Instance.GetOrCreateStore(typeof(ConfigurationItemDataModel)))
            {
                var config = store.Items<ConfigurationItemDataModel>().ToList().FirstOrDefault(c =>
                {
                    // A configuration matches only when it is enabled, its manual flag equals
                    // isManual, one of its selected languages equals the page culture's two-letter
                    // code, and the page's GUID is selected. A page in en-GB matches a selected
                    // language stored as "en". The first match in store order wins.
                    if (c.IsEnabled && c.IsConfigManual == isManual)
                    {
                        var anyLang = c.ChoosedLanguages.Any(lang => lang.Selected && lang.LanguageCode == pageData.Language.TwoLetterISOLanguageName);

                        if (anyLang)
                        {
                            return c.Pages.Any(page => page.Selected && page.Guid == pageData.ContentGuid.ToString());      
                        }
                    }

                    return false;
                });

                if (config?.BasicConfig != null)
                {
                    // The session and user values are set on the loaded object only for this
                    // render and are not saved back to the store.
                    var sess = System.Web.HttpContext.Current?.Session;
                    config.BasicConfig.SessionId = sess?.SessionID;
                    config.BasicConfig.UserId = "testUser01";
                }

                // When nothing matches, a hidden placeholder paragraph is rendered instead of a
                // script.
                var html = new System.Web.Mvc.MvcHtmlString(config != null ? config.BasicConfig?.ToHtmlScript(_resourceProvider).ToString() : "<p hidden>Chatbot DISABLED</p>");

	            return html;
            }
        }
    }
}
