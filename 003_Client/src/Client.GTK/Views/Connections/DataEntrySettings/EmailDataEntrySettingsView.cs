/*
 * Edits the email account part of a connection's data entry in a GTK notebook, with general
 * identity, POP3, IMAP and SMTP settings. The constructor builds the widgets from a builder
 * definition, connects signals, attaches password visibility toggles and then copies the stored
 * values into the widgets through LoadSettings. Port numbers are not read back from widgets: they
 * live in three int fields that the select and generate handlers change by reference and that Save
 * writes back. Save copies everything into connection.DataEntry only when the data entry has an
 * Email type info. It returns false when an authentication combo box has no active row.
 */
using Gtk;
using System;
using System.Linq;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;
using Client.Interfaces;
using Client.Views.Controls;
using Client.Windows;

namespace Client.Views.Connections.DataEntrySettings
{
  [EditorForTypeDescriptor(typeof(DataEntryEmailAccountConnectionTypeDescriptor))]
  public class EmailDataEntrySettingsView : Gtk.Notebook, ISettingPage
  {
    #region Constants

    /// <summary>
    /// Port value meaning "use the default". While a port equals it, LoadSettings leaves the
    /// button's builder label alone, and SelectPort and GeneratePort show the translated default
    /// text instead of a number.
    /// </summary>
    private const int DEFAULT_PORT = 0;

    #endregion

    #region Fields - Gtk Controls

    #region Tab - General

    [Builder.Object] private readonly Entry txtName;
    [Builder.Object] private readonly Entry txtEmail;
    [Builder.Object] private readonly CheckButton chkUseSMIME;

    #endregion

    #region Tab - Incomming - POP3

    [Builder.Object] private readonly Entry txtHostPOP3;
    [Builder.Object] private readonly Button butPortPOP3;
    [Builder.Object] private readonly Button butPortGeneratorPOP3;
    [Builder.Object] private readonly Entry txtUsernamePOP3;
    [Builder.Object] private readonly Entry txtPasswordPOP3;
    [Builder.Object] private readonly CheckButton chkSSLPOP3;
    [Builder.Object] private readonly ComboBox cbAuthenticationPOP3;
    /// <summary>
    /// Model of the POP3 authentication combo; Save reads column 1 of its active row as the
    /// EmailAuthenticationType, and the IMAP and SMTP stores are read the same way.
    /// </summary>
    [Builder.Object] private readonly ListStore storeAuthenticationPOP3;

    #endregion

    #region Tab - Incoming - IMAP

    [Builder.Object] private readonly Entry txtHostIMAP;
    [Builder.Object] private readonly Button butPortIMAP;
    [Builder.Object] private readonly Button butPortGeneratorIMAP;
    [Builder.Object] private readonly Entry txtUsernameIMAP;
    [Builder.Object] private readonly Entry txtPasswordIMAP;
    [Builder.Object] private readonly CheckButton chkSSLIMAP;
    [Builder.Object] private readonly ComboBox cbAuthenticationIMAP;
    [Builder.Object] private readonly ListStore storeAuthenticationIMAP;

    #endregion

    #region Tab - SMTP

    [Builder.Object] private readonly Entry txtHostSMTP;
    [Builder.Object] private readonly Button butPortSMTP;
    [Builder.Object] private readonly Button butPortGeneratorSMTP;
    [Builder.Object] private readonly CheckButton chkRequiresAuthenticationSMTP;
    [Builder.Object] private readonly CheckButton chkUseSameAsIncomingSTMP;
    [Builder.Object] private readonly Entry txtUsernameSMTP;
    [Builder.Object] private readonly Entry txtPasswordSMTP;
    [Builder.Object] private readonly CheckButton chkSSLSMTP;
    [Builder.Object] private readonly ComboBox cbAuthenticationSMTP;
    [Builder.Object] private readonly ListStore storeAuthenticationSMTP;

    #endregion

    #endregion

    #region Fields - Private

    /// <summary>
    /// Groups the SMTP credential widgets so that OnSMTPToggle can walk its Widgets and enable or
    /// disable them together.
    /// </summary>
    [Builder.Object] private readonly SizeGroup sgCredentialsSMTP;
    private readonly Connection connection;
    /// <summary>
    /// Current port choices, with 0 meaning default; these fields, not the button labels, are what
    /// Save writes.
    /// </summary>
    private int portPOP3;
    private int portIMAP;
    private int portSMTP;

    #endregion

    #region Constructors

    public EmailDataEntrySettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.DataEntrySettings.EmailDataEntrySettingsView"))
    {

    }

