using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows.Forms;
using Client.Views.Controls;
using Client.Windows;
using Client.Windows.Select;
using Core;
using Core.Graphics;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;
using static Gdk.KeymapExtensions;
using UIManager = Daldevel.RemoteDesktopManager.Managers.UIManager;
using Action = System.Action;
using Application = Gtk.Application;
using ProgressBar = Gtk.ProgressBar;
using DialogResult = System.Windows.Forms.DialogResult;
using Button = Gtk.Button;
using Label = Gtk.Label;
using Orientation = Gtk.Orientation;

namespace Client
{
    // The GTK implementation of IUIService (registered at start-up): the core's messages, questions, prompts and
    // selection windows shown as GTK dialogs over the current window, on the GTK thread whatever thread asks.
    public partial class GtkUIService : IUIService
    {
        private uint pendingWaitSource;

        // The report viewer: a report that is run opens in a tab.
        public GtkUIService()
        {
            ReportDescriptor.Executed += (report, customize) => ActionManager.ShowReport(report);
        }

        public string ServiceName => nameof(GtkUIService);

        #region State of the user interface

        public bool AllPhasesInitialized => this.MainFormReady;

        /// <summary>
        /// This reads the keyboard's modifier state now, not that of any event being handled.
        /// </summary>
        public bool ControlPressed => (Gdk.Keymap.Default.ModifierState & (uint)Gdk.ModifierType.ControlMask) != 0;

        public ConnectionTreeView CurrentTreeView => UIManager.FrmMain?.TreeSource as ConnectionTreeView;

        public IMainForm FrmMain => UIManager.FrmMain;

        public bool IsShowGroupDetails => EmbeddedViewManager.IsGroupDashboardShown;

        public bool MainFormCreated => UIManager.FrmMain != null;

        public bool MainFormReady { get; set; }

        // Dark when the desktop asks for a dark theme (GTK's "prefer dark" setting or a theme named dark).
        public Theme Theme
        {
            get
            {
                // GTK settings are read on the GTK thread, so the property blocks a worker until
                // they are read.
                return OnGtkThread(() =>
                {
                    Settings settings = Settings.Default;
                    bool preferDark = settings?.ApplicationPreferDarkTheme ?? false;
                    string themeName = settings?.ThemeName ?? string.Empty;
                    // Without GTK settings the theme is Light. A theme name containing "dark" in
                    // any case counts as dark.
                    return preferDark || themeName.IndexOf("dark", StringComparison.OrdinalIgnoreCase) >= 0 ? Theme.Dark : Theme.Light;
                });
            }
        }

        public ViewMode ViewMode => UIManager.ViewMode;

        public void ExitApplication() => OnGtkThread(() => ActionManager.QuitApplication());

        public void Invoke(Action action) => OnGtkThread(() =>
        {
            // The caller waits until the action has finished. An exception comes back wrapped as
            // in OnGtkThread.
            action?.Invoke();
            return true;
        });

        public void LockUI() => OnGtkThread(() =>
        {
            UIManager.FrmMain?.Lock();
            return true;
        });

        /// <summary>
        /// Without a main form, nothing is unlocked.
        /// </summary>
        public void UnlockUI() => OnGtkThread(() => UIManager.FrmMain?.Unlock() ?? false);

        public void RefreshDataSources() => OnGtkThread(() =>
        {
            UIManager.FrmMain?.RefreshDataSources();
            return true;
        });

        public void RefreshView() => OnGtkThread(() =>
        {
            UIManager.RefreshView();
            return true;
        });

        // Waits without freezing the windows on the GTK thread; a plain wait elsewhere.
        public void Sleep(int milliseconds)
        {
            if (!ThreadManager.IsMainThread)
            {
                // A negative wait becomes zero here.
                Thread.Sleep(Math.Max(0, milliseconds));
                return;
            }

            // A negative or zero wait returns at once. Otherwise events are handled at least every
            // 20 ms: 50 ms, for example, is 20, 20 and 10.
            DateTime end = DateTime.UtcNow.AddMilliseconds(milliseconds);
            while (DateTime.UtcNow < end)
            {
                ApplicationManager.DoEvents();
                Thread.Sleep(Math.Min(20, Math.Max(0, (int)(end - DateTime.UtcNow).TotalMilliseconds)));
            }
        }

        // The navigation buttons depend on the data source (offline, personal vault): the main form shows them again.
        public void UpdateNavigationTabLocation() => OnGtkThread(() =>
        {
            UIManager.FrmMain?.SetControlStates();
            return true;
        });

