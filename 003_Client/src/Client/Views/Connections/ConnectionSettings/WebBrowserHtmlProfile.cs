using System.ComponentModel;

namespace Client.Views.Connections.ConnectionSettings
{
    /// <summary>Which HTML control IDs of a web entry are edited: the desktop page's (None) or the mobile page's.</summary>
    public enum WebBrowserHtmlProfile
    {
        [Description("Desktop")]
        None = 0,

        [Description("Mobile")]
        Mobile = 1,
    }
}
