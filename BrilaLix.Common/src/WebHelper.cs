using System;

namespace BrilaLix.Common
{
    public static class WebHelper
    {
        /// <summary>
        /// The cloud host of the registry's Host setting.
        /// </summary>
        public static string GetServerHost()
        {
            return RegistryManager.Instance.Host.TrimEnd('/');
        }

        /// <summary>
        /// The url with the user's guid, version and locale added to its query.
        /// </summary>
        public static string GetUrlWithParams(string url)
        {
            RegistryManager registry = RegistryManager.Instance;
            return string.Format("{0}{1}guid={2}&prod_ver={3}&locale={4}", url, url.Contains("?") ? "&" : "?",
                Uri.EscapeDataString(registry.UserGuid), Uri.EscapeDataString(registry.ClientVersion), Uri.EscapeDataString(registry.UserSelectedLocale));
        }
    }
}
