/*
 * Contract the controllers use to list, load, save and delete chatbot configurations by id, and to
 * produce the chatbot markup for a given page and its path.
 */
using System.Web.Mvc;
using Bright.ChatBotConnector.Models.ViewModels;
using EPiServer.Core;

namespace Bright.ChatBotConnector.Helpers.Services
{
    public interface IChatBotService
    {
        ConfigurationListViewModel GetConfigListViewModel();
        ConfigurationItemViewModel SaveConfiguration(ConfigurationItemViewModel userInput);
        ConfigurationItemViewModel LoadConfiguration(int id);
        ConfigurationItemViewModel DeleteConfiguration(int id);
        MvcHtmlString GetConfigurationForPage(PageData pageData, string pagePath, bool isManual = false);
    }
}
