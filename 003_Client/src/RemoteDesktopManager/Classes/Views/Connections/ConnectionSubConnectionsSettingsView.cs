/*
 * Lists a connection's child connections and lets the user add, edit and remove them. The
 * ListStore holds the name, the small image as a pixbuf and the Connection object itself.
 * RefreshTree rebuilds the store from connection.Children after every change. Adding, editing and
 * removing change the parent's child list in memory only. Save walks the store and persists each
 * child through ConnectionManager.SaveConnection. Editing works on a clone and swaps it in only
 * when its serialized form differs from the original.
 */
using System;
using Client.Helpers;
using Client.Interfaces;
using Client.Windows;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using ActionService = Daldevel.RemoteDesktopManager.Kernel.ActionService;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using Gtk;

namespace Client.Views.Connections
{
    public class ConnectionSubConnectionsSettingsView : Box, ISettingPage
    {
        /// <summary>
        /// These column indices must match the order of values passed to AppendValues in
        /// RefreshTree.
        /// </summary>
        private const int SUB_CONN_TV_NAME = 0;
        private const int SUB_CONN_TV_IMAGE = 1;
        private const int SUB_CONN_TV_CONNECTION = 2;

#pragma warning disable 649
        [Builder.Object] private readonly TreeView tvSubConnections;
        [Builder.Object] private readonly ListStore storeSubConnections;
        [Builder.Object] private readonly Button butRemove;
        [Builder.Object] private readonly Button butEdit;
#pragma warning restore 649

        private readonly Connection connection;

        public ConnectionSubConnectionsSettingsView(Connection connection)
            : this(connection, BuilderHelper.CreateBuilder("Views.Connections.ConnectionSubConnectionsSettingsView"))
        {

        }

        private ConnectionSubConnectionsSettingsView(Connection connection, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {

            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.connection = connection;

            RefreshTree(); 
        }

        /// <summary>
        /// Re-reads the tree selection on every access and returns null when no row is selected.
        /// </summary>
        private Connection CurrentConnection
        {
            get
            {
                if (!tvSubConnections.Selection.GetSelected(out var iter))
                    return null;

                return storeSubConnections.GetValue(iter, SUB_CONN_TV_CONNECTION) as Connection;
            }
        }

        /// <summary>
        /// The Foreach callback returns false so iteration continues through every row; rows whose
        /// object is not a Connection are skipped, and the method always reports success.
        /// </summary>
        public bool Save()
        {
            storeSubConnections.Foreach((model, path, iter) =>
            {
                var connection = model.GetValue(iter, SUB_CONN_TV_CONNECTION) as Connection;
                if (connection != null)
                {
                    ConnectionManager.SaveConnection(ConnectionManager.DataSource, connection);
                }
                return false;
            });
            return true;
        }

        private void RefreshTree()
        {
            // The store is cleared and refilled from Children, so it mirrors the parent's list
            // exactly, and any previous row selection is gone.
            storeSubConnections.Clear();
            
            connection.Children.ForEach(c =>
            {
                storeSubConnections.AppendValues(c.Name, c.SmallImage.ToPixbuf(), c);
            });
        }

        private void AddConnection(Connection parentConnection)
        {
            // The window is destroyed in the finally block on every exit path, including the early
            // returns for cancel or no selection.
            AddConnectionWindow addConnection = new AddConnectionWindow { IsChild = true };

            try
            {
                if (addConnection.Run() != (int)ResponseType.Accept) { return; }

                Connection connection = addConnection.SelectedConnection;

                if (connection == null) { return; }

                // Parent is set before the editor opens, but the child joins the parent's list
                // only if the editor returns a result with Edited true; any cancel discards the
                // new connection.
                connection.Parent = parentConnection;
                connection.SharedTemplate = false;

                var cepr = new ConnectionEditorParameters { Connection = connection, IsNew = true, ConnectionEditMode = ConnectionEditMode.Full };

                if (!(UIService.ShowConnectionEditor(cepr) is ConnectionEditorResult result)) { return; }

                if (!result.Edited) { return; }

                parentConnection.AddChild(connection);

                RefreshTree();
            }
            finally
            {
                addConnection.Destroy();
            }
        }

        private void EditConnection(Connection connection)
        {
            if (connection == null) { return; }

            // Edits go to a clone, so cancelling the editor leaves the listed child untouched.
            var clone = connection.Clone( true, true);

            if (ActionService.EditConnection(clone, editMode: ConnectionEditMode.Full) != System.Windows.Forms.DialogResult.OK) { return; }

            // Both objects are serialized and compared as strings; when nothing changed, the
            // original stays in place and the tree is just rebuilt.
            string oldconnection = SerializationManager.SaveObjectToString(connection);
            string newconnection = SerializationManager.SaveObjectToString(clone);

            if (oldconnection != newconnection)
            {
                // The swap goes through this.connection, while OnRemove goes through the selected
                // child's Parent.
                this.connection.RemoveChild(connection);
                this.connection.AddChild(clone);
            }

            RefreshTree();
        }

        private void OnAdd(object sender, EventArgs args) => AddConnection(connection);

        private void OnRemove(object sender, EventArgs args)
        {
            if (CurrentConnection == null) { return; }

            // The question names the selected child; anything other than Yes aborts the removal.
            if (UIService.ShowYesNoQuestionMessage(string.Format(MsgResources.DoYouReallyWantToDeleteTheSessionX, CurrentConnection.Name)) != System.Windows.Forms.DialogResult.Yes) { return; }

            CurrentConnection.Parent.RemoveChild(CurrentConnection);

            RefreshTree();
        }

        private void OnEdit(object sender, EventArgs args) => EditConnection(CurrentConnection);

        private void OnConnectionActivated(object sender, RowActivatedArgs args) => EditConnection(CurrentConnection);

        /// <summary>
        /// Edit and Remove are enabled only while a row is selected.
        /// </summary>
        private void OnConnectionChange(object sender, EventArgs args) => butEdit.Sensitive = butRemove.Sensitive = CurrentConnection != null;
    }
}
