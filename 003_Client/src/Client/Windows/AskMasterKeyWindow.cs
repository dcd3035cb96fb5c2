/*
 * Modal prompt that collects a master key: the OK handler copies the entry text into MasterKey
 * before responding Ok, so a caller reads MasterKey once Run returns.
 */
using System;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager.Managers;
using Client.Helpers;
using Gdk;
using Gtk;

namespace Client.Windows
{
    public class AskMasterKeyWindow : BaseModalDialog
    {

        #region Private

        [Builder.Object] private readonly Image imgDatasourceLock;
        [Builder.Object] private readonly Entry txtMasterKey;
        #endregion

        #region Constructor

        public AskMasterKeyWindow()
            : this(BuilderHelper.CreateBuilder("Windows." + nameof(AskMasterKeyWindow)))
        {
            // The image field is filled only by Autoconnect in the private constructor, which has
            // already finished when this body runs.
            imgDatasourceLock.Pixbuf = ImageResources.RibbonLockLarge;
        }

        private AskMasterKeyWindow(Builder builder) : base(builder.GetObject("AskMasterKeyWindow").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
        }

        #endregion

        #region Properties
        public string MasterKey { get; set; }

        #endregion

        #region Events

        private void OnCancel(object sender, EventArgs args)
        {
            Respond(ResponseType.Cancel);
            // Hiding raises the base class Hidden handler, which unregisters this dialog as the
            // current modal window.
            Hide();
        }

        private void OnBtnOkClicked(object sender, EventArgs args)
        {
            this.MasterKey = this.txtMasterKey.Text;
            Respond(ResponseType.Ok);
        }

        #endregion

     
    }
}
