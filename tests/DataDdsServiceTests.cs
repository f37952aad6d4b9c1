/*
 * The rules of DataDdsService, in process, on the stand-in content store seeded as the example
 * site seeds it: save, load and delete by store id, which configuration a page gets, and how a new
 * page is ticked.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Bright.ChatBotConnector.Helpers.Resources;
using Bright.ChatBotConnector.Helpers.Services;
using Bright.ChatBotConnector.Models.DataModels;
using Bright.ChatBotConnector.Models.ViewModels;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Data.Dynamic;
using Example;
using Xunit;

namespace Bright.ChatBotConnector.Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so the constructor gives every test a fresh
    /// content store. The data store factory is a static singleton, though, so its table has to be
    /// emptied explicitly.
    /// </summary>
    public class DataDdsServiceTests
    {
        private readonly ContentStore _content;
        private readonly DataDdsService _service;

        public DataDdsServiceTests()
        {
            using (var store = DynamicDataStoreFactory.Instance.GetOrCreateStore(typeof(ConfigurationItemDataModel)))
            {
                // LoadAll hands back copies that still carry their Id, so Delete on each copy
                // removes the stored row. Without this, configurations saved by an earlier test
                // would appear in the list assertions.
                store.LoadAll<ConfigurationItemDataModel>().ToList().ForEach(store.Delete);
            }
            var languages = new LanguageBranchRepository();
            _content = new ContentStore(languages);
            // Seeding assigns IDs in order: Root 1 and Recycle Bin 2 are fixed, then Start gets 3,
            // About 4, News 5 and Article 6. The static StartPage is set to 3 again each time.
            SiteStart.Seed(_content, languages);
            _service = new DataDdsService(_content, _content, new ClientResourceProvider(null));
        }

        /// <summary>
        /// Outside a request the store hands out a copy in the first enabled language, English, so
        /// setting Language here changes only the returned copy and not the stored page. Single
        /// throws for a name that is not in the tree.
        /// </summary>
        private PageData Page(string name, string language = "en")
        {
            var page = _content.GetDescendents(ContentReference.RootPage).Select(c => _content.Get<PageData>(c)).Single(p => p.Name == name);
            page.Language = new CultureInfo(language);
            return page;
        }

        /// <summary>
        /// Every call passes -1 as the id, selects English but not Swedish, uses one fixed endpoint
        /// and token, and ticks only the named pages.
        /// </summary>
        private ConfigurationItemViewModel Save(string name, bool enabled, bool manual, params string[] pages)
        {
            return _service.SaveConfiguration(new ConfigurationItemViewModel
            {
                ConfigurationId = -1,
                ConfigName = name,
                IsEnabled = enabled,
                IsConfigManual = manual,
                BasicConfig = new CognigyConfigViewModel { BaseUrl = "https://endpoint", UrlToken = "token" },
                ChoosedLanguages = new List<LanguageInfo> { new LanguageInfo { LanguageCode = "en", Selected = true }, new LanguageInfo { LanguageCode = "sv" } },
                Pages = pages.Select(p => new PageNode(Page(p)) { Selected = true }).ToList(),
            });
        }

        [Fact]
        public void SaveLoadAndDeleteGoByStoreIdAndIgnoreAnUnknownId()
        {
            var first = Save("First", true, false, "About");
            var second = Save("Second", false, true);
            Assert.NotEqual(first.ConfigurationId, second.ConfigurationId);

            first.ConfigName = "First again";
            _service.SaveConfiguration(first);
            var loaded = _service.LoadConfiguration((int)first.ConfigurationId);
            Assert.Equal("First again", loaded.ConfigName);
            Assert.Equal("token", loaded.BasicConfig.UrlToken);
            // The loaded tree nests pages from the root down, so About is found under Start.
            Assert.True(loaded.PagesTree.Children.Single(p => p.PageName == "Start").Children.Single(p => p.PageName == "About").Selected);
            Assert.Equal(new[] { "First again", "Second" }, _service.GetConfigListViewModel().Configurations.Select(c => c.ConfigName));

            // An unknown id is expected to give an empty configuration whose page tree still
            // starts at Root.
            var unknown = _service.LoadConfiguration(999);
            Assert.Null(unknown.ConfigName);
            Assert.Equal("Root", unknown.PagesTree.PageName);

            // Deleting an unknown id is expected to change nothing, so the count stays at two.
            _service.DeleteConfiguration(999);
            Assert.Equal(2, _service.GetConfigListViewModel().Configurations.Count());
            _service.DeleteConfiguration((int)second.ConfigurationId);
            Assert.Equal(new[] { "First again" }, _service.GetConfigListViewModel().Configurations.Select(c => c.ConfigName));
        }

        [Fact]
        public void APageGetsTheEnabledConfigurationOfItsKindLanguageAndTick()
        {
            Save("Off", false, false, "About");
            Save("Manual", true, true, "News");
            Save("Auto", true, false, "About", "News");

            // Auto is the enabled automatic configuration that ticks About with English selected,
            // so About in English is expected to get the init script.
            Assert.Contains("Cognigy.init", _service.GetConfigurationForPage(Page("About"), "Root\\Start\\About").ToString());
            // Swedish is selected in no configuration, so the same page in Swedish gets no script.
            Assert.DoesNotContain("Cognigy.init", _service.GetConfigurationForPage(Page("About", "sv"), "Root\\Start\\About").ToString());
            // Ticking News is not expected to carry over to its child Article.
            Assert.DoesNotContain("Cognigy.init", _service.GetConfigurationForPage(Page("Article"), "Root\\Start\\News\\Article").ToString());
            // With the last argument true, the automatic Auto is expected not to count. Manual
            // ticks News but not About, so About gets nothing.
            Assert.DoesNotContain("Cognigy.init", _service.GetConfigurationForPage(Page("About"), "Root\\Start\\About", true).ToString());
            Assert.Contains("Cognigy.init", _service.GetConfigurationForPage(Page("News"), "Root\\Start\\News", true).ToString());
            // An empty path is expected to give an empty result.
            Assert.Equal("", _service.GetConfigurationForPage(Page("About"), "").ToString());
        }

        [Fact]
        public void ANewPageIsTickedInEveryConfigurationAsItsParentIs()
        {
            var ticked = Save("Ticked", true, false, "News");
            var unticked = Save("Unticked", true, false, "About");

            // Creating the page raises CreatedContent. The new page, ID 7, is expected to be
            // ticked only in configurations where its parent News is ticked.
            _content.Create(new PageData { ParentLink = Page("News").ContentLink, Name = "Second article" });

            Assert.True(_service.LoadConfiguration((int)ticked.ConfigurationId).Pages.Single(p => p.PageName == "Second article").Selected);
            Assert.False(_service.LoadConfiguration((int)unticked.ConfigurationId).Pages.Single(p => p.PageName == "Second article").Selected);
        }
    }
}
