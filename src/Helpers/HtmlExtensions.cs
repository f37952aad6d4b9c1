/*
 * Razor helpers for the chatbot add-on. One renders the chatbot by invoking the ChatBot
 * controller's Index action inside the page, and one builds the admin tab strip. A third renders a
 * property label with an optional hint that HintAttribute places in the model metadata. The label
 * helper and HintAttribute share HintAttribute.ValueKey, which is how the hint gets from the
 * attribute to the rendered label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.Mvc;
using System.Web.Mvc.Html;
using Bright.ChatBotConnector.Helpers.Attributes;
using Bright.ChatBotConnector.Models.ViewModels;

namespace Bright.ChatBotConnector.Helpers
{
    public static class HtmlExtensions
    {
        public static IHtmlString RenderChatBot(this HtmlHelper htmlHelper)
        {
            // Runs the action as a child request and inserts its output where the helper is
            // called.
            return htmlHelper.Action("Index", "ChatBot");
        }

	    /// <summary>
	    /// Returns the fragment with a leading space so it can be appended directly inside a tag;
	    /// unselected nodes add nothing.
	    /// </summary>
	    private static string GetChecked(PageNode rootNode)
	    {
		    if (!rootNode.Selected)
		    {
			    return "";
		    }
		    return " checked='true'";
	    }

	    /// <summary>
	    /// Renders the node and its children as nested list items with a checkbox each. Field names
	    /// follow the node's place under prefix (PagesTree, PagesTree.Children[0], ...), so the form
	    /// binds back to PagesTree with each node's Guid, PageName, Id and Selected.
	    /// </summary>
	    public static MvcHtmlString RenderPagesTree(this HtmlHelper helper, PageNode rootNode, string prefix)
	    {
		    if (rootNode == null)
		    {
			    return MvcHtmlString.Empty;
		    }
		    var li = new TagBuilder("li");
		    li.InnerHtml = string.Format("<label><input type='checkbox' name='{0}.Selected' value='true'{1} /> {2}</label>", prefix, GetChecked(rootNode), HttpUtility.HtmlEncode(rootNode.PageName))
		                   + Hidden(prefix + ".Selected", "false") + Hidden(prefix + ".Guid", rootNode.Guid) + Hidden(prefix + ".PageName", rootNode.PageName)
		                   + (rootNode.Id == null ? "" : Hidden(prefix + ".Id.StoreId", rootNode.Id.StoreId) + Hidden(prefix + ".Id.ExternalId", rootNode.Id.ExternalId))
		                   + "<ul>" + string.Concat((rootNode.Children ?? new List<PageNode>()).Select((child, i) => helper.RenderPagesTree(child, prefix + ".Children[" + i + "]"))) + "</ul>";
		    return new MvcHtmlString(li.ToString());
	    }

	    private static string Hidden(string name, object value)
	    {
		    var input = new TagBuilder("input");
		    input.MergeAttribute("type", "hidden");
		    input.MergeAttribute("name", name);
		    input.MergeAttribute("value", value?.ToString() ?? "");
		    return input.ToString(TagRenderMode.SelfClosing);
	    }

		/// <summary>
		/// Only the first tab gets defaultOpenId and the "-selected" class suffix; every later tab
		/// gets tabsDefaultId. For names [General, Pages] and className "tab", the first li gets
		/// class "tab epi-tabView-navigation-item-selected" and the second "tab
		/// epi-tabView-navigation-item". An empty list renders an empty navigation list.
		/// </summary>
		public static MvcHtmlString RenderTabs(this HtmlHelper helper, List<string> names, string tabsDefaultId, string defaultOpenId, string className)
        {
            var div = new TagBuilder("div");
            div.MergeAttribute("class", "epi-tabView");

            var ul = new TagBuilder("ul");
            ul.MergeAttribute("class", "epi-tabView-navigation");
            for (int i = 0; i < names.Length(); i++)
            {
                var li = new TagBuilder("li");
                li.MergeAttribute("id", i == 0 ? defaultOpenId : tabsDefaultId);
                li.MergeAttribute("class", className + " epi-tabView-navigation-item" + (i == 0 ? "-selected" : ""));
                // Clicking a tab calls a client-side OpenTab function and passes the tab's name as
                // its argument.
                li.MergeAttribute("onClick", string.Format("OpenTab(event, '{0}')", names[i]));
                var a = new TagBuilder("a");
                a.MergeAttribute("class", "epi-tabView-tab");
                a.MergeAttribute("href", "javascript:void(0)");
                a.MergeAttribute("target", "_self");
                a.SetInnerText(names[i]);
                // The anchor and the item are turned into strings at this point, so changes made
                // to either builder after these lines would not show in the output.
                li.InnerHtml += a.ToString();
                ul.InnerHtml += li.ToString();
            }
            div.InnerHtml += ul.ToString();

            return new MvcHtmlString(div.ToString());
        }
        
        public static MvcHtmlString CustomLabelWithHintFor<TModel, TProperty>(this HtmlHelper<TModel> html, Expression<Func<TModel, TProperty>> expression)
        {
            return CustomLabelWithHintFor(html, expression, null);
        }

        public static MvcHtmlString CustomLabelWithHintFor<TModel, TProperty>(this HtmlHelper<TModel> html, Expression<Func<TModel, TProperty>> expression, IDictionary<string, object> htmlAttributes)
        {
            // Get the metadata for the property
            ModelMetadata metadata = ModelMetadata.FromLambdaExpression(expression, html.ViewData);
            // Get the property's name
            string htmlFieldName = ExpressionHelper.GetExpressionText(expression);
            // Get the property's display name
            string labelText = metadata.DisplayName ?? metadata.PropertyName ?? htmlFieldName.Split('.').Last();
            // The label text falls back from DisplayName to PropertyName to the last segment of
            // the expression text. For m => m.BasicConfig.Title with no display name set, "Title"
            // is used. When all three are empty, no label is rendered.
            if (string.IsNullOrEmpty(labelText))
            {
                return MvcHtmlString.Empty;
            }

            TagBuilder tag = new TagBuilder("label");

            tag.MergeAttributes(htmlAttributes);
            // GetFullHtmlFieldId applies the template prefix and turns the expression text into an
            // element id, so the label points at the input generated for the same expression.
            tag.Attributes.Add("for", html.ViewContext.ViewData.TemplateInfo.GetFullHtmlFieldId(htmlFieldName));
            tag.InnerHtml = labelText; // Add the text
            // Reads the hint that HintAttribute.OnMetadataCreated stored under ValueKey;
            // properties without the attribute yield null and get no hint span.
            string hint = (string)metadata.AdditionalValues.FirstOrDefault(m => m.Key == HintAttribute.ValueKey).Value;
            if (!string.IsNullOrEmpty(hint))
            {
                // The label text and the hint are set as InnerHtml, so both go into the markup
                // without HTML encoding.
                var innerTag = new TagBuilder("span")
                {
                    InnerHtml = hint
                };
                innerTag.AddCssClass("labelHint");

                tag.InnerHtml += innerTag;
            }

            return MvcHtmlString.Create(tag.ToString()); // Render tag
        }
    }
}
