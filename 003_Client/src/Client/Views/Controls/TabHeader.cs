/*
 * Tab label box laid out left to right: an optional image, a label that takes the spare space, and
 * an optional close button whose click calls the OnClose callback set by the owner.
 */
using System;
using Gtk;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Services;
using Action = System.Action;

namespace Client.Views.Controls
{
	public class TabHeader : Box
	{
        public TabHeader(string title, bool canClose = false) : base(Orientation.Horizontal, 0)
		{
			this.SetupHeader(title, null, canClose);
		}

        public TabHeader(string title, Daldevel.Drawing.Image image, bool canClose = false) : base(Orientation.Horizontal, 0)
        {
            this.SetupHeader(title, image, canClose);
        }

        /// <summary>
        /// Can only be set from outside; if it is left unset, clicking close does nothing.
        /// </summary>
        public Action OnClose { private get; set; }

        private void OnClose_Clicked(object sender, System.EventArgs args)
		{
			this.OnClose?.Invoke();
		}

        private void SetupHeader(string title, Daldevel.Drawing.Image image, bool canClose)
        {
			if (image != null)
			{
				var img = new Image(image.ToPixbuf());
				this.PackStart(img, false, false, 0);
			}

			var label = new Gtk.Label(title) { Margin = 5 };
			this.PackStart(label, true, true, 0);

			if (canClose)
			{
				// A flat button that does not take keyboard focus when clicked.
				var button = new Button() { Relief = ReliefStyle.None, FocusOnClick = false };
				var img = new Image(Stock.Close, IconSize.Menu );
				button.Add(img);
				button.Clicked += OnClose_Clicked;
				this.PackStart(button, false, false, 0);
			}

			this.ShowAll();
		}
	}
}
