namespace Client.Helpers
{
    // Extension methods for widgets.
    public static class WidgetExtension
    {
    }
}
