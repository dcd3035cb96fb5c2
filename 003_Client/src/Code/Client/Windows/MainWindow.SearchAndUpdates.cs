using Daldevel.RemoteDesktopManager.Managers;

namespace Client.Windows
{
    // The members of IMainForm about the search field and updates.
    public partial class MainWindow
    {
        public bool CanFocusFilter()
        {
            // Focus is only moved when the search field exists and can take input.
            return this.txtSearchEntry != null && this.txtSearchEntry.Visible && this.txtSearchEntry.Sensitive;
        }

        public void CheckForUpdate()
        {
            ActionManager.CheckForUpdate(false);
        }

        public void FocusFilter()
        {
            if (this.CanFocusFilter())
                this.txtSearchEntry.GrabFocus();
        }

        // Shows the navigation pane (the search field is at its top) and puts the cursor in the search field.
        public void ShowSearch(bool forceShow)
        {
            // With the pane hidden, the call does nothing unless forceShow is set, in which case
            // the pane is toggled open first.
            if (!this.navigationPanel.Visible)
            {
                if (!forceShow)
                    return;

                this.ToggleNavigation();
            }

            this.FocusFilter();
        }
    }
}
