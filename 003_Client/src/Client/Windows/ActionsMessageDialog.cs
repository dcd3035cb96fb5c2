/*
 * Shows a modal dialog with an optional image, a message and one button per given label. Pressing
 * a button responds with that button's index and then hides the dialog.
 */
using System;
using Gtk;
using Daldevel.RemoteDesktopManager.Services;
using Gdk;
using Client.Helpers;
using Kernel = Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Services.ActionsMessage;
using System.Drawing;
using Daldevel.Drawing;

namespace Client.Windows
{
    public class ActionsMessageDialog : BaseModalDialog
    {
        [Builder.Object] private readonly Gtk.Image imgDialog = null;
        [Builder.Object] private readonly Label lblMessage = null;
        [Builder.Object] private readonly ButtonBox buttonBox = null;

        public ActionsMessageDialog(Daldevel.Drawing.Image image, string message, params string[] buttons) : this(image, message, buttons, BuilderHelper.CreateBuilder("Windows.ActionsMessageDialog"))
        {
        }

        private ActionsMessageDialog(Daldevel.Drawing.Image image, string message, string[] buttons, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            if (image != null)
                imgDialog.Pixbuf = (Pixbuf)image;

            // A null message is shown as empty text.
            this.lblMessage.Text = message ?? String.Empty;

            // Button i responds with i. For example, with buttons "Yes" and "No", clicking "No"
            // gives response 1.
            for (int i = 0; i < buttons.Length; i++)
            {
                Button myButton = new Button("but" + i.ToString())
                {
                    Label = buttons[i],
                    Visible = true
                };
                // A per-iteration copy of i is needed because a C# for loop shares one variable.
                // Without the copy, every handler would respond with buttons.Length.
                int response = i;
                myButton.Clicked += (sender, args) =>
                {
                    Respond(response);
                    Hide();
                };
                buttonBox.Add(myButton);
            }
        }
    }
}
