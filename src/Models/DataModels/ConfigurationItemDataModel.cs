/*
 * Is the persisted form of one chat-bot configuration in the EPiServer dynamic data store, holding
 * its name, flags, languages, pages and a nested CognigyConfigDataModel. The constructor that
 * takes a view model copies every field across. ToViewModel goes the other way through
 * ConfigurationItemViewModel.Fill, so each save and load passes through both.
 */
using Bright.ChatBotConnector.Models.ViewModels;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using EPiServer.Data;
using EPiServer.Data.Dynamic;

namespace Bright.ChatBotConnector.Models.DataModels
{
    /// <summary>
    /// Configuration data model
    /// </summary>
    [EPiServerDataStore(AutomaticallyCreateStore = true, AutomaticallyRemapStore = true)]
    public class ConfigurationItemDataModel
    {
        /// <summary>
        /// Auto-generated identifier
        /// </summary>
        [EPiServerDataIndex]
        public Identity Id { get; set; }

        /// <summary>
        /// Configuration identifier
        /// </summary>
        [Key]
        public long ConfigurationId { get; set; }

        /// <summary>
        /// Name of configuration
        /// </summary>
        public string ConfigName { get; set; }

        /// <summary>
        /// Is configuration enabled
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Manual configuration rendering 
        /// </summary>
        public bool IsConfigManual { get; set; }

        /// <summary>
        /// Languages included in configuration
        /// </summary>
        public ICollection<LanguageInfo> ChoosedLanguages { get; set; }

        /// <summary>
        /// Pages included in configuration (empty in case of Global configuration)
        /// </summary>
        public ICollection<PageNode> Pages { get; set; }

        /// <summary>
        /// Basic configuration parameters
        /// </summary>
        public CognigyConfigDataModel BasicConfig { get; set; }

        /// <summary>
        /// Needed by the store to rebuild records. It leaves both collections and BasicConfig null,
        /// which Fill later replaces with empty values.
        /// </summary>
        public ConfigurationItemDataModel()
        {
        }

        /// <summary>
        /// Configuration view model to data model convertor
        /// </summary>
        /// <param name="viewModel"></param>
        public ConfigurationItemDataModel(ConfigurationItemViewModel viewModel)
        {
            ConfigName = viewModel.ConfigName;
            // Read through the view model getter, so it is -1 for a view model never given an id,
            // and it is never 0.
            ConfigurationId = viewModel.ConfigurationId;
            IsEnabled = viewModel.IsEnabled;
            IsConfigManual = viewModel.IsConfigManual;
            // Builds a fresh options object member by member rather than reusing one.
            // viewModel.BasicConfig must be non-null, which the view model constructor and Fill
            // ensure. Setting EnablePersistentMenu here overrides the data model's default of
            // true.
            BasicConfig = new CognigyConfigDataModel
            {
                BaseUrl = viewModel.BasicConfig.BaseUrl,
                BackgroundImageUrl = viewModel.BasicConfig.BackgroundImageUrl,
                ColorScheme = viewModel.BasicConfig.ColorScheme,
                GetStartedButtonText = viewModel.BasicConfig.GetStartedButtonText,
                DesignTemplate = viewModel.BasicConfig.DesignTemplate,
                UrlToken = viewModel.BasicConfig.UrlToken,
                EnablePersistentMenu = viewModel.BasicConfig.EnablePersistentMenu,
                EnableSTT = viewModel.BasicConfig.EnableSTT,
                SessionId = viewModel.BasicConfig.SessionId,
                GetStartedText = viewModel.BasicConfig.GetStartedText,
                EnableFileUpload = viewModel.BasicConfig.EnableFileUpload,
                MessageDelay = viewModel.BasicConfig.MessageDelay,
                HeaderLogoUrl = viewModel.BasicConfig.HeaderLogoUrl,
                DisplayGetStartedButton = viewModel.BasicConfig.DisplayGetStartedButton,
                GetStartedPayload = viewModel.BasicConfig.GetStartedPayload,
                EnableTypingIndicator = viewModel.BasicConfig.EnableTypingIndicator,
                InputPlaceholder = viewModel.BasicConfig.InputPlaceholder,
                UserId = viewModel.BasicConfig.UserId,
                EnableTTS = viewModel.BasicConfig.EnableTTS,
                MessageLogoUrl = viewModel.BasicConfig.MessageLogoUrl,
                PersistentMenu = viewModel.BasicConfig.PersistentMenu,
            };
            // New lists with the same elements; a null list on the view model would make the List
            // constructor throw ArgumentNullException.
            ChoosedLanguages = new List<LanguageInfo>(viewModel.ChoosedLanguages);
            Pages = new List<PageNode>(viewModel.Pages);
        }

        /// <summary>
        /// To view model
        /// </summary>
        /// <returns>view model</returns>
        public ConfigurationItemViewModel ToViewModel()
        {
            // Null collections come back as empty lists. The view model's ConfigurationId is taken
            // from Id.StoreId, not from this record's ConfigurationId.
            return new ConfigurationItemViewModel().Fill(this);
        }
    }
}
