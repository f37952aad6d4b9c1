/*
 * Called when Cognigy.init resolves (see CognigyConfigDataModel.ToHtmlScript): keeps the webchat
 * above the page's own content.
 */
function FixCognigyStyle() {
    var webchat = document.querySelector("[data-cognigy-webchat-root]");
    if (webchat) {
        webchat.style.zIndex = "10000";
    }
}
