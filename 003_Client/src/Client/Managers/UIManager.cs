/*
 * Makes each dialog, message box, file panel and wait window transient for the topmost live
 * registered modal window, or for the main form when none is live. Most methods build a window,
 * run it modally, turn its response into a plain result and destroy it in a finally block.
 * RunMessageDialog pushes each message box on the modal stack while it runs, so windows opened
 * from inside it sit on top of it. The wait window and its pulse timer live in static fields from
 * ShowWaitProgress to HideWaitProgress.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using DialogResult = System.Windows.Forms.DialogResult;
using MessageBoxIcon = System.Windows.Forms.MessageBoxIcon;
using Client.Views.Login;
using Client.Windows;
using Client.Windows.PasswordGenerator;
using Client.Windows.Select;
using Core;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;
using DrawingImage = Daldevel.Drawing.Image;
using GtkWindow = Gtk.Window;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The client's window glue: the main form, the stack of modal windows (each dialog is made transient for the
    /// top one), message boxes, file panels and the small pick-something windows the views and core ask for.
    /// </summary>
    public class UIManager
    {
        /// <summary>
        /// Registered modal windows, topmost last pushed; guarded by locking the stack itself.
        /// </summary>
        private static readonly Stack<GtkWindow> modalWindows = new Stack<GtkWindow>();
        private static ViewMode viewMode = ViewMode.Vault;
        private static GtkWindow waitWindow;
        /// <summary>
        /// GLib source id of the wait bar's pulse timer; 0 means no timer is running.
        /// </summary>
        private static uint waitPulseSource;

        /// <summary>
        /// Protected so the per-namespace UIManager classes can derive from it.
        /// </summary>
        protected UIManager()
        {
        }

        static UIManager()
        {
            // RegistrationManager shows its windows through the client's registration dialogs.
            if (ServiceContainer.TryResolve<IRegistrationDialogs>() == null)
            {
                // Registers the client's dialogs only when none are registered yet, so an earlier
                // registration is kept.
                ServiceContainer.Register(typeof(IRegistrationDialogs), new RegistrationDialogs());
            }
        }

        public static ILinuxMainForm FrmMain { get; set; }

        /// <summary>What the navigation pane shows; setting it makes the main form show (and load) that view, also when
        /// it is the current one: the main window sets it at start to load the vault; the navigation buttons check the
        /// current mode themselves.</summary>
        public static ViewMode ViewMode
        {
            get => viewMode;
            set
            {
                viewMode = value;
                FrmMain?.RefreshView(false);
            }
        }

        /// <summary>A free local TCP port other than the given one; -1 when none could be had.</summary>
        public static int GeneratePort(int port)
        {
            // Up to ten tries; a try that lands on the excluded port is repeated.
            // GeneratePort(3389) returns the first port the OS picks that is not 3389, or -1 after
            // ten misses.
            for (int attempt = 0; attempt < 10; attempt++)
            {
                var listener = new TcpListener(IPAddress.Loopback, 0);
                try
                {
                    listener.Start();
                    // Port 0 lets the OS choose a free loopback port, which is read back from the
                    // bound endpoint.
                    int candidate = ((IPEndPoint)listener.LocalEndpoint).Port;
                    if (candidate != port)
                    {
                        return candidate;
                    }
                }
                catch (SocketException)
                {
                    // A socket error gives up at once instead of trying again.
                    return -1;
                }
                finally
                {
                    // Stopped on every path, so the returned port is released rather than held
                    // when the caller gets it.
                    listener.Stop();
                }
            }

            return -1;
        }

        /// <summary>The window new dialogs belong to: the top modal window, else the main window.</summary>
        public static GtkWindow GetCurrentModalWindow()
        {
            lock (modalWindows)
            {
                // A window destroyed without being unregistered has a zero handle; such windows
                // are dropped from the top so dialogs are not parented to them. Only the top is
                // checked, so one lower down stays until it surfaces.
                while (modalWindows.Count > 0 && modalWindows.Peek().Handle == IntPtr.Zero)
                {
                    modalWindows.Pop();
                }

                if (modalWindows.Count > 0)
                {
                    return modalWindows.Peek();
                }
            }

            // Read outside the lock; null when the main form is unset or is not a GTK window, and
            // dialogs are then made without a parent.
            return FrmMain as GtkWindow;
        }

        public static void HideWaitProgress()
        {
            // The timer is removed before the window is destroyed, so the callback cannot pulse a
            // destroyed bar.
            if (waitPulseSource != 0)
            {
                GLib.Source.Remove(waitPulseSource);
                waitPulseSource = 0;
            }

            // With no wait window shown, nothing is destroyed.
            waitWindow?.Destroy();
            waitWindow = null;
        }

        public static void MinimizeApplication()
        {
            (FrmMain as GtkWindow)?.Iconify();

            // Locking follows the iconify only when the AutoLockOnMinimize option is set.
            if (OptionManager.Options.AutoLockOnMinimize)
                LockService.Lock(false, true);
        }

        public static void RefreshView()
        {
            FrmMain?.RefreshView(false);
        }

        public static void RegisterModalWindow(GtkWindow window)
        {
            if (window == null)
            {
                return;
            }

            lock (modalWindows)
            {
                // UnregisterModalWindow pops whatever window is on top, so register and unregister
                // calls must nest.
                modalWindows.Push(window);
            }
        }

        /// <summary>Lets the user pick a computer of the network; the host name, or null when cancelled.</summary>
        public static string SelectHost(string host = null)
        {
            var window = new SelectComputerWindow();
            try
            {
                // Only Accept gives the host; any other response, closing included, gives null.
                return window.Run() == (int)ResponseType.Accept ? window.SelectedHost : null;
            }
            finally
            {
                window.Destroy();
            }
        }

        public static void ShowAbout()
        {
            var window = new AboutWindow();
            window.Run();
            window.Destroy();
        }

        /// <summary>Asks to confirm an action; true when the user says yes.</summary>
        public static bool ShowConfirmationMessage(string message, bool defaultYes, MessageBoxIcon icon)
        {
            // The message is passed as the argument of "{0}" with markup off, so braces or markup
            // characters in it show as plain text.
            using (var dialog = new MessageDialog(GetCurrentModalWindow(), DialogFlags.Modal | DialogFlags.DestroyWithParent, ToMessageType(icon), ButtonsType.YesNo, false, "{0}", message ?? string.Empty))
            {
                // Sets which of Yes or No the Enter key picks.
                dialog.DefaultResponse = defaultYes ? ResponseType.Yes : ResponseType.No;
                return RunMessageDialog(dialog) == ResponseType.Yes;
            }
        }

        /// <summary>Shows the state of the data source's offline cache (its file and size) and offers to clear it.</summary>
        public static void ShowDiagnoseMCDFOfflineCache(BaseConnectionDataSource dataSource)
        {
            ShowDiagnoseOfflineCache(dataSource);
        }

        /// <summary>Shows the state of the data source's offline cache (its file and size) and offers to clear it.</summary>
        public static void ShowDiagnoseSQLiteOfflineCache(BaseConnectionDataSource dataSource, bool cache)
        {
            ShowDiagnoseOfflineCache(dataSource);
        }

        public static void ShowErrorMessage(string message, string caption = null, Exception exception = null)
        {
            if (exception != null)
            {
                // The exception only goes to the log; the user sees the message alone.
                LogManager.LogSilentError(exception);
            }

            // A null or empty caption keeps the dialog's default title.
            ShowMessageBox(MessageType.Error, caption, message);
        }

        public static void ShowFeatureNotSupported(string message)
        {
            ShowMessageBox(MessageType.Info, null, message);
        }

        /// <summary>Lets the user pick a keyboard layout; true with its ID (empty for the default) unless cancelled.</summary>
        public static bool ShowKeyboardSelector(out string keyboardLayout)
        {
            keyboardLayout = string.Empty;
            var window = new KeyboardSelectionWindow(RDPService.GetKeyboardLayoutDataTable());
            try
            {
                // Ok returns the chosen layout. None also returns true, with the empty ID that
                // stands for the default. Any other response is a cancel.
                switch ((ResponseType)window.Run())
                {
                    case ResponseType.Ok:
                        // The first item of the selected Keyboard value is taken as the layout ID;
                        // a null selection or a non-string item gives empty.
                        keyboardLayout = window.Keyboard?[0] as string ?? string.Empty;
                        return true;
                    case ResponseType.None:
                        return true;
                    default:
                        return false;
                }
            }
            finally
            {
                window.Destroy();
            }
        }

        public static void ShowLogFile(string text, string fileName = null, bool scrollToEnd = true, bool canClear = false)
        {
            // Null text or file name is shown as empty.
            var window = new ViewLogWindow(text ?? string.Empty, fileName ?? string.Empty, scrollToEnd, canClear);
            window.Run();
            window.Destroy();
        }

        /// <summary>Asks for a password; empty when cancelled.</summary>
        public static string ShowLoginPassword(string title)
        {
            var window = new LoginPasswordView(title, null);
            try
            {
                // Any non-Ok answer gives empty, so an empty password cannot be told from a
                // cancel.
                return window.Run() == (int)ResponseType.Ok ? window.Password : string.Empty;
            }
            finally
            {
                window.Destroy();
            }
        }

        /// <summary>Asks for a user name and password; both empty when cancelled.</summary>
        public static Tuple<string, string> ShowLoginUsernamePassword(string title)
        {
            var window = new LoginUsernamePasswordView(title, null);
            try
            {
                // Both values come back only on Ok; any other answer gives two empty strings.
                return window.Run() == (int)ResponseType.Ok
                    ? Tuple.Create(window.Username, window.Password)
                    : Tuple.Create(string.Empty, string.Empty);
            }
            finally
            {
                window.Destroy();
            }
        }

        public static void ShowMessage(string message)
        {
            ShowMessageBox(MessageType.Info, null, message);
        }

        /// <summary>Shows an open panel for files of the given extensions (in the folder given, if any) and hands the chosen paths to the callback (nothing when cancelled).</summary>
        public static void ShowOpenPanel(string[] extensions, bool multiple, Action<string[]> callback, string initialDirectory = null)
        {
            // The panel is made transient for the top modal window but is not itself pushed on the
            // modal stack.
            using (var dialog = new FileChooserDialog(string.Empty, GetCurrentModalWindow(), FileChooserAction.Open, UIResources.lblCancel, ResponseType.Cancel, UIResources.lblOpen, ResponseType.Accept))
            {
                dialog.SelectMultiple = multiple;
                // A missing folder is ignored, leaving GTK's default folder.
                if (!string.IsNullOrEmpty(initialDirectory) && Directory.Exists(initialDirectory))
                {
                    dialog.SetCurrentFolder(initialDirectory);
                }

                AddFilter(dialog, extensions);
                // The chosen paths are read before Destroy, while the dialog still holds them.
                string[] files = dialog.Run() == (int)ResponseType.Accept ? dialog.Filenames : null;
                dialog.Destroy();
                // The callback runs after the panel is gone, so windows it opens do not sit under
                // the panel; it is not called on a cancel or an empty pick.
                if (files != null && files.Length > 0)
                {
                    callback?.Invoke(files);
                }
            }
        }

        /// <summary>Shows the password generator; the generated password when the user picks one, else empty.</summary>
        public static string ShowPasswordGenerator(bool passwordOnly = true, PasswordComplexity complexity = null, bool checkForProfile = false)
        {
            if (complexity == null && checkForProfile)
            {
                // A null complexity falls back to the default profile only when checkForProfile is
                // set; otherwise the window gets null.
                complexity = PasswordComplexityManager.GetDefaultPasswordComplexity();
            }

            var window = new PasswordGeneratorWindow(passwordOnly, complexity);
            try
            {
                return window.Run() == (int)ResponseType.Accept ? window.SelectedPassword ?? string.Empty : string.Empty;
            }
            finally
            {
                window.Destroy();
            }
        }

        /// <summary>Shows a save panel for a file of the given extensions and hands the chosen path to the callback (nothing when cancelled).</summary>
        public static void ShowSavePanel(string[] extensions, string fileName, Action<string> callback)
        {
            using (var dialog = new FileChooserDialog(string.Empty, GetCurrentModalWindow(), FileChooserAction.Save, UIResources.lblCancel, ResponseType.Cancel, UIResources.lblSave, ResponseType.Accept))
            {
                // GTK asks before an existing file is replaced.
                dialog.DoOverwriteConfirmation = true;
                AddFilter(dialog, extensions);
                if (!string.IsNullOrEmpty(fileName))
                {
                    // Only the name part of the suggestion is kept; its folder is not applied.
                    dialog.CurrentName = Path.GetFileName(fileName);
                }

                string file = dialog.Run() == (int)ResponseType.Accept ? dialog.Filename : null;
                dialog.Destroy();
                if (!string.IsNullOrEmpty(file))
                {
                    // A name with no extension gets the first given one, so "backup" with { "rdm",
                    // "xml" } becomes "backup.rdm". A name with any extension, even one not in the
                    // list, is kept as it is.
                    if (extensions != null && extensions.Length > 0 && string.IsNullOrEmpty(Path.GetExtension(file)))
                    {
                        file += "." + extensions[0];
                    }

                    callback?.Invoke(file);
                }
            }
        }

        /// <summary>Lets the user pick one of the entries; null when cancelled.</summary>
        public static Connection ShowSelectEntry(Connection[] connections, string title, DrawingImage image)
        {
            var window = new SelectEntryWindow { HeaderTitle = title };
            try
            {
                if (image != null)
                {
                    window.HeaderImage = image;
                }

                // A null list shows an empty list.
                window.LoadConnectionList(connections ?? new Connection[0]);
                return window.Run() == (int)ResponseType.Ok ? window.SelectedConnection : null;
            }
            finally
            {
                window.Destroy();
            }
        }

        public static void ShowValidationMessage(string message)
        {
            ShowMessageBox(MessageType.Warning, null, message);
        }

        /// <summary>Shows a small window with a moving bar until HideWaitProgress.</summary>
        public static void ShowWaitProgress(string message)
        {
            // Any earlier wait window and its timer are removed first, so at most one of each
            // exists.
            HideWaitProgress();

            var progress = new ProgressBar();
            var box = new VBox(false, 6) { BorderWidth = 12 };
            box.PackStart(new Label(message ?? string.Empty), false, false, 0);
            box.PackStart(progress, false, false, 0);

            // Undecorated, modal and centred on the top modal window. It is not pushed on the
            // modal stack, so dialogs opened meanwhile attach to the window below it.
            waitWindow = new GtkWindow(WindowType.Toplevel)
            {
                Decorated = false,
                Modal = true,
                TransientFor = GetCurrentModalWindow(),
                WindowPosition = WindowPosition.CenterOnParent,
            };
            waitWindow.Add(box);
            waitWindow.ShowAll();
            // Pulses every 100 ms; returning true keeps the timer alive until HideWaitProgress
            // removes it.
            waitPulseSource = GLib.Timeout.Add(100, () =>
            {
                progress.Pulse();
                return true;
            });
            // Runs pending events so the window is drawn before the caller goes on working on this
            // thread.
            ApplicationManager.DoEvents();
        }

        public static void ShowWarningMessage(string message)
        {
            ShowMessageBox(MessageType.Warning, null, message);
        }

        /// <summary>Asks a question with three answers, the buttons carrying the given texts (the usual ones when null).</summary>
        public static DialogResult ShowYesNoCancelMessage(DrawingImage image, string message, string yesText, string noText, string cancelText = null)
        {
            var dialog = new YesNoCancelMessageDialog(image, message, yesText, noText, cancelText, string.Empty);
            try
            {
                // Any answer other than Yes or No, closing the dialog included, gives Cancel.
                switch ((ResponseType)dialog.Run())
                {
                    case ResponseType.Yes:
                        return DialogResult.Yes;
                    case ResponseType.No:
                        return DialogResult.No;
                    default:
                        return DialogResult.Cancel;
                }
            }
            finally
            {
                dialog.Destroy();
            }
        }

        public static DialogResult ShowYesNoQuestionMessage(string message)
        {
            using (var dialog = new MessageDialog(GetCurrentModalWindow(), DialogFlags.Modal | DialogFlags.DestroyWithParent, MessageType.Question, ButtonsType.YesNo, false, "{0}", message ?? string.Empty))
            {
                // Anything but Yes, closing the box included, gives No.
                return RunMessageDialog(dialog) == ResponseType.Yes ? DialogResult.Yes : DialogResult.No;
            }
        }

        public static void UnregisterModalWindow()
        {
            lock (modalWindows)
            {
                // Popping an empty stack does nothing rather than throwing.
                if (modalWindows.Count > 0)
                {
                    modalWindows.Pop();
                }
            }
        }

        private static void AddFilter(FileChooserDialog dialog, string[] extensions)
        {
            if (extensions == null || extensions.Length == 0)
            {
                return;
            }

            // One filter covers all extensions, each in its given and upper case, so "rdm" matches
            // *.rdm and *.RDM but not mixed case such as *.Rdm.
            var filter = new FileFilter { Name = string.Join(", ", extensions.Select(e => "*." + e)) };
            foreach (string extension in extensions)
            {
                filter.AddPattern("*." + extension);
                filter.AddPattern("*." + extension.ToUpperInvariant());
            }

            dialog.AddFilter(filter);
        }

        private static void ShowDiagnoseOfflineCache(BaseConnectionDataSource dataSource)
        {
            if (dataSource == null)
            {
                return;
            }

            string fileName = OfflineManager.OfflineFileName(dataSource);
            // With no file name or no file on disk, the user is told that no cache exists and
            // nothing is offered.
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
            {
                ShowMessage(MsgResources.NoOfflineCacheFound);
                return;
            }

            // The size is divided by 1024 and shown without decimals, with group separators of the
            // current culture.
            string message = string.Format("{0}\n{1} ({2:N0} KB)\n\n{3}", dataSource.Name, fileName, OfflineManager.OfflineFileSize(dataSource) / 1024, MsgResources.DoYouWantToClearTheOfflineCache);
            if (ShowYesNoQuestionMessage(message) == DialogResult.Yes)
            {
                // The cache is cleared only on Yes.
                OfflineManager.ClearCache(dataSource);
            }
        }

        private static void ShowMessageBox(MessageType type, string caption, string message)
        {
            using (var dialog = new MessageDialog(GetCurrentModalWindow(), DialogFlags.Modal | DialogFlags.DestroyWithParent, type, ButtonsType.Ok, false, "{0}", message ?? string.Empty))
            {
                if (!string.IsNullOrEmpty(caption))
                {
                    dialog.Title = caption;
                }

                RunMessageDialog(dialog);
            }
        }

        private static ResponseType RunMessageDialog(MessageDialog dialog)
        {
            // Pushed while it runs so windows it opens are made transient for it; the pop and the
            // destroy in finally happen even if Run throws.
            RegisterModalWindow(dialog);
            try
            {
                return (ResponseType)dialog.Run();
            }
            finally
            {
                // Pops before destroying; when calls nest, the top of the stack is this dialog.
                UnregisterModalWindow();
                dialog.Destroy();
            }
        }

        /// <summary>
        /// Maps WinForms icons to GTK message types; any icon other than Error, Warning or
        /// Question, including Information and None, gives Info.
        /// </summary>
        internal static MessageType ToMessageType(MessageBoxIcon icon)
        {
            switch (icon)
            {
                case MessageBoxIcon.Error:
                    return MessageType.Error;
                case MessageBoxIcon.Warning:
                    return MessageType.Warning;
                case MessageBoxIcon.Question:
                    return MessageType.Question;
                default:
                    return MessageType.Info;
            }
        }
    }
}