    /// <summary>
    /// The builder's "MainWidget" becomes this notebook through its handle. Autoconnect fills the
    /// [Builder.Object] fields and hooks the signal handlers, so it has to run before Translate and
    /// LoadSettings touch those fields.
    /// </summary>
    private EmailDataEntrySettingsView(Connection connection, Builder builder) : base(builder.GetObject("MainWidget").Handle)
    {
      builder.Autoconnect(this);
      BuilderHelper.Translate(this);
      this.connection = connection;

      // The visibility buttons are not kept in fields; each wraps an existing builder button,
      // controls one password entry and is given the connection.
      new PasswordVisibilityButton(builder.GetObject("butVisibilityPOP3").Handle, new Entry[] { txtPasswordPOP3 }) { Connection = connection };
      new PasswordVisibilityButton(builder.GetObject("butVisibilityIMAP").Handle, new Entry[] { txtPasswordIMAP }) { Connection = connection };
      new PasswordVisibilityButton(builder.GetObject("butVisibilitySMTP").Handle, new Entry[] { txtPasswordSMTP }) { Connection = connection };

      LoadSettings();
    }

    #endregion

    #region Methods - ISettingPage

    public bool Save()
    {
      // Without an Email type info nothing is written and the page still reports success.
      if (connection.DataEntry.ConnectionTypeInfos.FirstOrDefault(typeInfo => typeInfo.DataEntryConnectionType == DataEntryConnectionType.Email) == null)
        return true;

      connection.DataEntry.EmailYourName = txtName.Text;
      connection.DataEntry.Email = txtEmail.Text;
      connection.DataEntry.EmailSMIME = chkUseSMIME.Active;

      connection.DataEntry.EmailPOP3HostName = txtHostPOP3.Text;
      connection.DataEntry.EmailPOP3Port = portPOP3;
      connection.DataEntry.EmailPOP3UserName = txtUsernamePOP3.Text;
      connection.DataEntry.EmailPOP3Password = txtPasswordPOP3.Text;
      connection.DataEntry.EmailPOP3SSL = chkSSLPOP3.Active;
      // Values assigned above stay assigned when this returns false, so a false result can leave
      // DataEntry partly updated.
      if (!cbAuthenticationPOP3.GetActiveIter(out var iPOP3))
        return false;

      connection.DataEntry.EmailPOP3Authentication = (EmailAuthenticationType)storeAuthenticationPOP3.GetValue(iPOP3, 1);

      connection.DataEntry.EmailIMAPHostName = txtHostIMAP.Text;
      connection.DataEntry.EmailIMAPPort = portIMAP;
      connection.DataEntry.EmailIMAPUserName = txtUsernameIMAP.Text;
      connection.DataEntry.EmailIMAPPassword = txtPasswordIMAP.Text;
      connection.DataEntry.EmailIMAPSSL = chkSSLIMAP.Active;
      if (!cbAuthenticationIMAP.GetActiveIter(out var iIMAP))
        return false;

      connection.DataEntry.EmailIMAPAuthentication = (EmailAuthenticationType)storeAuthenticationIMAP.GetValue(iIMAP, 1);

      connection.DataEntry.EmailSMTPHostName = txtHostSMTP.Text;
      connection.DataEntry.EmailSMTPPort = portSMTP;
      connection.DataEntry.EmailSMTPRequiresAuthentication = chkRequiresAuthenticationSMTP.Active;
      connection.DataEntry.EmailSMTPUseSamesAsIncoming = chkUseSameAsIncomingSTMP.Active;
      connection.DataEntry.EmailSMTPUserName = txtUsernameSMTP.Text;
      connection.DataEntry.EmailSMTPPassword = txtPasswordSMTP.Text;
      connection.DataEntry.EmailSMTPSSL = chkSSLSMTP.Active;
      if (!cbAuthenticationSMTP.GetActiveIter(out var iSMTP))
        return false;

      connection.DataEntry.EmailSMTPAuthentication = (EmailAuthenticationType)storeAuthenticationSMTP.GetValue(iSMTP, 1);

      return true;
    }

    #endregion

    #region Methods - Helpers

