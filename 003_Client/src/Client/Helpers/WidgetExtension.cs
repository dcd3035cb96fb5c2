using Gtk;

namespace Client.Helpers
{
    // Extension methods for widgets.
    public static class WidgetExtension
    {
        /// <summary>Translates the widget's texts and its children's (see <see cref="BuilderHelper.Translate"/>).</summary>
        public static void Translate(this Widget widget)
        {
            BuilderHelper.Translate(widget);
        }
    }
}
