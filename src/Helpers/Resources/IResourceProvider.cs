/*
 * Contract for looking up a string resource by its name.
 */
namespace Bright.ChatBotConnector.Helpers.Resources
{
    public interface IResourceProvider
    {
        string GetResourceString(string resourceName);
    }
}
