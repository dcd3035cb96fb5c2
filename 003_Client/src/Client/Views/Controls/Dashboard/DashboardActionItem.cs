/*
 * Wraps a GtkBuilder-loaded layout as a flow box child that shows one dashboard action. The
 * private constructor adopts the builder's MainWidget, Autoconnect fills the three widget fields,
 * and the button is then handed to an ActionButton. The title, image and state are write-only
 * setters that push straight into those widgets or into the ActionButton.
 */
using Client.Helpers;
using Gdk;
using Gtk;

namespace Client.Views.Controls.Dashboard
{
    public class DashboardActionItem : FlowBoxChild
    {
#pragma warning disable CS0649
        [Builder.Object] private readonly Button button;
        [Builder.Object] private readonly Image imgConnection;
        [Builder.Object] private readonly Label lblTitle;
#pragma warning restore CS0649

        private readonly ActionButton actionButton;

        public DashboardActionItem()
            : this(BuilderHelper.CreateBuilder("Views.Controls.Dashboard.DashboardActionItem"))
        {
        }

        private DashboardActionItem(Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            // Must come after Autoconnect, because button is null until then.
            actionButton = new ActionButton(button, true);
        }

        public ActionButton ActionButton => actionButton;

        public ActionState ActionState
        {
            set => actionButton.ActionState = value;
        }

        public global::Gdk.Pixbuf Image
        {
            set => imgConnection.Pixbuf = value;
        }

        public string Title
        {
            set => lblTitle.Text = value;
        }
    }
}
