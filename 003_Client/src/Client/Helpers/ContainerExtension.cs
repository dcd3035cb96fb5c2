using Gtk;

namespace Client.Helpers
{
    public static class ContainerExtension
    {
        /// <summary>Takes every child out of the container and destroys it (the container is about to be filled anew).</summary>
        public static void ClearWidgets(this Container container)
        {
            if (container == null)
            {
                return;
            }

            foreach (Widget child in container.Children)
            {
                container.Remove(child);
                child.Destroy();
            }
        }
    }
}
