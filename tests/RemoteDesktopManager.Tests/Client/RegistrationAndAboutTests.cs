using System;
using System.Collections.Generic;
using System.Reflection;
using Client.Windows;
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
            string serial = OptionManager.Options.RegistrationSerial;
            var messages = new List<string>();
            bool registered = true;
            ProgramState.AnswerWindows(window =>
            {
                if (window is Gtk.MessageDialog message)
                {
                    messages.Add(message.Text);
                    message.Respond(Gtk.ResponseType.Ok);
                }
                else if (window is RegistrationOptionWindow registration)
                {
                    Field<Gtk.RadioButton>(registration, "rbEnterpriseTrial").Active = true;
                    Press(registration);
                    Field<Gtk.RadioButton>(registration, "rbEnterprise").Active = true;
                    Field<Gtk.Entry>(registration, "txtName").Text = "Ann";
                    Field<Gtk.Entry>(registration, "txtEmail").Text = "ann@example.com";
                    Field<Gtk.Entry>(registration, "txtSerial").Text = "ABCDE-FGHIJ-KLMNO-PQRST-UVWXY";
                    Press(registration);
                    registration.Respond(Gtk.ResponseType.Cancel);
                }
            }, () => registered = ActionManager.RegisterVersion());

            Assert.False(registered);
            Assert.Equal(new[] { MsgResources.TheSerialNumberIsNotValid, MsgResources.TheSerialNumberIsNotValid }, messages);
            Assert.True(RegistrationManager.IsTrial);
            Assert.Equal(serial, OptionManager.Options.RegistrationSerial);

            void Press(RegistrationOptionWindow window) => window.GetType().GetMethod("OnOk", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(window, new object[] { null, EventArgs.Empty });
        }

        private static T Field<T>(object window, string name) => (T)window.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window);
    }
}