    private void LoadSettings()
    {
      // General
      txtName.Text = connection.DataEntry.EmailYourName;
      txtEmail.Text = connection.DataEntry.Email;
      chkUseSMIME.Active = connection.DataEntry.EmailSMIME;

      // Incoming - POP3
      txtHostPOP3.Text = connection.DataEntry.EmailPOP3HostName;
      // The field is set even for 0, but the label only changes for a non-default port; a port of
      // 0 keeps the label from the builder.
      portPOP3 = connection.DataEntry.EmailPOP3Port;
      if (portPOP3 != DEFAULT_PORT)
        butPortPOP3.Label = connection.DataEntry.EmailPOP3Port.ToString();

      txtUsernamePOP3.Text = connection.DataEntry.EmailPOP3UserName;
      txtPasswordPOP3.Text = connection.DataEntry.EmailPOP3Password;
      chkSSLPOP3.Active = connection.DataEntry.EmailPOP3SSL;
      // The lambda matches the stored POP3 authentication type and is what PopulateLocalized is
      // given to pick the active entry.
      cbAuthenticationPOP3.PopulateLocalized<EmailAuthenticationType>(value => value == connection.DataEntry.EmailPOP3Authentication);

      // Incoming - IMAP
      txtHostIMAP.Text = connection.DataEntry.EmailIMAPHostName;
      portIMAP = connection.DataEntry.EmailIMAPPort;
      if (portIMAP != DEFAULT_PORT)
        butPortIMAP.Label = connection.DataEntry.EmailIMAPPort.ToString();

      txtUsernameIMAP.Text = connection.DataEntry.EmailIMAPUserName;
      txtPasswordIMAP.Text = connection.DataEntry.EmailIMAPPassword;
      chkSSLIMAP.Active = connection.DataEntry.EmailIMAPSSL;
      cbAuthenticationIMAP.PopulateLocalized<EmailAuthenticationType>(value => value == connection.DataEntry.EmailIMAPAuthentication);

      // SMTP
      txtHostSMTP.Text = connection.DataEntry.EmailSMTPHostName;
      portSMTP = connection.DataEntry.EmailSMTPPort;
      if (portSMTP != DEFAULT_PORT)
        butPortSMTP.Label = connection.DataEntry.EmailSMTPPort.ToString();

      chkRequiresAuthenticationSMTP.Active = connection.DataEntry.EmailSMTPRequiresAuthentication;
      chkUseSameAsIncomingSTMP.Active = connection.DataEntry.EmailSMTPUseSamesAsIncoming;
      txtUsernameSMTP.Text = connection.DataEntry.EmailSMTPUserName;
      txtPasswordSMTP.Text = connection.DataEntry.EmailSMTPPassword;
      chkSSLSMTP.Active = connection.DataEntry.EmailSMTPSSL;
      cbAuthenticationSMTP.PopulateLocalized<EmailAuthenticationType>(value => value == connection.DataEntry.EmailSMTPAuthentication);
    }

    /// <summary>
    /// Runs a modal PortSelectionWindow seeded with the default and the current port. Apply takes
    /// the chosen port, and Accept resets it to the window's DefaultPort. Any other response leaves
    /// the port and label unchanged. The window is destroyed whichever way it closes.
    /// </summary>
    private void SelectPort(Button button, ref int port)
    {
      var selectionWindow = new PortSelectionWindow(DEFAULT_PORT, port);
      // The default label is the translation keyed by the button's widget name.
      var translatedDefault = LocalizationManager.Source.GetTranslationWithNull(button.Name, LocalizationManager.UICulture);
      var response = selectionWindow.Run();
      if (response == (int)ResponseType.Apply)
      {
        port = selectionWindow.Port;
        // For example, choosing 993 sets the label to "993", while choosing 0 shows the translated
        // default text.
        button.Label = port == 0 ? translatedDefault : port.ToString();
      }
      else if (response == (int)ResponseType.Accept)
      {
        port = selectionWindow.DefaultPort;
        button.Label = translatedDefault;
      }

      selectionWindow.Destroy();
    }

    /// <summary>
    /// Asks UIManager for a port based on the current one; a result of -1 keeps the current port.
    /// For example, with port 0 and a result of -1, the port stays 0 and the label shows the
    /// translated default.
    /// </summary>
    private void GeneratePort(Button button, ref int port)
    {
      var generatedPort = UIManager.GeneratePort(port);
      port = generatedPort == -1 ? port : generatedPort;
      button.Label = port == 0 ? LocalizationManager.Source.GetTranslationWithNull(button.Name, LocalizationManager.UICulture) : port.ToString();
    }

    #endregion

    #region Methods - Signals

    /// <summary>
    /// "Same as incoming" can only be changed when SMTP requires authentication. The credential
    /// widgets are enabled only when authentication is required and incoming credentials are not
    /// reused, so required=true with same=true disables them.
    /// </summary>
    private void OnSMTPToggle(object sender, EventArgs args)
    {
      chkUseSameAsIncomingSTMP.Sensitive = chkRequiresAuthenticationSMTP.Active;

      sgCredentialsSMTP.Widgets.ForEach(widget => widget.Sensitive = chkRequiresAuthenticationSMTP.Active && !chkUseSameAsIncomingSTMP.Active);
    }

    /// <summary>
    /// Each handler passes its own button and port field by reference, so the shared helper updates
    /// the right field.
    /// </summary>
    private void OnSelectPortPOP3(object sender, EventArgs args) => SelectPort(butPortPOP3, ref portPOP3);

    private void OnSelectPortIMAP(object sender, EventArgs args) => SelectPort(butPortIMAP, ref portIMAP);

    private void OnSelectPortSMTP(object sender, EventArgs args) => SelectPort(butPortSMTP, ref portSMTP);

    private void OnPortGeneratorPOP3(object sender, EventArgs args) => GeneratePort(butPortPOP3, ref portPOP3);

    private void OnPortGeneratorIMAP(object sender, EventArgs args) => GeneratePort(butPortIMAP, ref portIMAP);

    private void OnPortGeneratorSMTP(object sender, EventArgs args) => GeneratePort(butPortSMTP, ref portSMTP);

    #endregion
  }
}
