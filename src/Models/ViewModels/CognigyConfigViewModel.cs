/*
 * Holds the webchat options as the admin form edits them, with validation and hint attributes for
 * that form. One constructor supplies form defaults, and the other copies a CognigyConfigDataModel
 * through Fill. The reverse mapping is done by ConfigurationItemDataModel's constructor. Fill
 * turns null or empty strings into empty strings and copies numbers and flags as stored.
 */
using Bright.ChatBotConnector.Helpers.Attributes;
using System.ComponentModel.DataAnnotations;
using Bright.ChatBotConnector.Models.DataModels;

namespace Bright.ChatBotConnector.Models.ViewModels
{
    /// <summary>
    /// Basic configuration params
    /// </summary>
    public class CognigyConfigViewModel
    {

        /// <summary>
        /// Required on the form, but Fill does not check it, so a stored record with no URL still
        /// loads, with an empty string.
        /// </summary>
        [Required(ErrorMessage = "This field is required"), Display(Name = "Base URL"), Hint("This is the Endpoint URL that points to the Socket Endpoint that you created.")]
        public string BaseUrl { get; set; }

        [Required(ErrorMessage = "This field is required"), Display(Name = "URL token"), Hint("This is the URLToken for the Socket Endpoint that you created.")]
        public string UrlToken { get; set; }

        /// <summary>
        /// Edited and stored, but CognigyConfigDataModel marks it JsonIgnore, so it never reaches
        /// the generated script.
        /// </summary>
        [Display(Name = "User id"), Hint("The username of the user that connects. We initialize the user randomly per default and store the user in localStorage, but you should use a username to have access to the context on multiple visits.")]
        public string UserId { get; set; }

        [Display(Name = "Session id"), Hint("The ID of the current session. This should be a unique identifier that is regenerated when a user starts a new conversation. We generate a random ID per default.")]
        public string SessionId { get; set; }

        [Display(Name = "Display get started button"), Hint("Whether to display a Get Started Button when loading the Webchat.")]
        public bool DisplayGetStartedButton { get; set; }

        [Display(Name = "Get started text"), Hint("The text to display in the Webchat when clicking the Get Started Button.")]
        public string GetStartedText { get; set; }

        [Display(Name = "Get started payload"), Hint("The payload to send to your Flow when clicking the Get Started Button.")]
        public string GetStartedPayload { get; set; }

        [Display(Name = "Get started button text"), Hint("The text to display on the Get Started Button.")]
        public string GetStartedButtonText { get; set; }

        [Display(Name = "Input placeholder"), Hint("The placeholder text to display in the input field.")]
        public string InputPlaceholder { get; set; }

        [Display(Name = "Enable file upload"), Hint("Whether to display a button that handles file uploads when clicked.")]
        public bool EnableFileUpload { get; set; }

        [Display(Name = "Enable STT"), Hint("Whether to enable a microphone button that lets the user speak to the Webchat instead of only typing.")]
        public bool EnableSTT { get; set; }

        [Display(Name = "Enable TTS"), Hint("Whether to enable the browser to read the bot messages aloud.")]
        public bool EnableTTS { get; set; }

        /// <summary>
        /// Entered without a leading #: six letters or digits such as 1a2b3c, which ColorConverter
        /// later writes out as #1a2b3c.
        /// </summary>
        [StringLength(6, MinimumLength = 6, ErrorMessage = "Specified color must be 6 characters long."), RegularExpression("^[a-zA-Z0-9]*$", ErrorMessage = "Only Alphabets and Numbers allowed."), Display(Name = "Color scheme")]
        [Hint("The background color of the header and bot messages in the Webchat.Use hexadecimal representation")]
        public string ColorScheme { get; set; }

        /// <summary>
        /// Only 1 or 2 pass validation; the parameterless constructor presets 1 so a blank form
        /// starts inside the range.
        /// </summary>
        [Range(1, 2), Display(Name = "Design template"), Hint("The Webchat design template to use. We default to design template 1. Go here for more info.")]
        public int DesignTemplate { get; set; }

        [Display(Name = "Message logo url"), Hint("The logo to display next to the messages from your bot in the Webchat. Defaults to a COGNIGY.AI logo.")]
        public string MessageLogoUrl { get; set; }

