/*
 * Renders named client resources registered with the CMS into markup strings. It is registered as
 * the singleton IResourceProvider, and its parameterless constructor gets the client resource
 * service from the service locator.
 */
namespace Bright.ChatBotConnector.Helpers.Resources
{
    using System.Linq;
    using EPiServer.Framework.Web.Resources;
    using EPiServer.ServiceLocation;

    [ServiceConfiguration(ServiceType = typeof(IResourceProvider), Lifecycle = ServiceInstanceScope.Singleton)]
    public class ClientResourceProvider : IResourceProvider
    {
        private readonly IClientResourceService _clientResourceService;

        public ClientResourceProvider() : this(ServiceLocator.Current.GetInstance<IClientResourceService>())
        {

        }

        public ClientResourceProvider(IClientResourceService clientResourceService)
        {
            _clientResourceService = clientResourceService;
        }

        private static ClientResource GetClientResourceOrNull(string resourceName, IClientResourceService clientResourceService)
        {
            if (clientResourceService == null)
            {
                return null;
            }

            // Only the first resource registered under the name is used.
            return clientResourceService.GetClientResources(resourceName).FirstOrDefault();
        }

        public string GetResourceString(string resourceName)
        {
            var res = GetClientResourceOrNull(resourceName, _clientResourceService);

            // A missing service or an unknown name gives an empty string, so callers insert
            // nothing.
            return res == null ? string.Empty : ClientResources.Render(res);
        }
    }
}
