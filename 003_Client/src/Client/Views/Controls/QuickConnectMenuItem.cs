/*
 * Clickable quick-connect item built from a UI definition: a button holding an image and a name
 * label, whose click handler re-raises the click as the Command event with this item as sender.
 */
using System;
using Gtk;
using Client.Helpers;
using Core.Graphics;
using Daldevel.RemoteDesktopManager.Services;

namespace Client.Views.Controls
{
    public class QuickConnectMenuItem : Gtk.Button
    {
        public event EventHandler Command;

        [Builder.Object]
        private readonly Gtk.Image imgItemImage;

        [Builder.Object]
        private readonly Gtk.Label lblItemName;

        public QuickConnectMenuItem() : this(BuilderHelper.CreateBuilder("Views.Controls.QuickConnectMenuItem"))
        {
        }

        private QuickConnectMenuItem(Builder builder) : base(builder.GetObject("MainView").Handle)
        {
            builder.Autoconnect(this);
        }

        public bool IsSelected { get; set; }

        /// <summary>
        /// Stored in the image widget as a Pixbuf; the setter converts with ToPixbuf and the getter
        /// casts the Pixbuf back.
        /// </summary>
        public Daldevel.Drawing.Image Image
        {
            get
            {
                return (Daldevel.Drawing.Image)this.imgItemImage.Pixbuf;
            }

            set
            {
                this.imgItemImage.Pixbuf = value.ToPixbuf();
            }
        }

        public string Tag { get; set; }

        public string Text
        {
            get
            {
                return lblItemName.Text;
            }
            set
            {
                lblItemName.Text = value;
            }
        }

        /// <summary>
        /// Reached through Autoconnect; it does nothing when no one has subscribed to Command.
        /// </summary>
        private void OnClick(object sender, EventArgs args)
        {
            this.Command?.Invoke(this, args);
        }
    }
}
