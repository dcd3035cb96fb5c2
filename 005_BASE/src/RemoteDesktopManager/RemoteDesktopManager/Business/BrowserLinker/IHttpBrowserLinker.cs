using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using Daldevel.RemoteDesktopManager.Plugins.Data;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>Handles one request type of the browser extension, filling the response.</summary>
    public delegate void RequestHandler(HttpBrowserLinkerRequest request, HttpBrowserLinkerResponse response, Aes aes);

    /// <summary>The local HTTP service the browser extension talks to, to find and save web logins.</summary>
    public interface IHttpBrowserLinker
    {
        void AddConnection(Connection connection);

        IEnumerable<Connection> Find(string url);

        Connection FindConnection(Guid connectionID);

        HttpBrowserLinkerCapabilities GetBrowserLinkerCapabilities();

        string[] GetUrlData(string url);

        IEnumerable<Connection> SearchEntries(string url);

        bool Start();

        void Stop();
    }
}
