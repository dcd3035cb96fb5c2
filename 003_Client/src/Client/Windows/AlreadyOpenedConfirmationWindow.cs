/*
 * Shows details of a connection that is already open, such as who opened it, from which machine,
 * since when and with what comment, and lets the user continue or cancel. Each public string
 * property reads or writes one widget, so text set on it appears in the form and edits can be read
 * back. When the current user holds the ViewLogs right, a log list for the connection is added as
 * a tab. Continue answers Ok and cancel answers Cancel, and both then hide the window.
 */
using System;
using Client.Helpers;
using Client.Views;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Gdk;
using Gtk;

namespace Client.Windows
{
    public class AlreadyOpenedConfirmationWindow : BaseModalDialog
    {
        /// <summary>
        /// Created only when the user has the ViewLogs right, so otherwise it stays null.
        /// </summary>
        private readonly ConnectionLogListView logList;

        #region Widgets

        [Builder.Object("imgConnection")]
        private readonly Image imgConnection;
        
        [Builder.Object("tabControl")]
        private readonly Notebook tabControl;

        [Builder.Object("txtComment")]
        private readonly TextView txtComment;

        [Builder.Object("txtConnectionUser")]
        private readonly Entry txtConnectionUser;

        [Builder.Object("txtDatabaseUsername")]
        private readonly Entry txtDatabaseUsername;

        [Builder.Object("txtMachineName")]
        private readonly Entry txtMachineName;

        [Builder.Object("txtOpenedSince")]
        private readonly Entry txtOpenedSince;

        [Builder.Object("txtSessionName")]
        private readonly Entry txtSessionName;

        [Builder.Object("txtUsername")]
        private readonly Entry txtUsername;

        #endregion
        
        public AlreadyOpenedConfirmationWindow(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Windows.AlreadyOpenedConfirmationWindow"))
        {
        }

        /// <summary>
        /// Loads the dialog from the builder's MainWidget object and then binds the fields marked
        /// with Builder.Object.
        /// </summary>
        private AlreadyOpenedConfirmationWindow(Connection connection, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            Connection = connection;
            this.imgConnection.Pixbuf = (Pixbuf) Connection.LargeImage;

            if (SecurityRoleManager.HasAccess(SecurityRoleDataSourceRight.ViewLogs))
            {
                this.logList = new ConnectionLogListView(Connection);
                // Index 1 puts the logs right after the first page and shifts any later pages one
                // place along.
                this.tabControl.InsertPage(this.logList, new Label(UIResources.lblLogs),1);
            }
        }

        /// <summary>
        /// Reads and writes the whole buffer of the multi-line comment view, whereas the other
        /// properties wrap single-line entries.
        /// </summary>
        public string Comment
        {
            get
            {
                return this.txtComment.Buffer.Text;
            }
            set
            {
                this.txtComment.Buffer.Text = value;
            }
        }

        public string ConnectionUser
        {
            get
            {
                return this.txtConnectionUser.Text;
            }
            set
            {
                this.txtConnectionUser.Text = value;
            }
        }

        public string DatabaseUsername
        {
            get
            {
                return this.txtDatabaseUsername.Text;
            }
            set
            {
                this.txtDatabaseUsername.Text = value;
            }
        }

        public string MachineName
        {
            get
            {
                return this.txtMachineName.Text;
            }
            set
            {
                this.txtMachineName.Text = value;
            }
        }

        public string OpenedSince
        {
            get
            {
                return this.txtOpenedSince.Text;
            }
            set
            {
                this.txtOpenedSince.Text = value;
            }
        }

        public string Session
        {
            get
            {
                return this.txtSessionName.Text;
            }
            set
            {
                this.txtSessionName.Text = value;
            }
        }

        public string UserName
        {
            get
            {
                return this.txtUsername.Text;
            }
            set
            {
                this.txtUsername.Text = value;
            }
        }

        /// <summary>
        /// Set once in the constructor and used there for the image and the log view.
        /// </summary>
        private Connection Connection { get; }
        
        private void OnCancel(object sender, EventArgs args)
        {
            this.Respond(ResponseType.Cancel);
            this.Hide();
        }

        private void OnContinue(object sender, EventArgs args)
        {
            // Continue answers Ok rather than Accept.
            this.Respond(ResponseType.Ok);
            this.Hide();
        }
    }
}
