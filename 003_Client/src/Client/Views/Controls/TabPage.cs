/*
 * Tab content that hosts one embedded connection view and answers the form and container
 * interfaces by forwarding to that view; MDI operations it does not support throw
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;
using Client.Helpers;

namespace Client.Views.Controls
{
	public class TabPage : Box, IFormConnectionContainer, IForm, IEmbeddedConnectionConnected
	{
		public IForm ActiveMdiChild { get; }

		public bool CanClose
		{
			get
			{
				return this.EmbeddedView.CanClose;
			}
		}

		public IEmbeddedView EmbeddedView { get; }

		public Connection Connection
		{
			get
			{
				return EmbeddedView.Connection;
			}
		}

		public bool HasEmbeddedView
		{
			get
			{
				return this.EmbeddedView != null;
			}
		}

        public int TabPageIndex { get; }

		public bool IsConnected { get; set; }

		public OpenConnectionMode OpenConnectionMode { get; set; }

		public bool IsMinimised
		{
			get
			{
				throw new NotSupportedException();
			}
		}

		public IEnumerable<IForm> MdiChildren { get; }

		public DateTime StartTime { get; }

		public string Title
		{
			get
			{
				// A null or empty TabTitle falls back to the connection name.
				if (string.IsNullOrEmpty(EmbeddedView.Connection.TabTitle))
					return EmbeddedView.Connection.Name;
				else
					return EmbeddedView.Connection.TabTitle;
			}
		}

		public TabPage(IEmbeddedView view) : base(Orientation.Horizontal, 0)
		{
			this.EmbeddedView = view;
			this.StartTime = DateTime.Now;

            // The view must also be an EventBox; any other view type makes this cast throw
            // InvalidCastException.
            var eventBox = (EventBox)view;

            // Packed to expand and fill the whole page.
            base.PackStart(eventBox, true, true, 0);
		}

		public void ActivateMdiChild(IForm form)
        {
            throw new NotSupportedException();
        }
	}
}