        #endregion

        #region Messages and questions

        public void ShowAccessDenied(CanSaveResult canSave)
        {
            // Without a result, the general access-denied message is shown.
            this.ShowErrorMessage(canSave != null && canSave.IsDeniedInGroup ? MsgResources.ShowAccessDeniedInRoot : MsgResources.ShowAccessDenied, false);
        }

        public bool ShowConfirmationMessage(string message, bool defaultToNo, MessageBoxIcon icon)
        {
            // Only Yes returns true; closing the window returns false.
            return RunMessage(UIManager.ToMessageType(icon), ButtonsType.YesNo, null, message, defaultToNo ? ResponseType.No : ResponseType.Yes) == ResponseType.Yes;
        }

        public void ShowErrorDetailMessage(Exception exception)
        {
            // Without an exception, no window is shown.
            if (exception == null)
                return;

            OnGtkThread(() =>
            {
                RunDialog(new ErrorDetailWindow(exception));
                return true;
            });
        }

        public void ShowErrorMessage(string message, bool writeToLog)
        {
            if (writeToLog)
                LogManager.LogError(message);

            RunMessage(MessageType.Error, ButtonsType.Ok, null, message);
        }

        public void ShowErrorMessage(string message, string caption)
        {
            RunMessage(MessageType.Error, ButtonsType.Ok, caption, message);
        }

        public void ShowExpiredSubscriptionMessage()
        {
            RunMessage(MessageType.Warning, ButtonsType.Ok, null, MsgResources.YourSubscriptionHasExpired);
        }

        public void ShowFeatureNotSupported(string message)
        {
            RunMessage(MessageType.Info, ButtonsType.Ok, null, message);
        }

        public void ShowMessage(string message)
        {
            RunMessage(MessageType.Info, ButtonsType.Ok, null, message);
        }

        // A message with a button of its own next to OK (a help link, say).
        public void ShowMessageWithAction(string caption, string message, string actionText, EventHandler action)
        {
            // Positive response ids never clash with GTK's predefined responses, which are
            // negative.
            const int ActionResponse = 1;
            OnGtkThread(() =>
            {
                var dialog = new MessageDialog(UIManager.GetCurrentModalWindow(), DialogFlags.Modal | DialogFlags.DestroyWithParent, MessageType.Info, ButtonsType.Ok, false, "{0}", message ?? string.Empty);
                if (!string.IsNullOrEmpty(caption))
                    dialog.Title = caption;
                dialog.AddButton(actionText ?? string.Empty, ActionResponse);
                // The action runs only after the dialog is destroyed, still on the GTK thread.
                if (RunDialog(dialog) == ActionResponse)
                    action?.Invoke(this, EventArgs.Empty);
                return true;
            });
        }

        public bool ShowOKCancelConfirmationMessage(string message)
        {
            return RunMessage(MessageType.Question, ButtonsType.OkCancel, null, message) == ResponseType.Ok;
        }

        public DialogResult ShowOKCancelWarningMessage(string message)
        {
            return ToDialogResult(RunMessage(MessageType.Warning, ButtonsType.OkCancel, null, message));
        }

        // A question whose two buttons carry the given texts: OK for the first, Cancel for the second.
        public DialogResult ShowQuestionMessage(string message, string yesText, string noText)
        {
            // With ButtonsType.None, only the two given buttons appear. Closing the window gives
            // Cancel.
            return ToDialogResult(RunMessage(MessageType.Question, ButtonsType.None, null, message, ResponseType.Ok, Tuple.Create(yesText, ResponseType.Ok), Tuple.Create(noText, ResponseType.Cancel)));
        }

        // Logs an error without showing it.
        public void ShowSilentErrorMessage(string message)
        {
            LogManager.LogError(message);
        }

        public ISystemMessageResult ShowSystemMessage(string message)
        {
            return OnGtkThread(() =>
            {
                var dialog = new MessageDialog(UIManager.GetCurrentModalWindow(), DialogFlags.Modal | DialogFlags.DestroyWithParent, MessageType.Info, ButtonsType.Ok, false, "{0}", message ?? string.Empty);
                var dontShowAgain = new CheckButton(UIResources.chkDontShowThisMessageAgain) { Name = "chkDontShowThisMessageAgain" };
                dialog.ContentArea.PackEnd(dontShowAgain, false, false, 6);
                dontShowAgain.Show();
                bool dontShow = false;
                // RunDialog destroys the dialog, so the box's state is kept in a local as it
                // changes rather than read afterwards.
                dontShowAgain.Toggled += (sender, args) => dontShow = dontShowAgain.Active;
                RunDialog(dialog);
                return (ISystemMessageResult)new SystemMessageResult { DontShowMessageAgain = dontShow };
            });
        }