        [Display(Name = "Header logo url"), Hint("The logo to display in the header of the Webchat. Defaults to a COGNIGY.AI logo.")]
        public string HeaderLogoUrl { get; set; }

        [Display(Name = "Background image url"), Hint("If defined, then we will render the specified image as the background of the page.")]
        public string BackgroundImageUrl { get; set; }

        [Display(Name = "Enable typing indicator"), Hint("Whether to enable typing indicators in the Webchat when the Conversational AI is replying. Requires a messageDelay to be set.")]
        public bool EnableTypingIndicator { get; set; }

        /// <summary>
        /// Milliseconds; stored, but marked JsonIgnore in the data model, so it is not part of the
        /// emitted options.
        /// </summary>
        [Display(Name = "Message delay"), Hint("The amount of milliseconds to wait before sending each reply from the Conversational AI. This is also the amount of time the typing indicators will be shown if enabled.")]
        public int MessageDelay { get; set; }

        /// <summary>
        /// Both persistent menu members are stored but not emitted, as the data model marks both
        /// JsonIgnore.
        /// </summary>
        [Display(Name = "Enable persistent menu"), Hint("Whether to enable the Persistent Menu")]
        public bool EnablePersistentMenu { get; set; }

        [Display(Name = "Persistent menu"), Hint("The Persistent Menu to render in the Webchat.")]
        public string PersistentMenu { get; set; }

        /// <summary>
        /// Used for a new configuration; only DesignTemplate gets a default, and every string stays
        /// null.
        /// </summary>
        public CognigyConfigViewModel()
        {
            DesignTemplate = 1;
        }

        /// <summary>
        /// Does not preset DesignTemplate; it takes whatever was stored, so a stored 0 loads as 0.
        /// </summary>
        public CognigyConfigViewModel(CognigyConfigDataModel basicConfig)
        {
            Fill(basicConfig);
        }

        /// <summary>
        /// Fill ViewModel with Datamodel
        /// </summary>
        /// <param name="basicConfig">Datamodel with stored params</param>
        /// <returns>configurationViewModel: viewModel.fill <= dataModel</returns>
        public CognigyConfigViewModel Fill(CognigyConfigDataModel basicConfig)
        {
            // basicConfig must be non-null; ConfigurationItemViewModel.Fill checks for null before
            // calling the constructor that leads here.
            ColorScheme = CheckEmpty(basicConfig.ColorScheme);
            BackgroundImageUrl = CheckEmpty(basicConfig.BackgroundImageUrl);
            BaseUrl = CheckEmpty(basicConfig.BaseUrl);
            GetStartedButtonText = CheckEmpty(basicConfig.GetStartedButtonText);
            GetStartedPayload = CheckEmpty(basicConfig.GetStartedPayload);
            GetStartedText = CheckEmpty(basicConfig.GetStartedText);
            SessionId = CheckEmpty(basicConfig.SessionId);
            UrlToken = CheckEmpty(basicConfig.UrlToken);
            UserId = CheckEmpty(basicConfig.UserId);
            InputPlaceholder = CheckEmpty(basicConfig.InputPlaceholder);
            MessageLogoUrl = CheckEmpty(basicConfig.MessageLogoUrl);
            HeaderLogoUrl = CheckEmpty(basicConfig.HeaderLogoUrl);
            PersistentMenu = CheckEmpty(basicConfig.PersistentMenu);
            DesignTemplate = basicConfig.DesignTemplate;
            MessageDelay = basicConfig.MessageDelay;
            DisplayGetStartedButton = basicConfig.DisplayGetStartedButton;
            EnableFileUpload = basicConfig.EnableFileUpload;
            EnablePersistentMenu = basicConfig.EnablePersistentMenu;
            EnableSTT = basicConfig.EnableSTT;
            EnableTTS = basicConfig.EnableTTS;
            EnableTypingIndicator = basicConfig.EnableTypingIndicator;
            // Returned so the call can chain after construction.
            return this;
        }


        /// <summary>
        /// Maps null to "" and returns any other string unchanged, including whitespace: null gives
        /// "", "" gives "", and " " gives " ".
        /// </summary>
        private static string CheckEmpty(string input)
        {
            return string.IsNullOrEmpty(input) ? "" : input;
        }
    }
}
