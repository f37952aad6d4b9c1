/*
 * Stores one set of webchat options and turns it into the HTML that loads and starts the Cognigy
 * webchat. Json.NET serialises the object under the JsonProperty names to form the cognigyOptions
 * literal. Members marked JsonIgnore are stored but never emitted, and nulls are left out.
 * ToHtmlScript is the public entry; it calls ToHtmlString, which calls ToJson, and two write-only
 * converters shape the colour and header logo values.
 */
using Newtonsoft.Json;
using Bright.ChatBotConnector.Helpers.Resources;
using Bright.ChatBotConnector.Initialization;
using Bright.ChatBotConnector.Models.ViewModels;
using System;
using System.ComponentModel.DataAnnotations;
using System.Text;
using System.Web.Mvc;
using EPiServer.Data;
using EPiServer.Data.Dynamic;

namespace Bright.ChatBotConnector.Models.DataModels
{
    /// <summary>
    /// Basic configuration datamodel, params matches variable names used in Cognigy chat-bot framework
    /// </summary>
    [EPiServerDataStore(AutomaticallyCreateStore = true, AutomaticallyRemapStore = true)]
    public class CognigyConfigDataModel
    {
        /// <summary>
        /// Kept out of the JSON so the store identity never appears in the page.
        /// </summary>
        [JsonIgnore]
        [EPiServerDataIndex]
        public Identity Id { get; set; }

        [JsonProperty("baseUrl")]
        public string BaseUrl { get; set; }

        /// <summary>
        /// Serialised as URLToken, the one name here not in lower camel case.
        /// </summary>
        [JsonProperty("URLToken")]
        public string UrlToken { get; set; }

        [JsonIgnore]
        public string UserId { get; set; }

        [JsonProperty("sessionId")]
        public string SessionId { get; set; }

        [JsonProperty("displayGetStartedButton")]
        public bool DisplayGetStartedButton { get; set; }

        [JsonProperty("getStartedText")]
        public string GetStartedText { get; set; }

        [JsonProperty("getStartedPayload")]
        public string GetStartedPayload { get; set; }

        [JsonProperty("getStartedButtonText")]
        public string GetStartedButtonText { get; set; }

        [JsonProperty("inputPlaceholder")]
        public string InputPlaceholder { get; set; }

        [JsonProperty("enableFileUpload")]
        public bool EnableFileUpload { get; set; }

        [JsonProperty("enableSTT")]
        public bool EnableSTT { get; set; }

        [JsonProperty("enableTTS")]
        public bool EnableTTS { get; set; }

        /// <summary>
        /// ColorConverter prefixes #, so a stored 1a2b3c is emitted as "#1a2b3c" and an empty
        /// string as "#".
        /// </summary>
        [JsonProperty("colorScheme"), JsonConverter(typeof(ColorConverter))]
        public string ColorScheme { get; set; }

        [JsonProperty("designTemplate")]
        public int DesignTemplate { get; set; }

        [JsonProperty("messageLogoUrl")]
        public string MessageLogoUrl { get; set; }

        [JsonProperty("headerLogoUrl", NullValueHandling = NullValueHandling.Ignore), JsonConverter(typeof(UrlConverter))]
        public string HeaderLogoUrl { get; set; }

        [JsonProperty("backgroundImageUrl")]
        public string BackgroundImageUrl { get; set; }

        [JsonProperty("enableTypingIndicator")]
        public bool EnableTypingIndicator { get; set; }

        /// <summary>
        /// This member and the two menu members below are stored and edited but not emitted.
        /// </summary>
        [JsonIgnore]
        public int MessageDelay { get; set; }

        [JsonIgnore]
        public bool EnablePersistentMenu { get; set; }

        [JsonIgnore]
        public string PersistentMenu { get; set; }

        /// <summary>
        /// Main constructor
        /// </summary>
        public CognigyConfigDataModel()
        {
            // The persistent menu defaults to on here, but ConfigurationItemDataModel's view-model
            // constructor always sets it from the form.
            EnablePersistentMenu = true;
        }

        /// <summary>
        /// Get Configuration as a Html script (call the getter on every call way better performance than create string in view)
        /// </summary>
        /// <param name="resourceProvider">Resource provider (translation resource)</param>
        /// <returns>Script tag with configuration</returns>
        public MvcHtmlString ToHtmlScript(IResourceProvider resourceProvider)
        {
            // Wrapped in MvcHtmlString so Razor outputs the markup as is instead of encoding it.
            return new MvcHtmlString(ToHtmlString(resourceProvider));
        }

        /// <summary>
        /// Instantiate cognigy object
        /// </summary>
        /// <param name="resourceProvider">Resource provider</param>
        /// <returns></returns>
        private string ToHtmlString(IResourceProvider resourceProvider)
        {
            var builder = new StringBuilder();

            // Order matters. The output holds the fixes resource, then the webchat library, then
            // the styles resource, then an inline block that defines cognigyOptions and calls
            // Cognigy.init, which needs the library loaded first. FixCognigyStyle runs only after
            // init resolves, so it must be defined on the page by then.
            var htmlScript = builder
                             .AppendLine(resourceProvider.GetResourceString("SolleRa.ChatBotConnector.cognigyFixes") + Environment.NewLine)
                             .AppendLine("<script type=\"text/javascript\" src=" + ModuleSettings.COGNIGY_SCRIPT_LINK + "></script>")
                             .AppendLine(resourceProvider.GetResourceString("SolleRa.ChatBotConnector.styles") + Environment.NewLine)
                             .AppendLine("<script>")
                             .AppendLine("const cognigyOptions = " + ToJson() + ";")
                             .AppendLine("Cognigy.init(cognigyOptions).then((result) => { FixCognigyStyle() } );")
                             .AppendLine("</script>");
            return htmlScript.ToString();
        }

        /// <summary>
        /// Data to Json string
        /// </summary>
        /// <returns></returns>
        private string ToJson()
        {
            // Indented output keeps the inline options readable. With NullValueHandling.Ignore,
            // any null string, such as an unset SessionId, is dropped instead of being written as
            // null. EscapeHtml writes <, >, &, ' and " in strings as \u escapes, so a text such as
            // "</script>" cannot end the inline script block.
            return JsonConvert.SerializeObject(this, Formatting.Indented, new JsonSerializerSettings()
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                NullValueHandling = NullValueHandling.Ignore,
                StringEscapeHandling = StringEscapeHandling.EscapeHtml
            });
        }
    }

    /// <summary>
    /// Convert to color to JSON string
    /// </summary>
    public class ColorConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Casts the value and prefixes #, so "ff0000" becomes "#ff0000".
            serializer.Serialize(writer, "#" + (string)value);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Only writing is supported; reading a value back from JSON throws.
            throw new NotSupportedException();
        }

        public override bool CanConvert(Type objectType)
        {
            // Limits the converter to string values, the only type it casts to.
            return objectType == typeof(string);
        }
    }

    /// <summary>
    /// Convert to JSON string, in case when is empty - empty string
    /// </summary>
    public class UrlConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Writes "" for a null value and the string unchanged otherwise.
            serializer.Serialize(writer, (string)value ?? "");
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(string);
        }
    }
}
