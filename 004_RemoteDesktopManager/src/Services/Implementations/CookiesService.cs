/*
 * Hands out one shared CookieContainer per site, created on first request and kept in memory for
 * as long as this service lives.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>One cookie container per site (scheme, host and port), kept while the program runs, for the web sign-ins.</summary>
    public class CookiesService : ICookiesService
    {
        private readonly Dictionary<string, CookieContainer> containers = new Dictionary<string, CookieContainer>(StringComparer.OrdinalIgnoreCase);

        public string ServiceName => nameof(CookiesService);

        public CookieContainer GetCookieContainer(string url)
        {
            string site = Uri.TryCreate(url ?? string.Empty, UriKind.Absolute, out Uri uri) ? uri.GetLeftPart(UriPartial.Authority) : url ?? string.Empty;
            // The lock makes concurrent first requests for one site receive the same container.
            lock (this.containers)
            {
                if (!this.containers.TryGetValue(site, out CookieContainer container))
                {
                    this.containers[site] = container = new CookieContainer();
                }

                return container;
            }
        }
    }
}
