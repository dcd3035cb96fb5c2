/*
 * A modal dialog that lets the user pick one connection from a tree. The constructor binds the
 * builder widgets, then wraps the raw tree widget in a ConnectionTreeView whose callbacks keep the
 * OK button's sensitivity in step with the selection and send double-clicks through the OK button.
 * Callers fill the tree with LoadConnectionList and afterwards read SelectedConnection, while the
 * search, expand and collapse handlers all act on that same view.
 */
using System;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using Client.Helpers;
using Client.Views.Controls;
using Gdk;
using GLib;
using Gtk;

namespace Client.Windows.Select
{
	public class SelectEntryWindow : BaseModalDialog
	{
        [Builder.Object] private readonly Image imgHeader;
		[Builder.Object] private readonly Label lblTitle;
        [Builder.Object] private readonly SearchEntry txtSearch;
		[Builder.Object] private readonly TreeModelFilter filterEntries;
		[Builder.Object] private readonly TreeStore storeEntries;
		[Builder.Object] private readonly Button butOk;

        readonly ConnectionTreeView treeView;

        public SelectEntryWindow() : this(BuilderHelper.CreateBuilder("Windows.Select.SelectEntryWindow")) { }

        private SelectEntryWindow(Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
			BuilderHelper.Translate(this);
            this.txtSearch.PlaceholderText = UIResources.mnuSearch;

            this.treeView = new ConnectionTreeView(builder.GetRawObject("treeEntries"))
            {
                OnSelectionChange = delegate(IConnectionSource source)
                {
                    // OK is enabled only when the selected source has at least one current
                    // connection; IsNullOrEmpty covers both a null and an empty collection.
                    ThreadManager.Invoke(delegate { this.butOk.Sensitive = source.CurrentConnections.IsNullOrEmpty() == false; });
                },
                OnDoubleClick = delegate(IConnectionSource source)
                {
                    // A double-click confirms only when OK is already enabled, so it never skips
                    // the selection rule above.
                    if (this.butOk.Sensitive)
                        this.butOk.Click();
                },
                UseOptionFilter = false
            };
		}

        public string HeaderTitle
		{
			set
			{
				this.lblTitle.Text = value;
			}
		}

        public Pixbuf HeaderImage
		{
			set
			{
				this.imgHeader.Pixbuf = value;
			}
		}

        public Connection SelectedConnection
        {
            get
            {
                return this.treeView.CurrentConnection;
            }
        }

        public void LoadConnectionList(Connection[] connections)
        {
            this.treeView.LoadConnectionList(connections, false);
            // Every node is expanded after loading so no entry stays hidden inside a collapsed
            // group.
            this.treeView.ExpandAll();
        }

		private void OnCollapseAll(object sender, EventArgs args)
		{
			this.treeView.CollapseAll();
		}

		private void OnExpandAll(object sender, EventArgs args)
		{
			this.treeView.ExpandAll();
		}

		private void OnSearchChange(object sender, EventArgs args)
		{
			// The search text is stored as the view's custom filter before ApplyFilter runs with
			// the same text.
			this.treeView.CustomFilterString = this.txtSearch.Text;
			this.treeView.ApplyFilter(this.txtSearch.Text);
		}
	}
}
