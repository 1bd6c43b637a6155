using System;
using System.Net;

namespace SimianUploader.Managers.NetworkManager
{
    /// <summary>
    /// Allows for WebClient requests to use cookies
    /// </summary>
    public class CookieWebClient : WebClient
    {
        public CookieContainer CookieContainer { get; private set; }

        public CookieWebClient()
        {
            this.CookieContainer = new CookieContainer();
        }

        public CookieWebClient(CookieContainer cookieContainer)
        {
            this.CookieContainer = cookieContainer;
        }

        /// <summary>
        /// Every HTTP request shares this container, so cookies set by one response go out with
        /// later requests. A non-HTTP request gets a fresh request without the container.
        /// </summary>
        protected override WebRequest GetWebRequest(Uri address)
        {
            HttpWebRequest request = base.GetWebRequest(address) as HttpWebRequest;
            if (request == null)
            {
                return base.GetWebRequest(address);
            }

            request.CookieContainer = this.CookieContainer;
            return request;
        }
    }
}
