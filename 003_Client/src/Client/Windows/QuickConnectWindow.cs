/*
 * Shows a modal quick-connect dialog in which the user types a host, an optional username and
 * password, picks a connection type from a popover, and connects without a saved entry. The
 * constructor fills the popover with the built-in types and the session templates, then restores
 * the type last stored in the options. Choosing a type writes its tag back to
 * OptionManager.Options.QuickConnectType, and OnConnect reads that value later. OK responds Accept
 * only when QuickConnectManager reports success, so the caller can tell a failed attempt from a
 * cancel.
 */
using Client.Helpers;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Kernel;
using TemplateService = Daldevel.RemoteDesktopManager.Kernel.TemplateService;
using ImageService = Daldevel.RemoteDesktopManager.Kernel.ImageService;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using Gdk;
using Gtk;
using System;
using System.Linq;
using IImage = Daldevel.Drawing.Image;
using ConnectionDefinitionService = Daldevel.RemoteDesktopManager.Kernel.ConnectionDefinitionService;

namespace Client.Windows
{
    public class QuickConnectWindow : BaseModalDialog
    {
        [Builder.Object] private readonly ComboBox cbHosts;
        [Builder.Object] private readonly Box boxMenuItems;
        [Builder.Object] private readonly Button butOk;
        [Builder.Object] private readonly Button butType;
        [Builder.Object] private readonly Entry txtHost;
        [Builder.Object] private readonly Entry txtUsername;
        [Builder.Object] private readonly Entry txtPassword;
        [Builder.Object] private readonly Image imgType;
        [Builder.Object] private readonly Popover popoverType;

        /// <summary>
        /// Menu item whose icon is shown in imgType. It stays null until the saved type matches an
        /// item or the user picks one.
        /// </summary>
        private QuickConnectMenuItem currentItem;

        public QuickConnectWindow() : this(BuilderHelper.CreateBuilder("Windows.QuickConnectWindow"))
        {
        }

        /// <summary>
        /// Autoconnect runs first so that the Builder.Object fields and the signal handlers are
        /// bound before any of them is used below.
        /// </summary>
        private QuickConnectWindow(Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            new PasswordVisibilityButton(builder.GetRawObject("butPassword"), txtPassword.Handle);

            InitializeConnectTypes();

            // Fills the host combo from the stored quick-connect history, with one row for each
            // entry's ToString().
            OptionManager.Options.QuickConnect.ForEach(i => ((ListStore)cbHosts.Model).AppendValues(i.ToString()));
        }

        /// <summary>
        /// Empties the stored history and saves it. The combo is left with a single blank row
        /// rather than with no rows.
        /// </summary>
        private void OnButClearHistory(object sender, EventArgs args)
        {
            OptionManager.Options.QuickConnect.Clear();
            OptionManager.SaveOptions(false);
            txtHost.Text = string.Empty;
            ((ListStore)cbHosts.Model).Clear();
            ((ListStore)cbHosts.Model).AppendValues(string.Empty);
        }

        private void OnButType(object sender, EventArgs args)
        {
            popoverType.Popup();
        }

        /// <summary>
        /// Handles the Command event of every type item. It closes the popover, shows the chosen
        /// icon and persists the item's Tag, so both the next OnConnect and the next opening of the
        /// dialog use that type.
        /// </summary>
        private void OnItemSelected(object sender, EventArgs args)
        {
            popoverType.Hide();
            if (sender is QuickConnectMenuItem item)
            {
                imgType.Pixbuf =  (Pixbuf)item.Image;
                currentItem = item;
            }

            OptionManager.Options.QuickConnectType = currentItem.Tag;
            OptionManager.SaveOptions(false);
        }

        /// <summary>
        /// Responds Accept when the connection was started, and Reject when the host was empty or
        /// QuickConnect returned false. Cancel comes only from OnCancel.
        /// </summary>
        private void OnOk(object sender, EventArgs args)
        {
            Respond(OnConnect() ? ResponseType.Accept : ResponseType.Reject);
        }

        private void OnCancel(object sender, EventArgs args)
        {
            Respond(ResponseType.Cancel);
        }

        private void OnBrowseHosts(object sender, EventArgs args)
        {
            // When SelectHost returns null because nothing was picked, the host already typed is
            // kept.
            txtHost.Text = UIManager.SelectHost(null) ?? txtHost.Text;
        }

