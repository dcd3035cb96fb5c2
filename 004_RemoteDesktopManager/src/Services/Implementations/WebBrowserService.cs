using System;
using System.Diagnostics;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    // Web pages: opened in the user's browser (xdg-open), basic authentication put in a URL, the values a web
    // entry fills in a site's form.
    public class WebBrowserService : IWebBrowserService
    {
        public string ServiceName => nameof(WebBrowserService);

        // The URL with "user:password@" (domain\user when there is a domain) before its host.
        public string InsertBasicAuthentication(string url, string userName, string domain, string password, bool urlEncode)
        {
            if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(userName))
                return url;

            if (!Uri.TryCreate(url.Contains("://") ? url : "http://" + url, UriKind.Absolute, out Uri uri))
                return url;

            string user = string.IsNullOrEmpty(domain) ? userName : domain + "\\" + userName;
            var builder = new UriBuilder(uri)
            {
                UserName = urlEncode ? Uri.EscapeDataString(user) : user,
                Password = urlEncode ? Uri.EscapeDataString(password ?? string.Empty) : password ?? string.Empty
            };
            return builder.Uri.AbsoluteUri;
        }

        public void OpenBrowser(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
                return;

            string target = url.Contains("://") || url.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase) ? url : "http://" + url;
            if (!Uri.TryCreate(target, UriKind.Absolute, out Uri uri))
            {
                Kernel.UIService.ShowErrorMessage(string.Format(Properties.MsgResources.TheUrlXIsInvalid, url), false);
                return;
            }

            try
            {
                using (Process.Start(new ProcessStartInfo("xdg-open", uri.AbsoluteUri) { UseShellExecute = false }))
                {
                }
            }
            catch (Exception ex) when (ex is System.ComponentModel.Win32Exception || ex is InvalidOperationException)
            {
                LogManager.LogError(ex);
                Kernel.UIService.ShowErrorMessage(ex.Message, false);
            }
        }

        // Gives each custom form value of the web entry its final value: typed by the user when it prompts, its
        // variables ($USERNAME$, ...) replaced otherwise.
        public void ResolveCustomAutoFillSettings(Connection connection)
        {
            if (connection?.Web?.CustomAutoFillHtmlItems == null)
                return;

            foreach (WebCustomAutoFillHtmlItem item in connection.Web.CustomAutoFillHtmlItems)
            {
                if (item == null)
                    continue;

                item.ResolvedValue = item.Prompt
                    ? Kernel.UIService.ShowLoginPassword(string.IsNullOrEmpty(item.Name) ? item.HtmlControlID : item.Name, null)
                    : VariableManager.ReplaceVariables(item.Value ?? string.Empty, connection);
            }
        }
    }
}
