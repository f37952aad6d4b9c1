/*
 * Carries one chat-bot setup between the admin views and ConfigurationItemDataModel: Fill copies a
 * stored record in, and ToDataModel hands the current values to the data model's constructor.
 * Collections are copied into new lists in both directions. Nulls from storage become empty
 * objects, so views can iterate without null checks. The id setter turns zero into 1, while the
 * constructor writes the backing field directly.
 */
using Bright.ChatBotConnector.Models.DataModels;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Bright.ChatBotConnector.Helpers.Attributes;

namespace Bright.ChatBotConnector.Models.ViewModels
{
    public class ConfigurationItemViewModel
    {
        /// <summary>
        /// Store id
        /// </summary>
        [NonSerialized]
        [NotMapped]
        private long _configurationId;

        /// <summary>
        ///  Id
        /// </summary>
        public long ConfigurationId
        {
            get
            {
                return _configurationId;
            }
            set
            {
                // Zero is stored as 1 and any other value unchanged: setting 0 reads back as 1,
                // while setting -1 or 5 reads back as given.
                _configurationId = (value == 0) ? 1 : value;
            }
        }
        /// <summary>
        /// Name of configuration
        /// </summary>
        [Display(Name = "Configuration name"), Required(ErrorMessage = "This field is required")]
        public string ConfigName { get; set; }

        /// <summary>
        /// Is configuration enabled
        /// </summary>
        [Display(Name = "Enabled")]
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Is configuration rendered manually
        /// </summary>
        [Hint("Select this if you want to render chatbot on pages by using Html helper method."), Display(Name = "Render manually")]
        public bool IsConfigManual { get; set; }

        /// <summary>
        /// Basic configuration
        /// </summary>
        public CognigyConfigViewModel BasicConfig { get; set; }

        /// <summary>
        /// Languages included in the configuration
        /// </summary>
        public List<LanguageInfo> ChoosedLanguages { get; set; }

        /// <summary>
        /// Pages included in the configuration
        /// </summary>
        public List<PageNode> Pages { get; set; }

        /// <summary>
        /// Root node of pages tree (filled in case of rendering manually)
        /// </summary>
        [NotMapped]
        public PageNode PagesTree { get; set; }

        public ConfigurationItemViewModel()
        {
            // Written to the field rather than through the property, so a new instance reports -1
            // until an id is assigned.
            _configurationId = -1;
            BasicConfig = new CognigyConfigViewModel();
            ChoosedLanguages = new List<LanguageInfo>();
            Pages = new List<PageNode>();
        }

        /// <summary>
        /// Fill configuration with existing datamodel data
        /// </summary>
        /// <param name="dataModel">configuration datamodel</param>
        /// <returns>configurationViewModel: dataModel.fill <= dataModel</returns>
        public ConfigurationItemViewModel Fill(ConfigurationItemDataModel dataModel)
        {
            ConfigName = dataModel.ConfigName;
            // Narrowed to int and then passed through the setter, so a store id of 0 ends up as 1.
            ConfigurationId = (int)dataModel.Id.StoreId;
            IsEnabled = dataModel.IsEnabled;
            IsConfigManual = dataModel.IsConfigManual;
            // A missing basic config becomes a default one, which starts with DesignTemplate 1.
            BasicConfig = dataModel.BasicConfig != null ? new CognigyConfigViewModel(dataModel.BasicConfig) : new CognigyConfigViewModel();
            // The new lists hold the same LanguageInfo and PageNode objects. Adding or removing
            // items leaves the data model's collections untouched, but editing an item affects
            // both. Null becomes an empty list.
            ChoosedLanguages = dataModel.ChoosedLanguages != null ? new List<LanguageInfo>(dataModel.ChoosedLanguages) : new List<LanguageInfo>();
            Pages = dataModel.Pages != null ? new List<PageNode>(dataModel.Pages) : new List<PageNode>();

            // Returned so calls can chain, as ToViewModel does.
            return this;
        }

        /// <summary>
        /// Create datamodel of the current configuration instance
        /// </summary>
        /// <returns>current configuration as a datamodel instance</returns>
        public ConfigurationItemDataModel ToDataModel()
        {
            return new ConfigurationItemDataModel(this);
        }
    }
}
