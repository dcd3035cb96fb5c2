using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Windows
{
    /// <summary>
    /// Base for dialogs that stack over the current modal window. Each instance registers itself
    /// when built and unregisters once when hidden.
    /// </summary>
    public class BaseModalDialog : Dialog
    {
        #region Constructor

        protected BaseModalDialog(System.IntPtr handle) : base(handle)
        {
            // The parent is read before this dialog registers itself, so it becomes the previous
            // modal window and not the dialog itself.
            TransientFor = UIManager.GetCurrentModalWindow();

            UIManager.RegisterModalWindow(this);

            Hidden += OnHidden;
        } 

        #endregion

        #region Event

        /// <summary>
        /// The hide event will trigger when destroying the window (through the titlebar),
        /// and when closing with escape, so it is probably good enough!
        /// </summary>
        private void OnHidden(object sender, System.EventArgs args)
        {
            UIManager.UnregisterModalWindow();
            // The handler is detached so that a later hide does not unregister a second time.
            Hidden -= OnHidden;
        }

        #endregion
    }
}
