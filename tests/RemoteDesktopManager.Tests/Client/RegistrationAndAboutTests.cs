/*
 * Drives Help menu actions through ProgramState.AnswerWindows, which runs an action and passes
 * each window it opens to a callback. The callback fills named private fields through
 * ProgramState.Field and closes the window with a response. The first test presses OK twice in the
 * registration window and collects every message dialog text. It then checks that the trial state
 * and the saved serial are unchanged. The second test reads the About window's version label,
 * points the options' proxy at a local port, and looks in ProgramState.Calls for the update
 * check's error call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using Client.Windows;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using RemoteDesktopManager.Tests.Program;
using Xunit;

namespace RemoteDesktopManager.Tests.Client
{
    /// <summary>The Help menu: Register, About, Check for updates.</summary>
    [Collection("Program")]
    public class RegistrationAndAboutTests
    {
        // Help > Register: OK with an empty trial serial, then with a wrong Enterprise serial, is refused each time with
        // the program's message (the licence server stand-in confirms no serial) and the program stays a trial.
        [Fact]
        public void EmptyOrWrongSerialIsRefusedAndTheProgramStaysATrial()
        {
            // Kept so the end can prove neither refused attempt replaced the saved serial.
            string serial = OptionManager.Options.RegistrationSerial;
            var messages = new List<string>();
            // Starts true, so the final assertion only passes if RegisterVersion really ran and
            // returned false.
            bool registered = true;
            ProgramState.AnswerWindows(window =>
            {
                if (window is Gtk.MessageDialog message)
                {
                    // Texts are recorded in the order the dialogs appear, and answering OK
                    // dismisses each one so the registration window can go on.
                    messages.Add(message.Text);
                    message.Respond(Gtk.ResponseType.Ok);
                }
                else if (window is RegistrationOptionWindow registration)
                {
                    // First press: the trial option, with the serial box left as it is.
                    ProgramState.Field<Gtk.RadioButton>(registration, "rbEnterpriseTrial").Active = true;
                    Press(registration);
                    // Second press: the Enterprise option with every field filled in.
                    ProgramState.Field<Gtk.RadioButton>(registration, "rbEnterprise").Active = true;
                    ProgramState.Field<Gtk.Entry>(registration, "txtName").Text = "Ann";
                    ProgramState.Field<Gtk.Entry>(registration, "txtEmail").Text = "ann@example.com";
                    ProgramState.Field<Gtk.Entry>(registration, "txtSerial").Text = "ABCDE-FGHIJ-KLMNO-PQRST-UVWXY";
                    Press(registration);
                    // Cancel closes the window after both presses, which lets RegisterVersion
                    // return.
                    registration.Respond(Gtk.ResponseType.Cancel);
                }
            }, () => registered = ActionManager.RegisterVersion());

            Assert.False(registered);
            // One identical message per press, so exactly two are expected.
            Assert.Equal(new[] { MsgResources.TheSerialNumberIsNotValid, MsgResources.TheSerialNumberIsNotValid }, messages);
            Assert.True(RegistrationManager.IsTrial);
            Assert.Equal(serial, OptionManager.Options.RegistrationSerial);

            // OnOk is non-public, so it is invoked by reflection with a null sender and empty
            // args, as a click would call it. If the handler is renamed, GetMethod returns null
            // and the call throws.
            void Press(RegistrationOptionWindow window) => window.GetType().GetMethod("OnOk", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(window, new object[] { null, EventArgs.Empty });
        }

        // Help > About shows the version of the program's assembly; Help > Check for updates says when the update server
        // can't be reached (the options' proxy, which the program reads with its options, at a closed local port).
        [Fact]
        public void AboutShowsTheAssemblyVersionAndAnUnreachableUpdateServerIsReported()
        {
            // Collected in a list so Assert.Single also proves exactly one About window opened.
            var versions = new List<string>();
            ProgramState.AnswerWindows(window =>
            {
                if (window is AboutWindow about)
                {
                    versions.Add(ProgramState.Field<Gtk.Label>(about, "txtVersion").Text);
                    about.Respond(Gtk.ResponseType.Close);
                }
            }, () => ActionStateManager.AboutState.Command(null));
            // The expected text is lblVersionX formatted with the version of the assembly that
            // holds ActionManager.
            Assert.Equal(string.Format(UIResources.lblVersionX, typeof(ActionManager).Assembly.GetName().Version), Assert.Single(versions));

            // The process-wide default proxy is kept so the finally block can put it back for
            // later tests.
            IWebProxy proxy = WebRequest.DefaultWebProxy;
            // The proxy port is the one UIManager.GeneratePort(0) returns.
            OptionManager.Options.DefaultProxy = new ProxySettings { ProxySettingType = ProxySettingType.Custom, Address = "127.0.0.1", Port = Daldevel.RemoteDesktopManager.Managers.UIManager.GeneratePort(0) };
            // Saving and then loading sends the custom proxy through the program's normal option
            // loading, not just the in-memory object.
            OptionManager.SaveOptions(true);
            OptionManager.LoadOptions();
            try
            {
                // Cleared so the assertion only sees calls made by this update check.
                ProgramState.Calls.Clear();
                // Wait blocks until the asynchronous check has finished and recorded its calls.
                Daldevel.RemoteDesktopManager.Kernel.UpdateService.CheckForUpdateAsync(false, false).Wait();
                Assert.Contains(ProgramState.Calls, c => c.MethodName == "ShowErrorMessage" && (string)c.Args[0] == MsgResources.UnableToCheckForUpdates);
            }
            finally
            {
                // Empty proxy settings are saved back so the rest of the collection does not go
                // through the proxy.
                OptionManager.Options.DefaultProxy = new ProxySettings();
                OptionManager.SaveOptions(true);
                WebRequest.DefaultWebProxy = proxy;
            }
        }

    }
}
