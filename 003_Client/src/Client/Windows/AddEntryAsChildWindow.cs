/*
 * Asks whether a new item under the given connection should be a sub-connection or a separate
 * session, showing the connection's name and large image. The choice is returned only as the
 * dialog response: Accept for a sub-connection, Reject for a new entry and Cancel from the cancel
 * handler. Each handler hides the window after it responds.
 */
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;
using System;
using Daldevel.RemoteDesktopManager.Services;

namespace Client.Windows
{
    public class AddEntryAsChildWindow : BaseModalDialog
    {
        [Builder.Object("imgConnectionImage")]
        private readonly Image imgConnectionImage;

        [Builder.Object("lblMessage")]
        private readonly Label lblMessage;

        public AddEntryAsChildWindow(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Windows.AddEntryAsChildWindow"))
        {

        }

        private AddEntryAsChildWindow(Connection connection, Builder builder) : base(builder.GetObject("AddEntryAsChildWindow").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.lblMessage.Text = string.Format(MsgResources.PleaseChooseEitherToCreateASubConnectionOfXOrANewSession, connection.Name);
            this.imgConnectionImage.Pixbuf = connection.LargeImage.ToPixbuf();
        }

        private void OnCancel(object sender, EventArgs args)
        {
            this.Respond(ResponseType.Cancel);
            this.Hide();
        }

        private void OnNewEntry(object sender, EventArgs args)
        {
            // Reject marks the separate-entry choice, keeping it distinct from the Cancel that
            // dismissal gives.
            this.Respond(ResponseType.Reject);
            this.Hide();
        }

        private void OnNewSubConnection(object sender, EventArgs args)
        {
            this.Respond(ResponseType.Accept);
            this.Hide();
        }
        
    }
}
