/*
 * Edits a connection's custom auto-fill items as a flow box of WebCustomHtmlItem widgets.
 * OnAddCustomElement adds a blank widget, AddCustomItem wraps an existing item, and Save rebuilds
 * connection.Web.CustomAutoFillHtmlItems from the widgets.
 */
using System;
using System.Collections.Generic;

using Gtk;

using Client.Controls;
using Client.Helpers;
using Client.Interfaces;
using Client.Views.Controls;

using Daldevel.RemoteDesktopManager.Business;

namespace Client.Views.Connections.ConnectionSettings
{
    public partial class WebBrowserAuthenticationCustomView : Box, ISettingPage
    {
        #pragma warning disable CS0649

        [Builder.Object]
        private readonly FlowBox fbCustom;

        #pragma warning restore CS0649

        private readonly Connection connection;

        public WebBrowserAuthenticationCustomView(Connection connection)
            : this(connection, BuilderHelper.CreateBuilder("Views.Connections.ConnectionSettings.WebBrowserAuthenticationCustomView")) {}

        /// <summary>
        /// Keeps only the widgets whose own Save returns true, in display order, and replaces the
        /// whole array; with none it stores an empty array. Always returns true.
        /// </summary>
        public bool Save()
        {
            var items = new List<WebCustomAutoFillHtmlItem>();

            foreach (Widget child in fbCustom.Children)
            {
                if (child is WebCustomHtmlItem item && item.Save())
                {
                    items.Add(item.CustomControlItem);
                }
            }

            connection.Web.CustomAutoFillHtmlItems = items.ToArray();

            return true;
        }

        private void OnAddCustomElement(object sender, EventArgs args)
        {
            fbCustom.Add(new WebCustomHtmlItem());
        }

        private void AddCustomItem(WebCustomAutoFillHtmlItem item)
        {
            fbCustom.Add(new WebCustomHtmlItem(item));
        }
    }
}