        public void ShowValidationMessage(string message)
        {
            RunMessage(MessageType.Warning, ButtonsType.Ok, null, message);
        }

        public void ShowWarningMessage(string message, bool writeToLog)
        {
            if (writeToLog)
                LogManager.LogInfo(message);

            RunMessage(MessageType.Warning, ButtonsType.Ok, null, message);
        }

        public DialogResult ShowYesNoCancelErrorMessage(string message)
        {
            return ToDialogResult(RunMessage(MessageType.Error, ButtonsType.None, null, message, ResponseType.Yes, YesNoCancel));
        }

        public DialogResult ShowYesNoCancelMessage(string caption, string message, string yesText, string noText, string cancelText)
        {
            var buttons = new List<Tuple<string, ResponseType>> { Tuple.Create(yesText ?? UIResources.butYes, ResponseType.Yes), Tuple.Create(noText ?? UIResources.butNo, ResponseType.No) };
            // The third button appears only when its text is given. Without it, closing the window
            // still gives Cancel.
            if (cancelText != null)
                buttons.Add(Tuple.Create(cancelText, ResponseType.Cancel));

            return ToDialogResult(RunMessage(MessageType.Question, ButtonsType.None, caption, message, ResponseType.Yes, buttons.ToArray()));
        }

        public DialogResult ShowYesNoCancelWarningMessage(string message)
        {
            return ToDialogResult(RunMessage(MessageType.Warning, ButtonsType.None, null, message, ResponseType.Yes, YesNoCancel));
        }

        public DialogResult ShowYesNoQuestionMessage(string message)
        {
            return ToDialogResult(RunMessage(MessageType.Question, ButtonsType.YesNo, null, message));
        }

        public DialogResult ShowYesNoWarningMessage(string message)
        {
            return ToDialogResult(RunMessage(MessageType.Warning, ButtonsType.YesNo, null, message, ResponseType.No));
        }

        #endregion

        #region Progress

        public void HideWaitProgress()
        {
            OnGtkThread(() =>
            {
                // Cancelling the pending timer means a hide that comes before the delay runs out
                // shows nothing at all.
                if (this.pendingWaitSource != 0)
                {
                    GLib.Source.Remove(this.pendingWaitSource);
                    this.pendingWaitSource = 0;
                }

                UIManager.HideWaitProgress();
                return true;
            });
        }

        // Shows a wait message (after the delay, unless hidden before) until HideWaitProgress.
        public void ShowWaitProgress(string message, int delay)
        {
            OnGtkThread(() =>
            {
                // A zero or negative delay shows the message at once and leaves any pending timer
                // in place.
                if (delay <= 0)
                {
                    UIManager.ShowWaitProgress(message);
                    return true;
                }

                // Only one delayed message can be pending: a new call replaces the earlier timer,
                // so only the latest message shows.
                if (this.pendingWaitSource != 0)
                    GLib.Source.Remove(this.pendingWaitSource);

                var owner = UIManager.GetCurrentModalWindow();
                // The timer keeps firing every delay milliseconds while another modal window is
                // current. With a delay of 500, it checks at 500, 1000, 1500 ms and so on, and
                // shows the message at the first check where the owner is current again. The
                // handle is only read and written on the GTK thread, so it needs no lock.
                this.pendingWaitSource = GLib.Timeout.Add((uint)delay, () =>
                {
                    // A window opened since (a prompt) waits for the user, not the program: don't cover it, wait until it is closed.
                    if (UIManager.GetCurrentModalWindow() != owner)
                        return true;

                    this.pendingWaitSource = 0;
                    UIManager.ShowWaitProgress(message);
                    return false;
                });
                return true;
            });
        }

        public void ShowWaitProgress(string message, Action action)
        {
            this.ShowWaitProgress(message, action, null);
        }

        // Runs the action on a worker thread while a wait window (with a Cancel button when cancelAction is given)
        // keeps the windows alive; the action's exception, if any, comes back to the caller.
        public void ShowWaitProgress(string message, Action action, Action cancelAction)
        {
            using (var progress = new ProgressRun(message, 0, cancelAction))
                progress.Run(window => action?.Invoke());
        }

