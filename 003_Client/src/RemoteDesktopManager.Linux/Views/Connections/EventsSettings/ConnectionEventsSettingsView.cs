/*
 * Edits the port-knock settings a connection applies before it opens and after it disconnects. Two
 * near-identical Grid pages each wrap a PortKnocksView plus interval, verbose level and protocol
 * controls: one is bound to the BeforeConnection* fields of the connection's Events, and the other
 * to the AfterDisconnection* fields. ConnectionEventsSettingsView is a Notebook that creates both
 * pages on the same Connection and saves them in tab order. Each page loads its values in its
 * constructor and writes them back only when Save runs.
 */
namespace Client.Views.Connections.EventsSettings
{
    using System;
    using Client.Helpers;
    using Client.Interfaces;
    using Daldevel.RemoteDesktopManager;
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Kernel;
    using Daldevel.RemoteDesktopManager.Properties;
    using Daldevel.Resources;
    using Gdk;
    using Gtk;

    /// <summary>
    /// The after-disconnect page; it reads and writes only the AfterDisconnection* fields of
    /// connection.Events.
    /// </summary>
    public class ConnectionEventsSettingsAfterCloseView : Grid, ISettingPage
    {
        [Builder.Object]
        private readonly ComboBox cbProtocol;

        [Builder.Object]
        private readonly SpinButton sbInterval;

        [Builder.Object]
        private readonly SpinButton sbVerboseLevel;

        [Builder.Object]
        private readonly Box boxPortKnocks;

        private readonly Connection connection;

        public ConnectionEventsSettingsAfterCloseView(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.EventsSettings.ConnectionEventsSettingsAfterCloseView")) { }

        /// <summary>
        /// Created by its field initializer, so it already exists when the constructor puts it into
        /// boxPortKnocks.
        /// </summary>
        private readonly PortKnocksView portKnocksView = new PortKnocksView();

        private ConnectionEventsSettingsAfterCloseView(Connection connection, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.connection = connection;

            // The knock list widget is placed into the layout's box before LoadSettings fills it.
            this.boxPortKnocks.Add(this.portKnocksView);

            this.LoadSettings();
        }

        public bool Save()
        {
            // All four values are read from the widgets at this moment; nothing reaches the
            // connection before Save runs.
            this.connection.Events.AfterDisconnectionPortKnocks = this.portKnocksView.PortKnocks.ToArray();
            this.connection.Events.AfterDisconnectionPortKnockInterval = this.sbInterval.ValueAsInt;
            this.connection.Events.AfterDisconnectionPortKnockVerboseLevel = this.sbVerboseLevel.ValueAsInt;
            this.connection.Events.AfterDisconnectionPortKnockProtocol = this.GetProtocol();
            return true;
        }

        private void LoadSettings()
        {
            this.portKnocksView.LoadSettings(this.connection.Events.AfterDisconnectionPortKnocks);
            this.sbInterval.Value = this.connection.Events.AfterDisconnectionPortKnockInterval;
            this.sbVerboseLevel.Value = this.connection.Events.AfterDisconnectionPortKnockVerboseLevel;
            // The protocol combo is filled last, with the row equal to the stored protocol made
            // active.
            this.FillProtocol();
        }

        private void FillProtocol()
        {
            this.cbProtocol.PopulateLocalized<InternetProtocol>(value => value == this.connection.Events.AfterDisconnectionPortKnockProtocol);
        }

        private InternetProtocol GetProtocol()
        {
            // Column 1 of the combo model holds the InternetProtocol value; with no active row,
            // the method falls back to 0 cast to InternetProtocol.
            if (this.cbProtocol.GetActiveIter(out TreeIter iter))
            {
                return (InternetProtocol)this.cbProtocol.Model.GetValue(iter, 1);
            }

            return 0;
        }
    }

    /// <summary>
    /// The before-open page, with the same layout and flow as the after-close page but bound to the
    /// BeforeConnection* fields of connection.Events.
    /// </summary>
    public class ConnectionEventsSettingsBeforeOpenView : Grid, ISettingPage
    {
        [Builder.Object]
        private readonly ComboBox cbProtocol;

        [Builder.Object]
        private readonly SpinButton sbInterval;

        [Builder.Object]
        private readonly SpinButton sbVerboseLevel;

        [Builder.Object]
        private readonly Box boxPortKnocks;

        private readonly Connection connection;

        public ConnectionEventsSettingsBeforeOpenView(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.EventsSettings.ConnectionEventsSettingsBeforeOpenView")) { }

        private readonly PortKnocksView portKnocksView = new PortKnocksView();

        private ConnectionEventsSettingsBeforeOpenView(Connection connection, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.connection = connection;

            this.boxPortKnocks.Add(this.portKnocksView);

            this.LoadSettings();
        }

        public bool Save()
        {
            // As on the after-close page, Save sets all four fields and returns true.
            this.connection.Events.BeforeConnectionPortKnocks = this.portKnocksView.PortKnocks.ToArray();
            this.connection.Events.BeforeConnectionPortKnockInterval = this.sbInterval.ValueAsInt;
            this.connection.Events.BeforeConnectionPortKnockVerboseLevel = this.sbVerboseLevel.ValueAsInt;
            this.connection.Events.BeforeConnectionPortKnockProtocol = this.GetProtocol();
            return true;
        }
        private void LoadSettings()
        {
            this.portKnocksView.LoadSettings(this.connection.Events.BeforeConnectionPortKnocks);
            this.sbInterval.Value = this.connection.Events.BeforeConnectionPortKnockInterval;
            this.sbVerboseLevel.Value = this.connection.Events.BeforeConnectionPortKnockVerboseLevel;
            this.FillProtocol();
        }

        private void FillProtocol()
        {
            this.cbProtocol.PopulateLocalized<InternetProtocol>(value => value == this.connection.Events.BeforeConnectionPortKnockProtocol);
        }

        /// <summary>
        /// Same lookup as the after-close page: column 1 holds the protocol, and 0 is returned when
        /// nothing is selected.
        /// </summary>
        private InternetProtocol GetProtocol()
        {
            if (this.cbProtocol.GetActiveIter(out TreeIter iter))
            {
                return (InternetProtocol)this.cbProtocol.Model.GetValue(iter, 1);
            }

            return 0;
        }
    }

    /// <summary>
    /// A Notebook holding both port-knock pages as tabs, sharing one Connection.
    /// </summary>
    public class ConnectionEventsSettingsView : Notebook, ISettingPage
    {
        private readonly Connection connection;

        public ConnectionEventsSettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.EventsSettings.ConnectionEventsSettingsView")) { }

        private ConnectionEventsSettingsView(Connection connection, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.connection = connection;

            // Before-connect is appended first, so it is the first tab and the first page saved.
            this.AppendPage(new ConnectionEventsSettingsBeforeOpenView(this.connection), new Label(UIResources.gbBeforeConnect));
            this.AppendPage(new ConnectionEventsSettingsAfterCloseView(this.connection), new Label(UIResources.gbAfterDisconnect));
        }

        public bool Save()
        {
            // Enumerating the notebook visits its child pages in order, and children that are not
            // ISettingPage are skipped. The first Save that returns false stops the loop, leaving
            // later pages unsaved.
            foreach (Widget w in this)
            {
                if(w is ISettingPage p)
                {
                    if(!p.Save())
                    {
                        return false;
                    }
                }
            }

            return true;
        }
    }
}
