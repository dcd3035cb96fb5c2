/*
 * Modal dialog that asks for a template name. The caller runs it and reads Value once the response
 * is Ok; Cancel sends Cancel.
 */
using System;
using Gtk;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Managers;

namespace Client.Windows.PasswordGenerator
{
    public class PasswordGeneratorSaveTemplateWindow : BaseModalDialog
    {
        [Builder.Object]
        private readonly Image imgTemplate;
        [Builder.Object]
        private readonly Entry txtName;

        public PasswordGeneratorSaveTemplateWindow() : this(BuilderHelper.CreateBuilder("Windows.PasswordGenerator.PasswordGeneratorSaveTemplateWindow"))
        {
        }

        private PasswordGeneratorSaveTemplateWindow(Builder builder) : base(builder.GetObject(nameof(PasswordGeneratorSaveTemplateWindow)).Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            imgTemplate.Pixbuf = (Gdk.Pixbuf)ImageResources.ApplicationSmall;
        }

        /// <summary>
        /// Read straight from the entry, so it reflects the text at the moment of reading and is
        /// not trimmed or checked here.
        /// </summary>
        public string Value => txtName.Text;

        private void OnCancel(object sender, EventArgs args)
        {
            Respond(ResponseType.Cancel);
            Hide();
        }

        private void OnOk(object sender, EventArgs args)
        {
            Respond(ResponseType.Ok);
            Hide();
        }
    }
}
