namespace Client.Helpers
{
    // Extension methods for tree views.
    public static class TreeViewExtension
    {
    }
}
