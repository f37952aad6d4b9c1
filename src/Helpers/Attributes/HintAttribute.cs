/*
 * Stores a property's hint text in MVC model metadata under ValueKey, where CustomLabelWithHintFor
 * reads it and renders it beside the label; empty hints are not stored.
 */
namespace Bright.ChatBotConnector.Helpers.Attributes
{
    using System;
    using System.Web.Mvc;

    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class HintAttribute : Attribute, IMetadataAware
    {
        public static string ValueKey
        {
            get
            {
                return "toolTipText";
            }
        }
        public string TooltipText { get; set; }

        public HintAttribute(string hint)
        {
            this.TooltipText = hint;
        }

        public void OnMetadataCreated(ModelMetadata metadata)
        {
            if (!String.IsNullOrEmpty(TooltipText))
                metadata.AdditionalValues[ValueKey] = TooltipText;
        }
    }
}
