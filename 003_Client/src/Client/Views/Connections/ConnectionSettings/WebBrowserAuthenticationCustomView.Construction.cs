using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;

namespace Client.Views.Connections.ConnectionSettings
{
    // The layout constructor of the custom auto-fill view: one item per custom HTML element of the web entry.
    public partial class WebBrowserAuthenticationCustomView
    {
        private WebBrowserAuthenticationCustomView(Connection connection, Builder builder)
            : base(builder.GetObject("MainWidget").Handle)
        {
            // Autoconnect binds the fields and handlers, so it must run before AddCustomItem
            // touches the layout.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.connection = connection;
            // An entry with no custom items (null array) just yields an empty list.
            foreach (var item in connection.Web.CustomAutoFillHtmlItems ?? new WebCustomAutoFillHtmlItem[0])
            {
                this.AddCustomItem(item);
            }
        }
    }
}
