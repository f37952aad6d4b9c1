/*
 * Tests through the example site as example/start serves it: the admin screens by their URLs and
 * forms, as a browser fills them, and the pages that get the webchat script.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Bright.ChatBotConnector.Tests
{
    /// <summary>Starts example/start on its own port for the tests and stops it after them.</summary>
    public class Site : IDisposable
    {
        /// <summary>
        /// Handle to the setsid process; setsid gives the script a new process group whose id
        /// equals this process's id, which Dispose relies on.
        /// </summary>
        private readonly Process _process;
        /// <summary>
        /// Redirects are not followed, so tests see the 302 status and its Location header
        /// themselves.
        /// </summary>
        private readonly HttpClient _client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = new Uri("http://127.0.0.1:8471/") };

        public Site()
        {
            // The start script is found two directories above the test binaries' directory.
            var start = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../example/start"));
            var log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "site.log");
            // bash execs the script with stdout and stderr sent to site.log, so a failed start can
            // be shown in the assertion message.
            var info = new ProcessStartInfo("setsid", $"bash -c 'exec \"{start}\" >\"{log}\" 2>&1'") { UseShellExecute = false };
            info.EnvironmentVariables["PORT"] = "8471";
            _process = Process.Start(info);
            // Polls en/about about once a second until it answers 200; Send turns connection
            // failures into 503, so an unready site just means another round.
            for (var waited = 0; Send(HttpMethod.Get, "en/about").StatusCode != HttpStatusCode.OK; waited++)
            {
                // Fails if the script has died or more than 300 retries (about five minutes) have
                // passed, putting the whole log in the message.
                Assert.False(_process.HasExited || waited > 300, "The site did not start:\n" + File.ReadAllText(log));
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Sends synchronously; a form is posted URL-encoded in the order given, as a browser
        /// would.
        /// </summary>
        public HttpResponseMessage Send(HttpMethod method, string url, IEnumerable<KeyValuePair<string, string>> form = null)
        {
            try
            {
                // Result wraps any send failure, including a refused connection, in an
                // AggregateException.
                return _client.SendAsync(new HttpRequestMessage(method, url) { Content = form == null ? null : new FormUrlEncodedContent(form) }).Result;
            }
            catch (AggregateException)
            {
                // A made-up 503 lets callers treat a site that is down like any other non-200
                // answer.
                return new HttpResponseMessage(HttpStatusCode.ServiceUnavailable);
            }
        }

        /// <summary>
        /// Fetches a page that must answer 200 and gives its body.
        /// </summary>
        public string Get(string url)
        {
            var response = Send(HttpMethod.Get, url);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return response.Content.ReadAsStringAsync().Result;
        }

        public void Dispose()
        {
            // A negative id makes kill signal the whole process group, so the site's child
            // processes stop too; WaitForExit waits only for kill itself.
            Process.Start("kill", $"-- -{_process.Id}").WaitForExit();
        }
    }

    /// <summary>The fields that a browser posts from a page's form: checkboxes only when ticked.</summary>
    public class Form : List<KeyValuePair<string, string>>
    {
        /// <summary>
        /// Collects every input tag and every textarea with its text up to the next '&lt;'.
        /// </summary>
        public Form(string html)
        {
            // The pattern does not look inside select elements, so only inputs and textareas
            // become fields.
            foreach (Match field in Regex.Matches(html, "<input\\b[^>]*>|<textarea\\b[^>]*>[^<]*"))
            {
                // Reads only quoted name="value" attributes and HTML-decodes values, so "&amp;" in
                // a page comes back as "&".
                var attributes = Regex.Matches(field.Value, "(\\w+)=[\"']([^\"']*)[\"']").Cast<Match>().ToDictionary(a => a.Groups[1].Value, a => WebUtility.HtmlDecode(a.Groups[2].Value));
                // Keeps named fields; a checkbox only when "checked" appears in its tag, since
                // browsers omit unticked ones.
                if (attributes.ContainsKey("name") && (!attributes.TryGetValue("type", out var type) || type != "checkbox" || field.Value.Contains("checked")))
                {
                    // An input without a value attribute gets "" because nothing follows its '>';
                    // a textarea gets its decoded text with leading line breaks trimmed.
                    Add(new KeyValuePair<string, string>(attributes["name"], attributes.ContainsKey("value") ? attributes["value"] : WebUtility.HtmlDecode(field.Value.Substring(field.Value.IndexOf('>') + 1).TrimStart('\r', '\n'))));
                }
            }
        }

        /// <summary>
        /// Reads or replaces the first field of that name; both throw if no field has it.
        /// </summary>
        public string this[string name]
        {
            get { return this.First(f => f.Key == name).Value; }
            set { this[FindIndex(f => f.Key == name)] = new KeyValuePair<string, string>(name, value); }
        }

        /// <summary>
        /// Returns the form so calls can be chained while filling it.
        /// </summary>
        public Form Set(string name, string value)
        {
            this[name] = value;
            return this;
        }

        /// <summary>The checkbox of a field, or of the language or page whose code or name a field holds.</summary>
        private string Checkbox(string nameOrValue)
        {
            // For "en", a field such as "Languages[1].LanguageCode" = "en" yields
            // "Languages[1].Selected"; page names work the same through ".PageName".
            var field = this.FirstOrDefault(f => f.Value == nameOrValue && (f.Key.EndsWith(".LanguageCode") || f.Key.EndsWith(".PageName")));
            // When no language or page matches, the argument is taken as the checkbox name itself.
            return field.Key == null ? nameOrValue : field.Key.Substring(0, field.Key.LastIndexOf('.')) + ".Selected";
        }

        /// <summary>
        /// Ticked means a "true" entry under the mapped checkbox name is present.
        /// </summary>
        public bool Ticked(string nameOrValue)
        {
            return Contains(new KeyValuePair<string, string>(Checkbox(nameOrValue), "true"));
        }

        /// <summary>
        /// Removing first keeps ticking idempotent and lets ticked: false clear a box.
        /// </summary>
        public Form Tick(string nameOrValue, bool ticked = true)
        {
            var name = Checkbox(nameOrValue);
            RemoveAll(f => f.Key == name && f.Value == "true");
            if (ticked)
            {
                // The "true" entry goes just before the first remaining field of that name, so one
                // such field must remain, else FindIndex gives -1 and Insert throws.
                Insert(FindIndex(f => f.Key == name), new KeyValuePair<string, string>(name, "true"));
            }
            return this;
        }
    }

    public class SiteTests : IClassFixture<Site>
    {
        /// <summary>
        /// Base path of the admin screens; the add screen is reached as Admin + "AddAction" with no
        /// slash.
        /// </summary>
        private const string Admin = "solleRa-modules/ChatBotModule";
        private readonly Site _site;

        /// <summary>
        /// xUnit makes a new instance per test but shares one Site, so each test begins by deleting
        /// every stored configuration.
        /// </summary>
        public SiteTests(Site site)
        {
            _site = site;
            foreach (var id in Ids(_site.Get(Admin)))
            {
                _site.Get($"{Admin}/Delete?id={id}");
            }
        }

        private static IEnumerable<string> Ids(string list)
        {
            // Ids come from the Delete links in list order; ToList reads them once, before any
            // deletion.
            return Regex.Matches(list, "Delete\\?id=(\\d+)").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
        }

        /// <summary>Fills the add form as a user would and saves it; gives the new configuration's id.</summary>
        private string Save(string name, bool manual, params string[] pages)
        {
            // Fills the required fields with values derived from the name and ticks enabled and
            // English; manual decides the manual box.
            var form = new Form(_site.Get(Admin + "AddAction")).Set("ConfigName", name).Set("BasicConfig.BaseUrl", "https://endpoint.example/socket").Set("BasicConfig.UrlToken", "token-" + name)
                .Tick("IsEnabled").Tick("IsConfigManual", manual).Tick("en");
            // Each page is ticked by its page name through Checkbox.
            pages.ToList().ForEach(page => form.Tick(page));
            Assert.Equal(HttpStatusCode.Redirect, _site.Send(HttpMethod.Post, Admin + "/Save", form).StatusCode);
            // Assumes the list shows the newest configuration last.
            return Ids(_site.Get(Admin)).Last();
        }

        /// <summary>
        /// Gives the page only when it carries the init call, else null, so tests can assert Null
        /// for pages without the script.
        /// </summary>
        private string Script(string url)
        {
            var page = _site.Get(url);
            return page.Contains("Cognigy.init") ? page : null;
        }

        [Fact]
        public void TheListShowsEveryConfigurationWithLinksToEditDeleteAndAdd()
        {
            var id = Save("Listed", false);
            var list = _site.Get(Admin);
            // The columns after the name read enabled True and manual False, matching what Save
            // ticked.
            Assert.Matches($"<td>Listed</td>\\s*<td>True</td>\\s*<td>False</td>", list);
            Assert.Contains($"/{Admin}/Edit?id={id}\"", list);
            Assert.Contains($"/{Admin}/Delete?id={id}\"", list);
            Assert.Contains($"/{Admin}AddAction\"", list);
        }

        [Fact]
        public void AddShowsAnEmptyFormWithThePageTreeButNoWasteBasketAndTheEnabledLanguages()
        {
            var form = new Form(_site.Get(Admin + "AddAction"));
            Assert.Equal("", form["ConfigName"]);
            // Only the first five names are compared because pages created by another test stay in
            // the running site.
            Assert.Equal(new[] { "Root", "Start", "About", "News", "Article" }, form.Where(f => f.Key.EndsWith(".PageName")).Select(f => f.Value).Take(5));
            Assert.DoesNotContain(form, f => f.Value == "Recycle Bin");
            Assert.Equal(new[] { "en", "sv" }, form.Where(f => f.Key.EndsWith(".LanguageCode")).Select(f => f.Value));
            // No value is "true", so no checkbox starts ticked on a new form.
            Assert.DoesNotContain(form, f => f.Value == "true");
        }

        [Fact]
        public void EditShowsTheStoredConfigurationAndSavesItAgainUnderItsId()
        {
            var id = Save("Edited", true, "News");
            var form = new Form(_site.Get($"{Admin}/Edit?id={id}"));
            Assert.Equal(new[] { "Edited", "token-Edited" }, new[] { form["ConfigName"], form["BasicConfig.UrlToken"] });
            // Names are mapped through Ticked: News and English ticked, Swedish and About not.
            Assert.Equal(new[] { true, true, true, false, true, false }, new[] { "IsEnabled", "IsConfigManual", "en", "sv", "News", "About" }.Select(form.Ticked));

            // Posting the edit form back, with its id field, must update rather than add, as the
            // single id below shows.
            _site.Send(HttpMethod.Post, Admin + "/Save", form.Set("ConfigName", "Edited again"));
            Assert.Equal(new[] { id }, Ids(_site.Get(Admin)));
            Assert.Equal("Edited again", new Form(_site.Get($"{Admin}/Edit?id={id}"))["ConfigName"]);
        }

        [Fact]
        public void DeleteRemovesTheConfigurationAndShowsTheList()
        {
            var kept = Save("Kept", false);
            var deleted = Save("Deleted", false);
            var list = _site.Get($"{Admin}/Delete?id={deleted}");
            Assert.Contains("<td>Kept</td>", list);
            Assert.DoesNotContain("<td>Deleted</td>", list);
            Assert.Equal(new[] { kept }, Ids(_site.Get(Admin)));
        }

        [Fact]
        public void SaveStoresEveryFieldAndAnInvalidFormStoresNothing()
        {
            var fields = new Form(_site.Get(Admin + "AddAction")).Set("ConfigName", "Saved").Set("BasicConfig.BaseUrl", "https://endpoint.example/socket").Set("BasicConfig.UrlToken", "token")
                .Set("BasicConfig.GetStartedText", "Hello").Set("BasicConfig.GetStartedPayload", "start").Set("BasicConfig.GetStartedButtonText", "Go").Set("BasicConfig.InputPlaceholder", "Ask")
                .Set("BasicConfig.ColorScheme", "1a2b3c").Set("BasicConfig.DesignTemplate", "2").Set("BasicConfig.MessageLogoUrl", "/m.png").Set("BasicConfig.HeaderLogoUrl", "/h.png")
                .Set("BasicConfig.BackgroundImageUrl", "/b.png").Set("BasicConfig.MessageDelay", "300").Set("BasicConfig.PersistentMenu", "Help").Set("BasicConfig.UserId", "user").Set("BasicConfig.SessionId", "session")
                .Tick("BasicConfig.DisplayGetStartedButton").Tick("BasicConfig.EnableFileUpload").Tick("BasicConfig.EnableSTT").Tick("BasicConfig.EnableTTS").Tick("BasicConfig.EnableTypingIndicator")
                .Tick("BasicConfig.EnablePersistentMenu").Tick("sv").Tick("Article");

            // A copy with the token blanked must come back with a validation message and store
            // nothing.
            var invalid = _site.Send(HttpMethod.Post, Admin + "/Save", fields.Select(f => f.Key == "BasicConfig.UrlToken" ? new KeyValuePair<string, string>(f.Key, "") : f));
            Assert.Contains("This field is required", invalid.Content.ReadAsStringAsync().Result);
            Assert.Empty(Ids(_site.Get(Admin)));

            var saved = _site.Send(HttpMethod.Post, Admin + "/Save", fields);
            // A valid save redirects to the list.
            Assert.Equal("/" + Admin, saved.Headers.Location.OriginalString);
            var stored = new Form(_site.Get($"{Admin}/Edit?id={Ids(_site.Get(Admin)).Single()}"));
            // Every other field must come back in the same order and with the same value as
            // posted.
            Func<KeyValuePair<string, string>, bool> kept = f => f.Key != "ConfigurationId" && !f.Key.Contains(".Id.");
            Assert.Equal(fields.Where(kept), stored.Where(kept));
        }

        [Fact]
        public void TheEditFormAloneIsServed()
        {
            // The Add URL serves the form that posts to Save.
            var form = _site.Get(Admin + "/Add");
            Assert.Contains($"action=\"/{Admin}/Save\"", form);
            Assert.Contains("name=\"BasicConfig.UrlToken\"", form);
        }

        [Fact]
        public void APageTickedByAnEnabledAutomaticConfigurationEndsWithTheScriptInItsLanguage()
        {
            var id = Save("Automatic", false, "About");
            // Line breaks are replaced so "." can span the script; it must follow "</html>" at the
            // very end of the page.
            Assert.Matches("</html>\\s*<script.*Cognigy.init[^<]*</script>\\s*$", Script("en/about").Replace("\n", " "));
            // Swedish was not ticked and News not chosen, so neither gets the script.
            Assert.Null(Script("sv/about"));
            Assert.Null(Script("en/news"));

            // Unticking enabled and saving again removes the script from a ticked page.
            _site.Send(HttpMethod.Post, Admin + "/Save", new Form(_site.Get($"{Admin}/Edit?id={id}")).Tick("IsEnabled", false));
            Assert.Null(Script("en/about"));
        }

        [Fact]
        public void APageThatCallsRenderChatBotGetsTheScriptOfAManualConfigurationOnly()
        {
            Assert.Null(Script("en/news"));
            Save("Manual", true, "News", "About");
            // For a manual configuration the script sits where the page renders it, after the
            // page's form and before </body>; About, though ticked, gets nothing.
            Assert.Matches("<button type=\"submit\">Create</button></form>\\s*<script.*Cognigy.init[^<]*</script>\\s*</body>", Script("en/news").Replace("\n", " "));
            Assert.Null(Script("en/about"));
        }

        [Fact]
        public void ANewPageIsAddedToEveryConfigurationTickedAsItsParent()
        {
            var ticked = Save("Parent ticked", false, "About");
            var unticked = Save("Parent unticked", true, "News");
            // Ticks make the page name unique, since created pages outlive a test.
            var name = "Contact" + DateTime.Now.Ticks;

            // Posting a name to a page creates a child under it; the redirect points at the new
            // page.
            var created = _site.Send(HttpMethod.Post, "en/about", new Dictionary<string, string> { ["name"] = name });
            // Location is site-absolute, so the leading slash is dropped to resolve against the
            // client's base address.
            Assert.Contains("Cognigy.init", Script(created.Headers.Location.OriginalString.TrimStart('/')));
            Assert.True(new Form(_site.Get($"{Admin}/Edit?id={ticked}")).Ticked(name));
            Assert.False(new Form(_site.Get($"{Admin}/Edit?id={unticked}")).Ticked(name));
        }

        [Fact]
        public void TheScriptHoldsTheCognigyOptionsAndBothClientResources()
        {
            _site.Send(HttpMethod.Post, Admin + "/Save", new Form(_site.Get(Admin + "AddAction")).Set("ConfigName", "Script").Set("BasicConfig.BaseUrl", "https://endpoint.example/socket")
                .Set("BasicConfig.UrlToken", "token").Set("BasicConfig.ColorScheme", "1a2b3c").Set("BasicConfig.HeaderLogoUrl", "/logo.png").Set("BasicConfig.GetStartedText", "Hello </script> world")
                .Tick("IsEnabled").Tick("en").Tick("About"));
            var script = Script("en/about");

            Assert.Matches("\"baseUrl\": \"https://endpoint.example/socket\",\\s*\"URLToken\": \"token\"", script);
            // The color scheme is stored without '#' and written with it.
            Assert.Contains("\"colorScheme\": \"#1a2b3c\"", script);
            Assert.Contains("\"headerLogoUrl\": \"/logo.png\"", script);
            Assert.Contains("\"getStartedText\": \"Hello \\u003c/script\\u003e world\"", script);
            Assert.Contains("<link rel=\"stylesheet\" type=\"text/css\" href=\"/modules/_protected/Bright.ChatBotConnector/ClientResources/styles.css\" />", script);
            // The fixes script must be the one loaded just before the external webchat script; its
            // path is then fetched to check its content.
            var fixes = Regex.Match(script, "<script type=\"text/javascript\" src=\"/([^\"]*cognigyFixes.js)\"></script>\\s*<script type=\"text/javascript\" src=\"https://downloads.cognigy.com/").Groups[1].Value;
            Assert.Contains("function FixCognigyStyle", _site.Get(fixes));
            Assert.Contains("Cognigy.init(cognigyOptions).then((result) => { FixCognigyStyle() } );", script);
        }
    }
}
