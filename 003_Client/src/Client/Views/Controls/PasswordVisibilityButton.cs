/*
 * Toggles masking on one or more password entries together and sets the button icon to match the
 * first entry. When a Connection is set, the first reveal on this button obtains an open-session
 * comment from ConnectionManager and records the view through DataEntryConnectionTypeManager.
 * Cancelling that prompt aborts the toggle.
 */
using System;

using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

using Gtk;

namespace Client.Views.Controls
{
    public class PasswordVisibilityButton : Button
    {
        private Image image;

        /// <summary>
        /// Set after the first recorded reveal, so later toggles on this button are not recorded
        /// again.
        /// </summary>
        private bool hasTouchedPassword = false;

        public Connection? Connection { get; set; }

        public PasswordVisibilityButton(IntPtr raw, IntPtr passwordEntry) : this(raw, new Entry(passwordEntry))
        {
        }

        public PasswordVisibilityButton(IntPtr raw, params Entry[] passwordEntries) : base(raw)
        {
            this.PasswordEntries = passwordEntries;
            this.image = new Image {
                Pixbuf = ImageResources.RibbonViewSmall
            };

            this.Image = this.image;

            this.Clicked += this.TogglePasswordVisibility;
        }

        public Entry[] PasswordEntries { get; }

        private void TogglePasswordVisibility(object? sender, EventArgs args)
        {
            foreach (var entry in this.PasswordEntries)
            {
                // Only a hidden-to-visible switch is recorded; hiding the password again never
                // prompts.
                if (this.Connection is not null && !this.hasTouchedPassword && !entry.Visibility)
                {
                    OpenSessionComment openSessionComment;
                    try
                    {
                        openSessionComment = ConnectionManager.GetMessagePasswordRevealed(this.Connection);
                    }
                    catch (UserCancelConnectionException)
                    {
                        // Returning here leaves this entry, any later entries and the icon
                        // unchanged, while earlier entries in the array have already been toggled.
                        return;
                    }

                    DataEntryConnectionTypeManager.TouchViewPassword(this.Connection, openSessionComment);
                    this.hasTouchedPassword = true;
                }

                entry.Visibility = !entry.Visibility;
            }

            // Reads the first entry, so the array must not be empty.
            this.image.Pixbuf = this.PasswordEntries[0].Visibility ? ImageResources.RibbonViewPasswordSmall : ImageResources.RibbonViewSmall;
        }
    }
}
