using System;

namespace Daldevel.ADAL
{
    public delegate void WebUIDelegate(object sender);

    public delegate void WebUINavigationDelegate(object sender, Uri uri, string html);

    /// <summary>A browser window in which the user signs in to Azure AD; Open shows it until Close or the user quits.</summary>
    public interface IWebUI
    {
        event WebUIDelegate OnClosing;

        event WebUINavigationDelegate OnNavigating;

        void Close();

        void Open(string url);
    }
}