        /// <summary>
        /// Returns false without trying to connect when the host field is empty.
        /// </summary>
        private bool OnConnect()
        {
            var hostame = txtHost.Text;
            var username = txtUsername.Text;
            var password = txtPassword.Text;

            if (string.IsNullOrEmpty(hostame))
            {
                return false;
            }

            // The type comes from the options value, which OnItemSelected sets or startup
            // restores, not from currentItem. The mode is Embedded or External depending on
            // DefaultOpenEmbedded.
            var result = QuickConnectManager.QuickConnect(new QuickConnectParameter
            {
                HostName = hostame,
                UserName = username,
                Password = password.ToSecureString(),
                QuickConnectType = OptionManager.Options.QuickConnectType,
                ConnectionMode = OptionManager.Options.DefaultOpenEmbedded ? OpenConnectionMode.Embedded : OpenConnectionMode.External
            });

            if (!result)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds the type popover. It first adds six fixed types whose Tag is a short string such
        /// as "RDP" or "VNC". It then adds one item for each session-type template, whose Tag is
        /// the template ID as a string. Because QuickConnectType holds whichever Tag was last
        /// picked, it can name either kind.
        /// </summary>
        private void InitializeConnectTypes()
        {
            var rdp = new QuickConnectMenuItem { Image = ImageResources.SessionRDPSmall, Name = "RDP", Text = BusinessResources.ConnectionType_RDPConfigured, Tag = "RDP" };
            rdp.Command += OnItemSelected;

            boxMenuItems.PackStart(rdp, true, false, 0);

            var wayk = new QuickConnectMenuItem
                {Image = ImageResources.SessionWaykSmall, Name = "Wayk", Text = BusinessResources.ConnectionType_Wayk, Tag = "Wayk" };
            wayk.Command += OnItemSelected;

            boxMenuItems.PackStart(wayk, true, false, 0);

            var ssh = new QuickConnectMenuItem
                {Image = ImageResources.SessionSshShellSmall, Name = "SSH", Text = BusinessResources.ConnectionType_SSHShell, Tag = "SSH" };
            ssh.Command += OnItemSelected;

            boxMenuItems.PackStart(ssh, true, false, 0);

            var web = new QuickConnectMenuItem
                 {Image = ImageResources.SessionWebBrowserSmall, Name = "WEB", Text = BusinessResources.ConnectionType_WebBrowser, Tag = "WEB" };
            web.Command += OnItemSelected;

            boxMenuItems.PackStart(web, true, false, 0);

            var ard = new QuickConnectMenuItem
            {Image = ImageResources.SessionAppleRemoteDesktopSmall, Name = "ARD", Text = BusinessResources.ConnectionType_AppleRemoteDesktop, Tag = "ARD" };
            ard.Command += OnItemSelected;

            boxMenuItems.PackStart(ard, true, false, 0);

            var vnc = new QuickConnectMenuItem
            {Image = ImageResources.SessionVNCSmall, Name = "VNC", Text = BusinessResources.ConnectionType_VNC, Tag = "VNC"};
            vnc.Command += OnItemSelected;

            boxMenuItems.PackStart(vnc, true, false, 0);

            var templates =
                TemplateService.Templates.Where(
                    template => ConnectionDefinitionService.IsSessionType(template, false)).ToArray();

            // The separator is added only when at least one template item follows it.
            if (templates.Length > 0)
            {
                boxMenuItems.PackStart(new HSeparator(), true, false, 0);
            }

            foreach (var template in templates)
            {
                var item = new QuickConnectMenuItem
                {
                    Name = template.ID.ToString(),
                    Tag = template.ID.ToString(),
                    Image = (IImage)ImageService.GetSmallImage(template).ToPixbuf(),
                    Text = TemplateManager.GetTemplateName(template)
                };
                item.Command += OnItemSelected;
                boxMenuItems.PackStart(item, true, false, 0);
            }

            // Widgets packed into an already built container are hidden until shown, so ShowAll
            // makes the new items and the separator appear.
            boxMenuItems.ShowAll();

            // Restores the saved type by comparing its string with each item's Tag. The type test
            // skips the separator. When nothing matches, currentItem stays null and imgType is
            // left unchanged.
            currentItem = (QuickConnectMenuItem)boxMenuItems.Children.FirstOrDefault(widget =>
                widget is QuickConnectMenuItem item &&
                OptionManager.Options.QuickConnectType == item.Tag);

            if (currentItem != null)
            {
                imgType.Pixbuf = (Pixbuf)currentItem.Image;
            }
        }
    }
}
