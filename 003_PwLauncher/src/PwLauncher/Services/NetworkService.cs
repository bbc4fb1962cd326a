using System.Net;
using System.Text;
using PwLauncher.Exceptions;

namespace PwLauncher.Services
{
    public static class NetworkService
    {
        /// <summary>
        /// Returns the body at the address as text. An unreachable server or an answer without
        /// success is a NetworkException; nothing else is wrapped into it.
        /// </summary>
        public static string DownloadString(string url)
        {
            using (var webClient = new WebClient { Encoding = Encoding.UTF8 })
            {
                try
                {
                    return webClient.DownloadString(url);
                }
                catch (WebException e)
                {
                    throw new NetworkException("Request to " + url + " failed", e);
                }
            }
        }
    }
}
