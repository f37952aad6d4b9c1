/*
 * Represents one CMS page, both as a tree node for choosing pages and as an entry stored in a
 * configuration's Pages list.
 */
using EPiServer.Core;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using EPiServer.Data;
using EPiServer.Data.Dynamic;

namespace Bright.ChatBotConnector.Models.ViewModels
{
    /// <summary>
    /// Page tree item (recursive structure)
    /// </summary>
    public class PageNode
    {
        /// <summary>
        ///  Auto-generated identifier
        /// </summary>
        [NotMapped]
        [EPiServerDataIndex]
        public Identity Id { get; set; }

        /// <summary>
        /// Page identifier
        /// </summary>
        public string Guid { get; set; }

        /// <summary>
        /// Flag showed is page was choosed during the configuration creation 
        /// </summary>
        public bool Selected { get; set; }

        /// <summary>
        /// Page name
        /// </summary>
        public string PageName { get; set; }

        /// <summary>
        /// Children pages
        /// </summary>
        [NotMapped]
        public IEnumerable<PageNode> Children { get; set; }

        public PageNode()
        {
        }

        /// <summary>
        /// Keeps the page's content GUID as a string, along with its name. Selected is false and
        /// Children null until the caller fills them; Children and Id carry NotMapped.
        /// </summary>
        public PageNode(PageData pageData)
        {
            Guid = pageData.ContentGuid.ToString();
            PageName = pageData.Name;
        }
    }
}
