/*
 * A modal dialog that asks for a name, with a caller-supplied title and image; both OK and Cancel
 * respond and then hide the dialog, and the caller reads ChosenName afterwards.
 */
using Gdk;
using Gtk;

using Client.Helpers;

namespace Client.Windows
{
    public class NewNameWindow : BaseModalDialog
    {
        #region BuilderControls

        [Builder.Object] private readonly Image imgTitle;
        [Builder.Object] private readonly Label lblTitle;

        [Builder.Object] private readonly Label lblName;
        [Builder.Object] private readonly Entry txtName;

        #endregion

        public string ChosenName => txtName.Text;

        public NewNameWindow(string title, Pixbuf titleImage)
            : this(title, titleImage, BuilderHelper.CreateBuilder("Windows.NewNameWindow"))
        {
        }

        /// <summary>
        /// This window is loaded from the object named NewNameWindow, not MainWidget.
        /// </summary>
        private NewNameWindow(string title, Pixbuf titleImage, Builder builder)
            : base(builder.GetObject("NewNameWindow").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            imgTitle.Pixbuf = titleImage;
            lblTitle.Text = title;
        }

        /// <summary>
        /// A null or empty name leaves the label text from the builder file unchanged.
        /// </summary>
        public void SetLabel(string name)
        {
            if (!string.IsNullOrEmpty(name))
            {
                lblName.Text = name;
            }
        }

        private void OnCancel(object sender, System.EventArgs args)
        {
            this.Respond(ResponseType.Cancel);
            this.Hide();
        }

        private void OnOk(object sender, System.EventArgs args)
        {
            this.Respond(ResponseType.Ok);
            this.Hide();
        }
    }
}