        public void ShowWaitProgress(string message, int maximum, Action<IProgressWindow> action)
        {
            using (var progress = new ProgressRun(message, maximum, null))
                progress.Run(action);
        }

        public void ShowWaitingForPortKnock()
        {
            // The caller waits until the window is closed.
            OnGtkThread(() => RunDialog(new WaitingForPortKnockWindow()));
        }

        #endregion

        #region Helpers

        private static readonly Tuple<string, ResponseType>[] YesNoCancel =
        {
            Tuple.Create(UIResources.butYes, ResponseType.Yes), Tuple.Create(UIResources.butNo, ResponseType.No), Tuple.Create(UIResources.butCancel, ResponseType.Cancel)
        };

        // Runs a function on the GTK thread (now when already there) and hands back its result.
        private static T OnGtkThread<T>(Func<T> function)
        {
            // Called from a worker, the caller blocks until the GTK main loop has run the
            // function. If the GTK thread is itself blocked waiting on that caller, this wait
            // never ends.
            if (ThreadManager.IsMainThread)
                return function();

            // The default is returned only if the function never ran; a throw is rethrown below.
            T result = default(T);
            Exception error = null;
            using (var done = new ManualResetEventSlim(false))
            {
                Application.Invoke((sender, args) =>
                {
                    try
                    {
                        result = function();
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }

            // An exception from the function reaches the caller as an InvalidOperationException,
            // with the original as InnerException. Catching the original type directly does not
            // work across threads.
            if (error != null)
                throw new InvalidOperationException(error.Message, error);

            return result;
        }

        // Runs a dialog modally over the current window, then destroys it; the response.
        private static int RunDialog(Dialog dialog)
        {
            // The dialog becomes the current modal window, so dialogs opened while it runs take it
            // as their parent. The finally block unregisters it even when Run throws.
            UIManager.RegisterModalWindow(dialog);
            try
            {
                return dialog.Run();
            }
            finally
            {
                UIManager.UnregisterModalWindow();
                dialog.Destroy();
            }
        }

        private static ResponseType RunMessage(MessageType type, ButtonsType buttons, string caption, string message, ResponseType defaultResponse = ResponseType.None, params Tuple<string, ResponseType>[] extraButtons)
        {
            return OnGtkThread(() =>
            {
                // With markup off, the text shows as typed. Passing it as the argument of "{0}"
                // keeps braces in it from being read as format items.
                var dialog = new MessageDialog(UIManager.GetCurrentModalWindow(), DialogFlags.Modal | DialogFlags.DestroyWithParent, type, buttons, false, "{0}", message ?? string.Empty);
                if (!string.IsNullOrEmpty(caption))
                    dialog.Title = caption;

                foreach (var button in extraButtons ?? new Tuple<string, ResponseType>[0])
                    dialog.AddButton(button.Item1 ?? button.Item2.ToString(), button.Item2);

                // With None, the dialog's own default response is left as it is.
                if (defaultResponse != ResponseType.None)
                    dialog.DefaultResponse = defaultResponse;

                return (ResponseType)RunDialog(dialog);
            });
        }

        private static DialogResult ToDialogResult(ResponseType response)
        {
            switch (response)
            {
                case ResponseType.Yes:
                    return DialogResult.Yes;
                case ResponseType.No:
                    return DialogResult.No;
                case ResponseType.Ok:
                case ResponseType.Accept:
                    return DialogResult.OK;
                // Closing the window (DeleteEvent) or any other response counts as Cancel.
                default:
                    return DialogResult.Cancel;
            }
        }

        // Whether a window was closed by accepting it (its OK, Accept, Yes or Apply button).
        private static bool Accepted(int response)
        {
            var type = (ResponseType)response;
            // Apply counts as acceptance here, although ToDialogResult maps Apply to Cancel.
            return type == ResponseType.Ok || type == ResponseType.Accept || type == ResponseType.Yes || type == ResponseType.Apply;
        }

        // Runs a window, and on acceptance reads the answer from it before it is destroyed.
        private static T RunWindow<T>(Dialog window, Func<T> answer, T canceled)
        {
            return OnGtkThread(() =>
            {
                UIManager.RegisterModalWindow(window);
                try
                {
                    // The answer is read inside the try, before the finally destroys the window,
                    // while its widgets still exist.
                    return Accepted(window.Run()) ? answer() : canceled;
                }
                finally
                {
                    UIManager.UnregisterModalWindow();
                    window.Destroy();
                }
            });
        }

        private sealed class SystemMessageResult : ISystemMessageResult
        {
            public bool DontShowMessageAgain { get; set; }
        }

        // A wait window with a progress bar (pulsing when there is no maximum) while an action runs on a worker.
        private sealed class ProgressRun : IProgressWindow, IDisposable
        {
            private readonly string message;
            private readonly int maximum;
            private readonly Action cancelAction;
            private Gtk.Window window;
            private ProgressBar bar;
            private uint pulseSource;

            public ProgressRun(string message, int maximum, Action cancelAction)
            {
                this.message = message;
                this.maximum = maximum;
                this.cancelAction = cancelAction;
            }

            public void Run(Action<IProgressWindow> action)
            {
                // Off the GTK thread, the action runs on the caller's thread and only showing and
                // closing hop to GTK. Its exceptions then come back unwrapped.
                if (!ThreadManager.IsMainThread)
                {
                    OnGtkThread(() => this.Show());
                    try
                    {
                        action(this);
                    }
                    finally
                    {
                        OnGtkThread(() => this.Close());
                    }

                    return;
                }

                this.Show();
                Exception error = null;
                var worker = new Thread(() =>
                {
                    try
                    {
                        action(this);
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                }) { IsBackground = true, Name = "Wait progress" };
                worker.Start();
                // While the worker runs, this loop keeps the GTK loop turning without blocking.
                // That lets OnGtkThread calls and SetProgress updates from the worker run here;
                // otherwise they would wait on a thread that is stuck in Join. Join(15) sleeps
                // only when no events are waiting.
                while (worker.IsAlive)
                {
                    Application.RunIteration(false);
                    if (!Application.EventsPending())
                        worker.Join(15);
                }

                // The window closes before the error is rethrown, so a failing action never leaves
                // it open.
                this.Close();
                if (error != null)
                    throw new InvalidOperationException(error.Message, error);
            }

            public void SetProgress(int value)
            {
                // This is posted without waiting, so the worker is not held up by drawing. It is
                // ignored while pulsing (no maximum) or after Close. For example, 30 of 120 gives
                // a fraction of 0.25, clamped to 0..1.
                Application.Invoke((sender, args) =>
                {
                    if (this.bar != null && this.maximum > 0)
                        this.bar.Fraction = Math.Max(0, Math.Min(1, (double)value / this.maximum));
                });
            }

            /// <summary>
            /// Close can run twice, here and at the end of Run: the second call finds no window and
            /// no timer.
            /// </summary>
            public void Dispose() => OnGtkThread(() => this.Close());

            private bool Show()
            {
                this.bar = new ProgressBar();
                var box = new Box(Orientation.Vertical, 6) { BorderWidth = 12 };
                box.PackStart(new Label(this.message ?? string.Empty), false, false, 0);
                box.PackStart(this.bar, false, false, 0);
                if (this.cancelAction != null)
                {
                    var cancel = new Button(UIResources.butCancel) { Name = "butCancel" };
                    // The button only calls cancelAction on the GTK thread. Stopping the action
                    // and closing the window are left to the action itself.
                    cancel.Clicked += (sender, args) => this.cancelAction();
                    box.PackStart(cancel, false, false, 0);
                }

                this.window = new Gtk.Window(Gtk.WindowType.Toplevel)
                {
                    Decorated = false,
                    Modal = true,
                    TransientFor = UIManager.GetCurrentModalWindow(),
                    WindowPosition = WindowPosition.CenterOnParent,
                };
                this.window.Add(box);
                this.window.ShowAll();
                if (this.maximum <= 0)
                {
                    // Without a maximum, the bar pulses every 100 ms until Close removes the
                    // timer.
                    this.pulseSource = GLib.Timeout.Add(100, () =>
                    {
                        this.bar?.Pulse();
                        return true;
                    });
                }

                // The window is drawn before the action starts.
                ApplicationManager.DoEvents();
                return true;
            }

            private bool Close()
            {
                if (this.pulseSource != 0)
                {
                    GLib.Source.Remove(this.pulseSource);
                    this.pulseSource = 0;
                }

                this.window?.Destroy();
                this.window = null;
                this.bar = null;
                return true;
            }
        }

        #endregion
    }
}
