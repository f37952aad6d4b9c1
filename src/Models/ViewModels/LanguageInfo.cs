/*
 * Describes one site language, both for the configuration form and for storage inside a
 * configuration's ChoosedLanguages list.
 */
using EPiServer.Core;
using EPiServer.Data;
using EPiServer.Data.Dynamic;
using EPiServer.DataAbstraction;

namespace Bright.ChatBotConnector.Models.ViewModels
{
    /// <summary>
    /// Helper class for rendering Language enumeration in View 
    /// </summary>
    public class LanguageInfo
    {
        /// <summary>
        ///  Auto-generated identifier
        /// </summary>
        [EPiServerDataIndex]
        public Identity Id { get; set; }

        /// <summary>
        /// EPiServer ID
        /// </summary>
        public int LanguageEpiId { get; set; }

        /// <summary>
        /// Name of language displayed in the View
        /// </summary>
        public string LanguageName { get; set; }

        /// <summary>
        /// Language Code
        /// </summary>
        public string LanguageCode { get; set; }

        /// <summary>
        /// Flag showed is language was choosed during the configuration creation (used in view)
        /// </summary>
        public bool Selected { get; set; }

        public LanguageInfo()
        {
        }

        /// <summary>
        /// Copies the branch's numeric ID, language code and display name. Selected stays false
        /// until the form sets it, and Id stays null.
        /// </summary>
        public LanguageInfo(LanguageBranch language)
        {
            LanguageEpiId = language.ID;
            LanguageCode = language.LanguageID;
            LanguageName = language.Name;
        }
    }
}
