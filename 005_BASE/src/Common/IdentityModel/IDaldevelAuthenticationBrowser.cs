using System;

namespace Daldevel.IdentityModel
{
    public delegate void DaldevelAuthenticationBrowserClosingEventHandler(IDaldevelAuthenticationBrowser sender);

    public delegate void DaldevelAuthenticationBrowserNavigatingEventHandler(IDaldevelAuthenticationBrowser sender, Uri uri);

    /// <summary>An embedded browser in which the user signs in; it reports each page it reaches.</summary>
    public interface IDaldevelAuthenticationBrowser
    {
        event DaldevelAuthenticationBrowserClosingEventHandler OnClosing;

        event DaldevelAuthenticationBrowserNavigatingEventHandler OnNavigating;

        string Source { get; set; }

        string UserName { get; set; }

        void AddDiagnostic(string log);

        void Close();

        void Open(string url);
    }
}
