/*
 * Builds a new MeteorClient from a plugin id and URL and returns it as IMeteorClient.
 */
namespace MeteorClient
{
    public static class MeteorClientFactory
    {
        public static IMeteorClient GetRestFulClient(string pluginId, string url)
        {
            return new MeteorClient(pluginId, url);
        }
    }
}
