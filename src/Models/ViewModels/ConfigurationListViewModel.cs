/*
 * Wraps the set of configurations for a single view; the attribute lets the EPiServer dynamic data
 * store create and remap its store from this type.
 */
using System.Collections.Generic;
using EPiServer.Data.Dynamic;

namespace Bright.ChatBotConnector.Models.ViewModels
{
    /// <summary>
    /// List of configuration instances
    /// </summary>
    [EPiServerDataStore(AutomaticallyCreateStore = true, AutomaticallyRemapStore = true)]
    public class ConfigurationListViewModel
    {
        /// <summary>
        /// List of configurations
        /// </summary>
        public IEnumerable<ConfigurationItemViewModel> Configurations { get; set; }

        public ConfigurationListViewModel()
        {
        }

    }
}
