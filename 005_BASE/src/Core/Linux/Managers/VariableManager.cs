/*
 * Keeps a static registry of named substitution variables and expands them inside strings and
 * whole connections. The static constructor fills the registry with definitions whose actions
 * compute a value from a connection, its parent, a group context, or global state such as screen
 * size and the clock. ReplaceVariables is the main path: it finds the parent, runs
 * ProcessVariables over data source variables, option variables and the registered definitions,
 * then resolves a fixed set of tokens such as passwords, groups and IDs, and finally expands
 * %NAME% environment variables. ApplyVariables and ResolveDynamicPortVariable run the same
 * expansion over a connection serialized to text and load the result back, while FormatGlobal
 * handles text that has no connection. Every substituted value goes through one of the Replace
 * overloads, which evaluate lazily and can re-expand a value that itself holds tokens, bounded by
 * a nesting counter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Business.Options;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static partial class VariableManager
    {
        /// <summary>
        /// Group label given to the connection-independent definitions registered below. Most of
        /// those also pass supportGlobal true, which is what FormatGlobal actually filters on.
        /// </summary>
        public const string GlobalGroupName = "Global";

        /// <summary>
        /// Name and example pairs exposed through EnvironmentVariables and written out by
        /// DumpVariables. Expansion in ExpandEnvironmentVariables reads the process environment,
        /// not this list.
        /// </summary>
        private static readonly List<EnvironmentVariableDefinition> environmentVariables = new List<EnvironmentVariableDefinition>();
        /// <summary>
        /// Registry of every definition, kept in registration order. ProcessVariables and
        /// FormatGlobal walk it front to back, so that order decides which token is expanded first
        /// when one value contains another token.
        /// </summary>
        private static readonly List<VariableDefinition> variables = new List<VariableDefinition>();

        /// <summary>
        /// Runs once, before the first use of the class, so every built-in definition is in the
        /// registry before any expansion or listing call.
        /// </summary>
        static VariableManager()
        {
            // The environment examples are filled first. They are independent of the definitions,
            // so this order only affects the order DumpVariables writes.
            RegisterEnvironmentVariables();

            // The three trailing booleans of AddVariable are visible, supportAdhoc and
            // supportGlobal, in that order. Where only two are passed, supportGlobal defaults to
            // false. Whatever it is called in each lambda, the second parameter receives the
            // VariableMode of the current pass.
            AddVariable("NAME", "General", UIResources.lblVariableName, new[] { VariableMode.Default }, (connection, mode, uri, isAddhoc) =>
            {
                // In the parent pass the expanded name is returned. Every other mode gets the raw
                // Name, so any tokens inside it are left for the caller's later passes.
                if (mode == VariableMode.OnlyParent)
                {
                    return connection.NameExpanded;
                }

                return connection.Name;
            }, true, true);

            // Global definitions ignore the connection argument. This matters because FormatGlobal
            // invokes them with a null connection.
            AddVariable("APPLICATION_PATH", GlobalGroupName, UIResources.lblVariableApplicationPath, new[] { VariableMode.Global }, (connection, parent, uri, isAddhoc) => FileService.ApplicationDirectory, true, true, true);

            // Registered with supportAdhoc false, so ProcessVariables skips both repository
            // variables during an ad hoc expansion and the tokens stay in the text.
            AddVariable("REPOSITORY_ID", "General", UIResources.lblVariableVaultID, new[] { VariableMode.Default }, (connection, parent, uri, isAddhoc) => RepositoryManager.RepositoryID, true, false);
            AddVariable("REPOSITORY_NAME", "General", UIResources.lblVariableVaultName, new[] { VariableMode.Default }, (connection, parent, uri, isAddhoc) => RepositoryManager.RepositoryName, true, false);

            // The work area and full screen values come from the main destination screen. They are
            // read each time the token is found, not cached at registration.
            AddVariable("WORKAREA_WIDTH", GlobalGroupName, UIResources.lblVariableWorkAreaWidth, new[] { VariableMode.Global }, (connection, parent, uri, isAddhoc) => GetWorkAreaWidth(), true, true, true);
            AddVariable("WORKAREA_HEIGHT", GlobalGroupName, UIResources.lblVariableWorkAreaHeight, new[] { VariableMode.Global }, (connection, parent, uri, isAddhoc) => GetWorkAreaHeight(), true, true, true);
            AddVariable("FULLSCREEN_WIDTH", GlobalGroupName, UIResources.lblVariableFullScreenWidth, new[] { VariableMode.Global }, (connection, parent, uri, isAddhoc) => GetFullScreenWidth(), true, true, true);
            AddVariable("FULLSCREEN_HEIGHT", GlobalGroupName, UIResources.lblVariableFullScreenHeight, new[] { VariableMode.Global }, (connection, parent, uri, isAddhoc) => GetFullScreenHeight(), true, true, true);

            // Both IP lookups run only when their token is present in the text, because Replace
            // invokes the action only after finding the token.
            AddVariable("LOCAL_IP", GlobalGroupName, UIResources.lblVariableLocalIP, new[] { VariableMode.Global }, (connection, parent, uri, isAddhoc) => GetLocalIP(), true, true, true);
            AddVariable("PUBLIC_IP", GlobalGroupName, UIResources.lblVariablePublicIP, new[] { VariableMode.Global }, (connection, parent, uri, isAddhoc) => GetPublicIP(), true, true, true);

            // Resolved from SecurityManager at expansion time, so it follows whoever is logged in
            // when the text is expanded.
            AddVariable("APPLICATION_USER", GlobalGroupName, UIResources.lblVariableApplicationUser, new[] { VariableMode.Global }, (connection, parent, uri, isAddhoc) => SecurityManager.CurrentLoggedUserName, true, true, true);

            // DATE and TIME use the current culture's short formats, so their text depends on the
            // user's locale settings.
            AddVariable("DATE", GlobalGroupName, UIResources.lblVariableDate, new[] { VariableMode.Global }, (connection, parent, uri, isAddhoc) => DateTime.Now.ToShortDateString(), true, true, true);
            // The year, month and day parts use plain ToString with no padding, so month three
            // yields "3", not "03".
            AddVariable("DATE_YEAR", GlobalGroupName, UIResources.lblVariableDateYear, new[] { VariableMode.Global }, (connection, parent, uri, isAddhoc) => DateTime.Now.Year.ToString(), true, true, true);
            AddVariable("DATE_MONTH", GlobalGroupName, UIResources.lblVariableDateMonth, new[] { VariableMode.Global }, (connection, parent, uri, isAddhoc) => DateTime.Now.Month.ToString(), true, true, true);
            AddVariable("DATE_DAY", GlobalGroupName, UIResources.lblVariableDateDay, new[] { VariableMode.Global }, (connection, parent, uri, isAddhoc) => DateTime.Now.Day.ToString(), true, true, true);
            // Strips "/" and "-" from the culture's short date, so a dd/MM/yyyy layout becomes
            // ddMMyyyy. Separators other than those two remain in the text.
            AddVariable("DATE_TEXT", GlobalGroupName, UIResources.lblVariableDateText, new[] { VariableMode.Global }, (connection, parent, uri, isAddhoc) => DateTime.Now.ToShortDateString().Replace("/", string.Empty).Replace("-", string.Empty), true, true, true);
            // A fixed format string, so this value has the same layout under every culture, unlike
            // DATE_TEXT.
            AddVariable("DATE_TEXT_ISO", GlobalGroupName, UIResources.lblVariableDateTextISO, new[] { VariableMode.Global }, (connection, parent, uri, isAddhoc) => DateTime.Now.ToString("yyyyMMdd"), true, true, true);
            AddVariable("TIME", GlobalGroupName, UIResources.lblVariableTime, new[] { VariableMode.Global }, (connection, parent, uri, isAddhoc) => DateTime.Now.ToShortTimeString(), true, true, true);
            // "HH" gives a 24-hour clock, so 3:05:09 PM becomes "150509".
            AddVariable("TIME_TEXT", GlobalGroupName, UIResources.lblVariableTimeText, new[] { VariableMode.Global }, (connection, parent, uri, isAddhoc) => DateTime.Now.ToString("HHmmss"), true, true, true);
            AddVariable("TIME_TEXT_ISO", GlobalGroupName, UIResources.lblVariableTimeTextISO, new[] { VariableMode.Global }, (connection, parent, uri, isAddhoc) => DateTime.Now.ToString("HHmmss"), true, true, true);

            // Read from Environment.MachineName, which is the local computer and not the remote
            // connection.
            AddVariable("MY_MACHINE_NAME", GlobalGroupName, UIResources.lblVariableMachineName, new[] { VariableMode.Global }, (connection, parent, uri, isAddhoc) => GetMachineName(), true, true, true);

            // When the data source supports its own settings and those forbid the username
            // variable, the token expands to empty; otherwise the session state's user name is
            // used. These data source variables pass only two booleans, so FormatGlobal does not
            // resolve them.
            AddVariable("DATA_SOURCE_USERNAME", GlobalGroupName, UIResources.lblVariableDataSourceUsername, new[] { VariableMode.Global }, (connection, parent, uri, isAddhoc) => ConnectionService.DataSource.IsDataSourceSettingsSupported && !ConnectionService.DataSourceSettings.AllowDatasourceUsernameVariable ? string.Empty : DataSourceService.CurrentSessionState.UserName, true, true);
            AddVariable("DATA_SOURCE_NAME", GlobalGroupName, UIResources.lblVariableDataSourceName, new[] { VariableMode.Global }, (connection, parent, uri, isAddhoc) => ConnectionService.DataSource.Name, true, true);
            // Returns empty when there is no data source, no security object, GetUser throws, or
            // GetUser returns null. Exceptions from GetUser are swallowed so expansion continues;
            // otherwise the account email is returned.
            AddVariable("DATA_SOURCE_USERPROFILE_EMAIL", GlobalGroupName, UIResources.lblVariableDataSourceUserProfileEmail, new[] { VariableMode.Global }, (connection, parent, uri, isAddhoc) =>
            {
                if (ConnectionService.DataSource == null) { return String.Empty; }

                if (ConnectionService.DataSource.Security == null)
                {
                    return string.Empty;
                }

                // Starts as null so that a throwing GetUser call falls through to the empty-string
                // return below.
                UserEntity user = null;

                try
                {
                    user = ConnectionService.DataSource.Security.GetUser();
                }
                // ReSharper disable once EmptyGeneralCatchClause
                catch
                {

                }
                if (user == null)
                {
                    return string.Empty;
                }
                return user.UserAccount.Email;
            }, true, true);

            // Uses the same guard sequence as the email variable, but reads the profile's first
            // name.
            AddVariable("DATA_SOURCE_USERPROFILE_FIRSTNAME", GlobalGroupName, UIResources.lblVariableDataSourceUserProfileFirstName, new[] { VariableMode.Global }, (connection, parent, uri, isAddhoc) =>
            {
                if (ConnectionService.DataSource == null) { return String.Empty; }

                if (ConnectionService.DataSource.Security == null)
                {
                    return string.Empty;
                }

                UserEntity user = null;

                try
                {
                    user = ConnectionService.DataSource.Security.GetUser();
                }
                // ReSharper disable once EmptyGeneralCatchClause
                catch
                {

                }
                if (user == null)
                {
                    return string.Empty;
                }
                return user.UserProfile.FirstName;
            }, true, true);

            // Same guard sequence as the other profile variables; reads the last name from the
            // profile.
            AddVariable("DATA_SOURCE_USERPROFILE_LASTNAME", GlobalGroupName, UIResources.lblVariableDataSourceUserProfileLastName, new[] { VariableMode.Global }, (connection, parent, uri, isAddhoc) =>
            {
                if (ConnectionService.DataSource == null) { return String.Empty; }

                if (ConnectionService.DataSource.Security == null)
                {
                    return string.Empty;
                }

                UserEntity user = null;

                try
                {
                    user = ConnectionService.DataSource.Security.GetUser();
                }
                // ReSharper disable once EmptyGeneralCatchClause
                catch
                {

                }
                if (user == null)
                {
                    return string.Empty;
                }
                return user.UserProfile.LastName;
            }, true, true);

            // Same guard sequence; reads the phone number from the profile.
            AddVariable("DATA_SOURCE_USERPROFILE_PHONE", GlobalGroupName, UIResources.lblVariableDataSourceUserProfilePhone, new[] { VariableMode.Global }, (connection, parent, uri, isAddhoc) =>
            {
                if (ConnectionService.DataSource == null) { return String.Empty; }

                if (ConnectionService.DataSource.Security == null)
                {
                    return string.Empty;
                }

                UserEntity user = null;

                try
                {
                    user = ConnectionService.DataSource.Security.GetUser();
                }
                // ReSharper disable once EmptyGeneralCatchClause
                catch
                {

                }
                if (user == null)
                {
                    return string.Empty;
                }
                return user.UserProfile.Phone;
            }, true, true);

            // Gated like DATA_SOURCE_USERNAME, but by the domain permission flag and returning the
            // session domain.
            AddVariable("DATA_SOURCE_DOMAIN", GlobalGroupName, UIResources.lblVariableDataSourceDomain, new[] { VariableMode.Global }, (connection, parent, uri, isAddhoc) => ConnectionService.DataSource.IsDataSourceSettingsSupported && !ConnectionService.DataSourceSettings.AllowDatasourceDomainVariable ? string.Empty : DataSourceService.CurrentSessionState.Domain, true, true);
            // Gated by the password permission flag. When allowed, the session's secure string is
            // converted to plain text by StringUtils.FromSecureString.
            AddVariable("DATA_SOURCE_PASSWORD", GlobalGroupName, UIResources.lblVariableDataSourcePassword, new[] { VariableMode.Global }, (connection, parent, uri, isAddhoc) => ConnectionService.DataSource.IsDataSourceSettingsSupported && !ConnectionService.DataSourceSettings.AllowDatasourcePasswordVariable ? string.Empty : StringUtils.FromSecureString(DataSourceService.CurrentSessionState.Password), true, true);

            // One action serves several modes. The Software, Computer and ComputerTemplate modes
            // read the group details host, and the other modes ask ConnectionTypeManager for the
            // connection's host.
            AddVariable("HOST", "General", UIResources.lblVariableHost, new[] { VariableMode.OnlyCurrent, VariableMode.OnlyParent, VariableMode.Software, VariableMode.Computer, VariableMode.ComputerTemplate }, (connection, mode, uri, isAddhoc) =>
            {
                // IsComputer counts Software as a computer mode too, so all three of those modes
                // take this branch.
                if (IsComputer(mode))
                {
                    return connection.GroupDetails.Host;
                }

                // An empty or null host is returned as is, with no $NAME$ handling.
                string retVal = ConnectionTypeManager.GetHost(connection);

                if (string.IsNullOrEmpty(retVal))
                {
                    return retVal;
                }

                // A host can embed $NAME$. With host "$NAME$.corp.local" and expanded name
                // "web01", the result is "web01.corp.local"; the inserted name goes through
                // Replace's encoding.
                if (retVal.Contains("$NAME$"))
                {
                    retVal = Replace(retVal, "$NAME$", () =>
                    {
                        return connection.NameExpanded;
                    });
                }

                return retVal;
            }, true, true);

            AddVariable("ALTERNATE_HOST", "General", UIResources.lblVariableAlternateHosts, new[] { VariableMode.OnlyCurrent, VariableMode.OnlyParent }, (connection, parent, uri, isAddhoc) => connection.AlternateHosts, true, true);

            // Follows the HOST logic step for step, then keeps only the first dot-separated label
            // through GetHostWithoutDomain.
            AddVariable("HOST_WITHOUT_DOMAIN", "General", UIResources.lblVariablehostWithoutDomain, new[] { VariableMode.OnlyCurrent, VariableMode.OnlyParent, VariableMode.Software, VariableMode.Computer, VariableMode.ComputerTemplate }, (connection, mode, uri, isAddhoc) =>
            {
                if (IsComputer(mode))
                {
                    return GetHostWithoutDomain(connection.GroupDetails.Host);
                }

                string retVal = ConnectionTypeManager.GetHost(connection);

                if (string.IsNullOrEmpty(retVal))
                {
                    return retVal;
                }

                if (retVal.Contains("$NAME$"))
                {
                    retVal = Replace(retVal, "$NAME$", () =>
                    {
                        return connection.NameExpanded;
                    });
                }

                // Continuing the HOST example, "web01.corp.local" becomes "web01".
                return GetHostWithoutDomain(retVal);
            }, true, true);

            // In computer modes the group IP is preferred only when it is non-empty. Otherwise the
            // information IP is used, and HostIP is the fallback when that is empty too.
            AddVariable("IP", "General", UIResources.lblVariableIP, new[] { VariableMode.OnlyCurrent, VariableMode.OnlyParent, VariableMode.Software, VariableMode.Computer, VariableMode.ComputerTemplate }, (connection, parent, uri, isAddhoc) =>
            {
                if (IsComputer(parent) && !string.IsNullOrEmpty(connection.GroupDetails.IP))
                {
                    return connection.GroupDetails.IP;
                }
                return string.IsNullOrEmpty(connection.MetaInformation.IP) ? connection.HostIP : connection.MetaInformation.IP;
            }, true, true);
            AddVariable("MAC", "General", UIResources.lblVariableMAC, new[] { VariableMode.OnlyCurrent, VariableMode.OnlyParent, VariableMode.Software, VariableMode.Computer, VariableMode.ComputerTemplate }, (connection, parent, uri, isAddhoc) => connection.MetaInformation.MAC, true, true);
            AddVariable("CUSTOM_FIELD1", "Information", string.Format(UIResources.lblVariableCustomFieldX, 1), new[] { VariableMode.Default }, (connection, parent, uri, isAddhoc) => connection.MetaInformation.CustomField1Value, true, true);

            // A linked contact reads the username from the connection found by ContactLinkID. If
            // no such connection exists, the result is empty rather than falling back to this
            // connection's own value.
            AddVariable("CONTACT_USERNAME", "Information", UIResources.lblVariableContactUsername, new[] { VariableMode.OnlyCurrent }, (connection, parent, uri, isAddhoc) =>
            {
                if (connection.MetaInformation.ContactMode == ContactMode.Linked)
                {
                    Connection con = ConnectionService.FindConnection(connection.MetaInformation.ContactLinkID);
                    if (con == null) { return string.Empty; }
                    return con.MetaInformation.ContactUsername;
                }
                return connection.MetaInformation.ContactUsername;
            }, true, true);

            AddVariable("VPN_USERNAME", "General", UIResources.lblVariableVPNUsername, new[] { VariableMode.OnlyCurrent }, (connection, parent, uri, isAddhoc) => connection.VPN.UserName, true, true);

            // When password variables are disallowed on the connection or data source, or during
            // ad hoc expansion, the action returns its own token. The placeholder therefore stays
            // literally in the text instead of being replaced.
            AddVariable("VPN_PASSWORD", "General", UIResources.lblVariableVPNPassword, new[] { VariableMode.OnlyCurrent }, (connection, parent, uri, isAddhoc) =>
            {
                if (!connection.AllowPasswordVariable || ConnectionService.DataSourceSettings.DisablePasswordVariable || isAddhoc)
                {
                    return "$VPN_PASSWORD$";
                }
                return connection.VPN.Password;
            }, true, true);

            AddVariable("VPN_DOMAIN", "General", UIResources.lblVariableVPNDomain, new[] { VariableMode.OnlyCurrent }, (connection, parent, uri, isAddhoc) => connection.VPN.Domain, true, true);

            AddVariable("VPN_HOST", "General", UIResources.lblVariableVPNHost, new[] { VariableMode.OnlyCurrent }, (connection, parent, uri, isAddhoc) => connection.VPN.Name, true, true);

            // Same linked-contact lookup as CONTACT_USERNAME, applied to the domain.
            AddVariable("CONTACT_DOMAIN", "Information", UIResources.lblVariableContactDomain, new[] { VariableMode.OnlyCurrent }, (connection, parent, uri, isAddhoc) =>
            {
                if (connection.MetaInformation.ContactMode == ContactMode.Linked)
                {
                    Connection contactConnection = ConnectionService.FindConnection(connection.MetaInformation.ContactLinkID);
                    if (contactConnection == null) { return string.Empty; }
                    return contactConnection.MetaInformation.ContactDomain;
                }
                return connection.MetaInformation.ContactDomain;
            }, true, true);

            // The password permission check runs before the contact-mode check, so a blocked
            // password leaves "$CONTACT_PASSWORD$" in place even for linked contacts.
            AddVariable("CONTACT_PASSWORD", "Information", UIResources.lblVariableContactPassword, new[] { VariableMode.OnlyCurrent }, (connection, parent, uri, isAddhoc) =>
            {
                if (!connection.AllowPasswordVariable || ConnectionService.DataSourceSettings.DisablePasswordVariable || isAddhoc)
                {
                    return "$CONTACT_PASSWORD$";
                }
                else if (connection.MetaInformation.ContactMode == ContactMode.Linked)
                {
                    // For a linked contact with a missing target connection the result is empty,
                    // not the token.
                    Connection contactConnection = ConnectionService.FindConnection(connection.MetaInformation.ContactLinkID);
                    if (contactConnection == null) { return string.Empty; }
                    return contactConnection.MetaInformation.ContactPassword;
                }
                else
                {
                    return connection.MetaInformation.ContactPassword;
                }
            }, true, true);

            // Several information variables here pass supportAdhoc false, so ad hoc expansion
            // leaves their tokens untouched.
            AddVariable("VIRTUAL_MACHINE_ID", "Information", UIResources.lblVariableVirtualMachineName, new[] { VariableMode.Default }, (connection, parent, uri, isAddhoc) => connection.MetaInformation.VirtualMachineName, true, false, false);
            AddVariable("VIRTUAL_MACHINE_TYPE", "Information", UIResources.lblVariableVirtualMachineType, new[] { VariableMode.OnlyCurrent }, (connection, parent, uri, isAddhoc) => connection.MetaInformation.VirtualMachineType, true, false, false);
            AddVariable("SERIAL", "Information", UIResources.lblVariableSerial, new[] { VariableMode.Default }, (connection, parent, uri, isAddhoc) => connection.MetaInformation.SerialNumber, true, false, false);
            AddVariable("SERVICE_TAG", "Information", UIResources.lblVariableServiceTag, new[] { VariableMode.Default }, (connection, parent, uri, isAddhoc) => connection.MetaInformation.ServiceTag, true, false, false);

            AddVariable("KEYWORDS", "Information", UIResources.lblVariableKeywords, new[] { VariableMode.Default }, (connection, parent, uri, isAddhoc) => connection.MetaInformation.Keywords, true, true);
            AddVariable("TAGS", "Information", UIResources.lblVariableTags, new[] { VariableMode.Default }, (connection, parent, uri, isAddhoc) => connection.MetaInformation.Keywords, true, true);

            AddVariable("MACRO_PASSWORD", "General", UIResources.lblVariableMacroPassword, new[] { VariableMode.OnlyCurrent, VariableMode.OnlyParent }, (connection, parent, uri, isAddhoc) => connection.Events.AfterConnectionTypingMacroPassword, true, false, false);
            // Unlike the VPN and contact passwords, this gate does not look at isAddhoc; only the
            // connection and data source permissions keep the token literal.
            AddVariable("TOOL_PASSWORD", "Tool", UIResources.lblVariableToolPassword, new[] { VariableMode.OnlyCurrent, VariableMode.OnlyParent }, (connection, parent, uri, isAddhoc) =>
            {
                if (!connection.AllowPasswordVariable || ConnectionService.DataSourceSettings.DisablePasswordVariable)
                {
                    return "$TOOL_PASSWORD$";
                }

                // PrepareToolVariables can return a prepared copy, so the local parameter is
                // reassigned and the Prepared fields are read from whatever it returns.
                connection = PrepareToolVariables(connection);

                return connection.Tools.PreparedPassword;
            }, true, false, false);

            // The domain and username variables have no permission gate and always go through
            // PrepareToolVariables.
            AddVariable("TOOL_DOMAIN", "Tool", UIResources.lblVariableToolDomain, new[] { VariableMode.OnlyCurrent, VariableMode.OnlyParent }, (connection, parent, uri, isAddhoc) =>
            {
                connection = PrepareToolVariables(connection);

                return connection.Tools.PreparedDomain;
            }, true, false, false);

            AddVariable("TOOL_USERNAME", "Tool", UIResources.lblVariableToolUsername, new[] { VariableMode.OnlyCurrent, VariableMode.OnlyParent }, (connection, parent, uri, isAddhoc) =>
            {
                connection = PrepareToolVariables(connection);

                return connection.Tools.PreparedUserName;
            }, true, false, false);


            AddVariable("CUSTOM_FIELD2", "Information", string.Format(UIResources.lblVariableCustomFieldX, 2), new[] { VariableMode.Default }, (connection, parent, uri, isAddhoc) => connection.MetaInformation.CustomField2Value, true, true);
            AddVariable("CUSTOM_FIELD3", "Information", string.Format(UIResources.lblVariableCustomFieldX, 3), new[] { VariableMode.Default }, (connection, parent, uri, isAddhoc) => connection.MetaInformation.CustomField3Value, true, true);
            AddVariable("CUSTOM_FIELD4", "Information", string.Format(UIResources.lblVariableCustomFieldX, 4), new[] { VariableMode.Default }, (connection, parent, uri, isAddhoc) => connection.MetaInformation.CustomField4Value, true, true);
            AddVariable("CUSTOM_FIELD5", "Information", string.Format(UIResources.lblVariableCustomFieldX, 5), new[] { VariableMode.Default }, (connection, parent, uri, isAddhoc) => connection.MetaInformation.CustomField5Value, true, true);
            // When ContactLinkID is set and resolves to a connection, that connection's email
            // wins. An unresolved link falls back to this connection's own email. The check is on
            // the link ID, not on ContactMode.
            AddVariable("INFORMATION_EMAIL", "Information", UIResources.lblVariableInformationEmail, new[] { VariableMode.Default }, (connection, parent, uri, isAddhoc) =>
            {
                if (!string.IsNullOrEmpty(connection.MetaInformation.ContactLinkID))
                {
                    Connection con = ConnectionService.FindConnection(connection.MetaInformation.ContactLinkID);
                    if (con != null)
                    {
                        return con.MetaInformation.Email;
                    }
                }
                return connection.MetaInformation.Email;
            }, true, false, false);

            // Same link-first lookup as INFORMATION_EMAIL, for the company field.
            AddVariable("INFORMATION_COMPANY", "Information", UIResources.lblVariableInformationCompany, new[] { VariableMode.Default }, (connection, parent, uri, isAddhoc) =>
            {
                if (!string.IsNullOrEmpty(connection.MetaInformation.ContactLinkID))
                {
                    Connection con = ConnectionService.FindConnection(connection.MetaInformation.ContactLinkID);
                    if (con != null)
                    {
                        return con.MetaInformation.Company;
                    }
                }
                return connection.MetaInformation.Company;
            }, true, true, false);

            AddVariable("INFORMATION_IP", "Information", UIResources.lblVariableInformationIP, new[] { VariableMode.Default }, (connection, parent, uri, isAddhoc) =>
            {
                return connection.MetaInformation.IP;

            }, true, true, false);

            // The second argument to GetHostDomain is the inverse of the ad hoc flag.
            AddVariable("DOMAIN", "General", UIResources.lblVariableDomain, new[] { VariableMode.Default }, (connection, parent, uri, isAddhoc) => ConnectionTypeService.GetHostDomain(connection, !isAddhoc), true, true, false);
            AddVariable("INFORMATION_MACHINE_NAME", "Information", UIResources.lblVariableInformationMachineName, new[] { VariableMode.Default }, (connection, parent, uri, isAddhoc) => connection.MetaInformation.MachineName, true, true, false);
            AddVariable("MACHINE_DOMAIN", "Information", UIResources.lblVariableMachineDomain, new[] { VariableMode.Default }, (connection, parent, uri, isAddhoc) => connection.MetaInformation.Domain, true, false, false);

            // A port of zero or less expands to empty. A positive port uses the invariant culture,
            // so 3389 becomes "3389" under any locale.
            AddVariable("PORT", "General", UIResources.lblVariablePort, new[] { VariableMode.OnlyCurrent, VariableMode.OnlyParent }, (connection, parent, uri, isAddhoc) =>
            {
                int v = connection.HostPort;

                if (v > 0)
                {
                    return v.ToString(CultureInfo.InvariantCulture);
                }

                return string.Empty;
            }, true, true, false);

            // Taken directly from the connection's HostWithPort property, with no separate
            // handling here.
            AddVariable("HOST_WITH_PORT", "General", UIResources.lblVariableHostWithPort, new[] { VariableMode.OnlyCurrent, VariableMode.OnlyParent }, (connection, parent, uri, isAddhoc) => connection.HostWithPort, true, true, false);

            // The clipboard is read only when the token is found in the text being expanded.
            AddVariable("CURRENT_CLIPBOARD", "General", UIResources.lblVariableCurrentClipboard, new[] { VariableMode.Default }, (connection, mode, uri, isAddhoc) => ClipboardService.GetText(), true, true, false);

            AddVariable("APPLICATION_NAME", "General", UIResources.lblVariableApplicationName, new[] { VariableMode.Default }, (connection, mode, uri, isAddhoc) => ApplicationService.ApplicationName, true, true, false);

            AddVariable("REMOTE_MANAGEMENT_SERVER", "General", UIResources.lblVariableRemoteManagementServer, new[] { VariableMode.OnlyCurrent }, (connection, mode, uri, isAddhoc) => connection.MetaInformation.ServerRemoteManagementUrl, true, false, false);
            // Only an absolute URI yields a host. A URL with scheme, host and port gives just the
            // host part, while a relative, empty or unparsable value gives empty.
            AddVariable("REMOTE_MANAGEMENT_SERVER_HOST", "General", UIResources.lblVariableRemoteManagementServerHost, new[] { VariableMode.OnlyCurrent }, (connection, mode, uri, isAddhoc) =>
            {
                Uri uriInstance;
                if (Uri.TryCreate(connection.MetaInformation.ServerRemoteManagementUrl, UriKind.Absolute, out uriInstance))
                {
                    return uriInstance.Host;
                }

                return string.Empty;
            }, true, false, false);

            AddVariable("TAB_TITLE", "Information", UIResources.lblVariableTabTitle, new[] { VariableMode.Default }, (connection, parent, uri, isAddhoc) => connection.TabTitle, true, true);
            AddVariable("DESCRIPTION", "Information", UIResources.lblVariableDescription, new[] { VariableMode.Default }, (connection, parent, uri, isAddhoc) => connection.Description, true, true);
            // In ad hoc expansion the token is kept literally, so no code is generated. Otherwise
            // a code is generated on each substitution.
            AddVariable("ONE_TIME_PASSWORD", "General", UIResources.lblVariableOneTimePassword, new[] { VariableMode.OnlyCurrent }, (connection, mode, uri, isAddhoc) =>
            {
                if (isAddhoc)
                {
                    return "$ONE_TIME_PASSWORD$";
                }
                // Any result other than a successful one, including null, expands to empty.
                var result = OtpHelper.Generate(connection, true);
                if (result != null && OTPResultStatus.Success == result.Status)
                {
                    return result.Code;
                }

                return String.Empty;
            }, true, true);

            // Only the Domain mode is listed, so the host comes from the connection's
            // ActiveDirectoryConsole settings in that context.
            AddVariable("CONTROLLER", "Domain", UIResources.lblVariableDomainController, new[] { VariableMode.Domain }, (connection, mode, uri, isAddhoc) => connection.ActiveDirectoryConsole.Host, true, true);
            AddVariable("CUSTOM_DNS_SERVER", "General", UIResources.lblVariableCustomDNSServer, new[] { VariableMode.Default }, (connection, mode, uri, isAddhoc) => connection.CustomDnsServer, true, true);
        }

        /// <summary>
        /// True for Computer, ComputerTemplate and Software, and false for every other mode. HOST,
        /// HOST_WITHOUT_DOMAIN and IP use it to choose group details over the connection's own
        /// fields.
        /// </summary>
        private static bool IsComputer(VariableMode variableMode)
        {
            switch (variableMode)
            {
                case VariableMode.Computer:
                case VariableMode.ComputerTemplate:
                    return true;
            }

            return variableMode == VariableMode.Software;
        }


        /// <summary>
        /// ToArray hands out a snapshot, so callers cannot add to or remove from the registry
        /// through this property.
        /// </summary>
        public static EnvironmentVariableDefinition[] EnvironmentVariables => environmentVariables.ToArray();

        /// <summary>
        /// Built fresh from the process environment on every read. Each name is wrapped as %NAME%,
        /// so HOME becomes "%HOME%".
        /// </summary>
        public static UnixEnvironmentVariableDefinition[] UnixEnvironmentVariables
        {
            get
            {
                List<UnixEnvironmentVariableDefinition> environmentVariables = new List<UnixEnvironmentVariableDefinition>();
                try
                {
                    // Any exception while listing or casting is logged. The entries added before
                    // it are still returned, so the result can be partial.
                    foreach (System.Collections.DictionaryEntry de in Environment.GetEnvironmentVariables())
                    {
                        // The key and value are cast to string, which is what
                        // Environment.GetEnvironmentVariables yields for each entry.
                        string name = string.Format("%{0}%", (string)de.Key);
                        string value = (string)de.Value;
                        environmentVariables.Add(new UnixEnvironmentVariableDefinition(name, value));
                    }
                }
                catch (Exception ex)
                {
                    LogManager.LogError(ex);
                }

                return environmentVariables.ToArray();
            }
        }

        /// <summary>
        /// Literal token strings shared with the replacement code below. Changing one changes which
        /// text ReplaceVariables, ReplaceParentVariables or the import helpers match.
        /// </summary>
        public static string HostParentVariable { get; } = "$PARENT_HOST$";

        public static string HostVariable { get; } = "$HOST$";

        public static string HostWithoutDomainVariable { get; } = "$HOST_WITHOUT_DOMAIN$";

        public static string PasswordParentVariable { get; } = "$PARENT_PASSWORD$";

        public static string RemoteManagementServerHostVariable { get; } = "$REMOTE_MANAGEMENT_SERVER_HOST$";

        public static string UserNameParentVariable { get; } = "$PARENT_USERNAME$";

        public static string UserNameVariable { get; } = "$USERNAME$";

        /// <summary>
        /// A snapshot copy of the registry, in registration order.
        /// </summary>
        public static VariableDefinition[] Variables => variables.ToArray();

        /// <summary>
        /// Registers a definition that cannot be expanded by FormatGlobal, because the last
        /// constructor argument is false. When checkForDuplicateName is set and a definition with
        /// exactly the same Name exists, nothing is added and null is returned.
        /// </summary>
        public static VariableDefinition AddCustomVariable(string name, string groupName, string description, VariableMode[] supportedMode, ProcessVariableAction action, bool visible, bool supportAdhoc, bool checkForDuplicateName)
        {
            // The comparison is ordinal and case-sensitive, so "Foo" and "FOO" count as different
            // names.
            if (checkForDuplicateName && variables.Any(definition => definition.Name == name))
            {
                return null;
            }

            // Added at the end, so a custom variable is expanded after every built-in definition.
            VariableDefinition definition = new VariableDefinition(name, groupName, description, supportedMode, action, visible, supportAdhoc, false);
            variables.Add(definition);

            return definition;
        }

        /// <summary>
        /// Add a new variable definition
        /// </summary>
        public static VariableDefinition AddVariable(string name, string groupName, string description, VariableMode[] supportedMode, ProcessVariableAction action)
        {
            // The short overload registers a visible definition that supports neither ad hoc nor
            // global expansion.
            return AddVariable(name, groupName, description, supportedMode, action, true, false, false);
        }

        /// <summary>
        /// Add a new variable definition
        /// </summary>
        public static VariableDefinition AddVariable(string name, string groupName, string description, VariableMode[] supportedMode, ProcessVariableAction action, bool visible, bool supportAdhoc, bool supportGlobal = false)
        {
            // No duplicate check is made here. Because GetVariablesForMode uses Dictionary.Add,
            // two definitions that format to the same name in one mode make that listing throw
            // ArgumentException.
            VariableDefinition definition = new VariableDefinition(name, groupName, description, supportedMode, action, visible, supportAdhoc, supportGlobal);
            variables.Add(definition);

            return definition;
        }

        /// <summary>
        /// Expands every variable anywhere in a connection by serializing it to text, replacing
        /// tokens, and loading a new Connection from the result. A null input gives null, and so
        /// does text that fails to load.
        /// </summary>
        public static Connection ApplyVariables(bool isUri, bool isAddhoc, Connection connection, int nesting = 0)
        {
            if (connection == null)
            {
                return null;
            }

            // The add-on properties are handled as a separate string. After loading they are
            // assigned back explicitly, so the expanded copy is what the result carries.
            string serializedText = SerializationManager.SaveObjectToString(connection);
            string properties = connection.AddOn.Properties;

            // Without any "$" or "%" the same instance is returned, not a copy, so callers cannot
            // assume the result is independent of the input.
            if (!serializedText.Contains("$") &&
                !serializedText.Contains("%") &&
                !properties.Contains("$") &&
                !properties.Contains("%"))
            {
                return connection;
            }

            // The snapshot is taken from the original connection before replacement and reapplied
            // to the reloaded one, so whatever it carries comes from the original and not from the
            // text round trip.
            ConnectionSubData subData = new ConnectionSubData(connection);

            // Both strings start at nesting + 1, which leaves less depth for recursive
            // re-expansion inside ReplaceVariables.
            properties = ReplaceVariables(properties, isUri, isAddhoc, connection, nesting + 1);
            serializedText = ReplaceVariables(serializedText, isUri, isAddhoc, connection, nesting + 1);

            // Substituted values went through Replace's StringUtils.XmlEncode step before being
            // spliced into this text, which is then parsed back.
            Connection connectionResult = SerializationManager.LoadObjectFromString<Connection>(serializedText, false);

            if (connectionResult == null)
            {
                return null;
            }

            subData.Restore(connectionResult);

            connectionResult.AddOn.Properties = properties;

            return connectionResult;
        }

        /// <summary>
        /// Expands only the group details connection string. Without tokens the input instance is
        /// returned; otherwise a clone gets the expanded string, and the original is left
        /// unchanged.
        /// </summary>
        public static Connection ApplyVariablesForConnectionString(bool isUri, bool isAddhoc, Connection connection, int nesting = 0)
        {
            if (connection == null)
            {
                return null;
            }

            string connectionString = connection.GroupDetails.ConnectionString;

            if (!connectionString.Contains("$") && !connectionString.Contains("%"))
            {
                return connection;
            }

            Connection connectionResult = ConnectionService.CloneConnection(connection, false);

            // The clone is the expansion context, so any variable actions read the clone's values.
            connectionString = ReplaceVariables(connectionString, isUri, isAddhoc, connectionResult, nesting + 1);

            connectionResult.GroupDetails.ConnectionString = connectionString;

            return connectionResult;
        }

        /// <summary>
        /// A coarse test: any "$" or "%" counts, so "50%" returns true. Null and empty give false.
        /// </summary>
        public static bool ContainsVariable(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            return text.Contains("$") || text.Contains("%");
        }

        /// <summary>
        /// Writes every mode's variables, except Default and None, plus the environment examples,
        /// to Variables.csv in the user's temp folder, overwriting that path.
        /// </summary>
        public static void DumpVariables()
        {
            Csv csv = new Csv();

            csv.AddRow("GroupName", "Name", "Description");

            foreach (VariableMode value in Enum.GetValues(typeof(VariableMode)))
            {
                switch (value)
                {
                    case VariableMode.Default:
                    case VariableMode.None:
                        break;
                    default:
                        // GetVariablesForMode throws if two entries format to the same name in
                        // this mode, which would abort the dump.
                        Dictionary<string, string> variablesForMode = GetVariablesForMode(value);
                        foreach (KeyValuePair<string, string> item in variablesForMode)
                        {
                            csv.AddRow(value.ToString(), item.Key, item.Value);
                        }

                        break;
                }
            }

            foreach (EnvironmentVariableDefinition variable in EnvironmentVariables)
            {
                csv.AddRow("EnvironmentVariable", variable.Name, variable.Example);
            }

            csv.WriteToFile(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "Variables.csv"));
        }

        public static OptionVariable EditCustomVariableOption(OptionVariable variable)
        {
            return EditCustomVariableOption(variable, null);
        }

        /// <summary>
        /// Defers to Environment.ExpandEnvironmentVariables, which leaves unknown %NAME% markers as
        /// they are. On any exception, including a null input, the failure is logged at debug level
        /// and the input is returned unchanged.
        /// </summary>
        public static string ExpandEnvironmentVariables(string value)
        {
            try
            {
#pragma warning disable CA1416 // Validate platform compatibility
                return Environment.ExpandEnvironmentVariables(value);
#pragma warning restore CA1416 // Validate platform compatibility
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex);
                return value;
            }
        }

        /// <summary>
        /// Environment variables are expanded first and global variables second. A %NAME% whose
        /// value contains a $...$ token is therefore also resolved by FormatGlobal.
        /// </summary>
        public static string ExpandVariables(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            value = ExpandEnvironmentVariables(value);
            value = VariableManager.FormatGlobal(value);

            return value;
        }

        /// <summary>
        /// Forces ad hoc mode. Replace uses it to re-expand action results that contain "$",
        /// passing the incremented nesting so recursion stops once ReplaceVariables sees nesting
        /// above 5.
        /// </summary>
        public static string FormatAddhoc(string str, bool isUri, Connection connection, int nesting = 0)
        {
            return ReplaceVariables(str, isUri, true, connection, nesting);
        }

        /// <summary>
        /// Expands text that has no connection. The order is deprecated-name rewrite, then data
        /// source variables, then option variables, then definitions registered with supportGlobal.
        /// Data source variables come first, so they win over an option variable with the same
        /// name.
        /// </summary>
        public static string FormatGlobal(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            // Only "$" tokens are handled here; "%" markers are left for
            // ExpandEnvironmentVariables.
            if (!value.Contains("$"))
            {
                return value;
            }

            value = ReplaceDeprecatedVariables(value);

            // Entries with an empty name or empty value are skipped, so an empty value leaves the
            // token in the text.
            foreach (DataSourceVariable variable in DataSourceService.DataSourceSettings.DataSourceVariables)
            {
                if (string.IsNullOrEmpty(variable.Name)) { continue; }
                if (string.IsNullOrEmpty(variable.Value)) { continue; }

                value = Replace(value, variable.Name, () =>
                {
                    return variable.Value;
                });
            }

            foreach (OptionVariable variable in OptionService.Options.VariablesArray)
            {
                if (string.IsNullOrEmpty(variable.Name)) { continue; }
                // The emptiness check is on SafeValue, while the substituted text is Value.
                if (string.IsNullOrEmpty(variable.SafeValue)) { continue; }

                value = Replace(value, variable.Name, () =>
                {
                    return variable.Value;
                });
            }


            foreach (VariableDefinition definition in variables)
            {
                if (!definition.SupportGlobal)
                {
                    continue;
                }

                // The connection passed is null, so a global action must not read its connection.
                // If the result contains "$", FormatAddhoc is called with that null connection and
                // ReplaceVariables returns the result unchanged.
                value = VariableManager.Replace(value, definition.GetVariableName(VariableMode.OnlyCurrent), definition.Action, null, VariableMode.OnlyCurrent, false, false, 0);
            }

            return value;
        }

        /// <summary>
        /// URI flavour of ReplaceVariables: group paths use forward slashes and the password is
        /// resolved when allowed.
        /// </summary>
        public static string FormatUri(string str, Connection connection)
        {
            return ReplaceVariables(str, true, false, connection, 0, true);
        }

        /// <summary>
        /// Fixed tokens that ReplaceVariables resolves itself rather than through definitions;
        /// listed for display under OnlyCurrent.
        /// </summary>
        public static Dictionary<string, string> GetDefaultVariables()
        {
            return new Dictionary<string, string>
            {
                {"$QUICK_CONNECT$", UIResources.lblVariableQuickConnect},
                {"$USERNAME$", UIResources.lblVariableUsername},
                {"$PASSWORD$", UIResources.lblVariablePassword},
                {"$SESSION_ID$", UIResources.lblVariableCurrentSessionID},
                {"$DATA_SOURCE_ID$", UIResources.lblVariableDataSourceID},
                {"$DYNAMIC_PORT$", UIResources.lblVariableDynamicPort},
                {"$GROUP$", UIResources.lblVariableFolder}
            };
        }

        /// <summary>
        /// Returns the text before the first dot: "server01.corp.local" gives "server01" and
        /// "server01" stays as it is. An input starting with a dot, such as ".corp", is returned
        /// whole, and null or empty gives empty.
        /// </summary>
        public static string GetHostWithoutDomain(string host)
        {
            if (string.IsNullOrEmpty(host))
            {
                return string.Empty;
            }

            string[] splittedHost = host.Split(new[] { "." }, StringSplitOptions.None);
            if (!splittedHost.Any())
            {
                return host;
            }

            string retVal = splittedHost[0];
            if (string.IsNullOrEmpty(retVal))
            {
                return host;
            }

            return retVal;
        }

        /// <summary>
        /// Display descriptions for the tokens resolved by ResolveLinkedOwnerVariables.
        /// </summary>
        public static Dictionary<string, string> GetLinkedOwnerVariables()
        {
            return new Dictionary<string, string>
            {
                {"$LINKED_OWNER_NAME$", "Return the name of the connection using this entry"},
                {"$LINKED_OWNER_GROUP$", "Return the group of the connection using this entry"},
                {"$LINKED_OWNER_HOST$", "Return the host of the connection using this entry"},
                {"$LINKED_OWNER_ROOT_GROUP$", "Return the root group of the connection using this entry"},
            };
        }

        /// <summary>
        /// Display descriptions for a subset of the parent tokens; ReplaceParentVariables also
        /// handles $PARENT_HOST$ and $PARENT_DOMAIN$.
        /// </summary>
        public static Dictionary<string, string> GetParentVariables()
        {
            return new Dictionary<string, string>
            {
                {"$PARENT_USERNAME$", "Return the user name from the parent configured credentials"},
                {"$PARENT_PASSWORD$", "Return the password from the parent configured credentials. It's only available when enabled in the parent advanced options"},
                {"$PARENT_SESSION_ID$", "Return the parent session id (guid)"},
            };
        }

        /// <summary>
        /// Builds a display map from formatted name to description for one mode. Registered
        /// definitions come first, then the fixed default tokens for OnlyCurrent or the parent
        /// tokens for OnlyParent. Any duplicate key throws ArgumentException from Dictionary.Add.
        /// </summary>
        public static Dictionary<string, string> GetVariablesForMode(VariableMode variableMode)
        {
            Dictionary<string, string> variableHash = new Dictionary<string, string>();

            foreach (VariableDefinition item in Variables)
            {
                if (item.IsSupportedMode(variableMode))
                {
                    variableHash.Add(item.GetFormatedName(variableMode), item.Description);
                }
            }

            if (variableMode == VariableMode.OnlyCurrent)
            {
                foreach (KeyValuePair<string, string> item in GetDefaultVariables())
                {
                    variableHash.Add(item.Key, item.Value);
                }
            }

            if (variableMode == VariableMode.OnlyParent)
            {
                foreach (KeyValuePair<string, string> item in GetParentVariables())
                {
                    variableHash.Add(item.Key, item.Value);
                }
            }

            return variableHash;
        }

        /// <summary>
        /// True only when the text contains "$HOST$", the one token ReplaceImportVariables fills
        /// in.
        /// </summary>
        public static bool HasImportVariables(string value)
        {
            return !string.IsNullOrEmpty(value) && value.Contains(HostVariable);
        }

        public static bool HasVariables(string value)
        {
            return !string.IsNullOrEmpty(value) && (value.Contains("$") || value.Contains("%"));
        }

        /// <summary>
        /// Replaces "$HOST$" with the given computer name, passed through StringUtils.XmlEncode.
        /// The lambda runs only if the token is present.
        /// </summary>
        public static string ReplaceImportVariables(string value, string computer)
        {
            return Replace(value, HostVariable, () => computer);
        }

        /// <summary>
        /// Resolves only "$PARENT_" tokens. Registered parent-mode definitions run first, then
        /// password, username, host, domain and session ID. With no parent found, or the password
        /// not allowed, those tokens stay in the text.
        /// </summary>
        public static string ReplaceParentVariables(string value, Connection connection, bool isAddhoc)
        {
            if (connection == null || string.IsNullOrEmpty(value))
            {
                return value;
            }

            if (value.Contains("$PARENT_"))
            {
                // The same parent lookup as ReplaceVariables, with the second argument true in
                // both.
                Connection parent = ConnectionService.FindParent(connection, true);
                value = ProcessParentVariables(value, connection, parent, isAddhoc, 0);

                // The parent password is filled only when the parent allows it, the data source
                // does not disable it, and the call is not ad hoc.
                if (parent != null && parent.AllowPasswordVariable && !ConnectionService.DataSourceSettings.DisablePasswordVariable && !isAddhoc)
                {
                    value = Replace(value, PasswordParentVariable, () =>
                    {
                        return ConnectionService.ExtractPassword(parent, true);
                    });
                }

                if (parent != null)
                {
                    // Ad hoc expansion uses the parent's stored HostUserName. Otherwise
                    // ConnectionService.ExtractUserName supplies it.
                    if (value.Contains(UserNameParentVariable))
                    {
                        if (isAddhoc)
                        {
                            value = Replace(value, UserNameParentVariable, () =>
                            {
                                return parent.HostUserName;
                            });
                        }
                        else
                        {
                            value = Replace(value, UserNameParentVariable, () =>
                            {
                                return ConnectionService.ExtractUserName(parent, true);
                            });
                        }
                    }

                    value = Replace(value, "$PARENT_HOST$", () =>
                    {
                        return parent.Host;
                    });
                    value = Replace(value, "$PARENT_DOMAIN$", () =>
                    {
                        return parent.HostDomain;
                    });
                    value = Replace(value, "$PARENT_SESSION_ID$", () =>
                    {
                        return parent.ID.ToString();
                    });
                }
            }

            return value;
        }

        /// <summary>
        /// Convenience overload for non-URI, non-ad hoc expansion. A null connection returns the
        /// text unchanged before any work is done.
        /// </summary>
        public static string ReplaceVariables(string value, Connection connection, int nesting = 0, bool resolvePassword = true)
        {
            if (connection == null)
            {
                return value;
            }

            return ReplaceVariables(value, false, false, connection, nesting, resolvePassword);
        }

        /// <summary>
        /// Main expansion path. With "$" present it runs ProcessVariables, then the fixed tokens in
        /// a set order, and finally expands %NAME% markers unless ad hoc or a jump connection. Null
        /// connection, empty text, or nesting above 5 returns the input unchanged.
        /// </summary>
        public static string ReplaceVariables(string value, bool isUri, bool isAddhoc, Connection connection, int nesting = 0, bool resolvePassword = true, bool resolveDynamicPort = false)
        {
            // The depth guard for re-expansion. Starting at 0 the chain goes ProcessVariables 1,
            // Replace 2, FormatAddhoc 3, ReplaceVariables 3, ProcessVariables 4, Replace 5, then
            // ReplaceVariables 6, which returns immediately.
            if (nesting > 5)
            {
                return value;
            }

            if (connection == null || string.IsNullOrEmpty(value))
            {
                return value;
            }

            if (value.Contains("$"))
            {
                // The parent is looked up once and used for both the registered parent-mode
                // definitions and the fixed parent tokens below.
                Connection parent = ConnectionService.FindParent(connection, true);

                // Registered definitions run before the fixed tokens, so a definition's result
                // that contains, for example, "$SESSION_ID$" is still filled in by the steps
                // below.
                value = ProcessVariables(value, isUri, isAddhoc, connection, parent, nesting + 1);

                // Needs the connection to allow it, the data source not to disable it, a non ad
                // hoc call and resolvePassword; otherwise "$PASSWORD$" stays literal.
                if (connection.AllowPasswordVariable && !ConnectionService.DataSourceSettings.DisablePasswordVariable && !isAddhoc && resolvePassword)
                {
                    value = Replace(value, "$PASSWORD$", () =>
                    {
                        return ConnectionService.ExtractPassword(connection, true);
                    });
                }

                // Off by default, so "$DYNAMIC_PORT$" survives ordinary expansion and is resolved
                // only through ResolveDynamicPortVariable.
                if (resolveDynamicPort)
                {
                    value = Replace(value, "$DYNAMIC_PORT$", () =>
                    {
                        return connection.HostPort.ToString();
                    });
                }

                // Same gate as the main password, but checked on the parent and without
                // resolvePassword.
                if (parent != null && parent.AllowPasswordVariable && !ConnectionService.DataSourceSettings.DisablePasswordVariable && !isAddhoc)
                {
                    value = Replace(value, PasswordParentVariable, () =>
                    {
                        return ConnectionService.ExtractPassword(parent, true);
                    });
                }

                if (parent != null)
                {
                    if (value.Contains(UserNameParentVariable))
                    {
                        if (isAddhoc)
                        {
                            value = Replace(value, UserNameParentVariable, () =>
                            {
                                return parent.HostUserName;
                            });
                        }
                        else
                        {
                            value = Replace(value, UserNameParentVariable, () =>
                            {
                                return ConnectionService.ExtractUserName(parent, true);
                            });
                        }
                    }

                    value = Replace(value, "$PARENT_SESSION_ID$", () =>
                    {
                        return parent.ID.ToString();
                    });
                }

                // The remaining fixed tokens are replaced unconditionally, each evaluated only if
                // present.
                value = Replace(value, "$QUICK_CONNECT$", () =>
                {
                    return connection.QuickConnectValue;
                });

                // The username comes from ConnectionTypeManager, not straight from the
                // connection's fields.
                if (value.Contains(UserNameVariable))
                {
                    value = Replace(value, UserNameVariable, () =>
                    {
                        return ConnectionTypeManager.GetHostUserName(connection);
                    });
                }

                value = Replace(value, "$MACHINE_DOMAIN$", () =>
                {
                    return connection.MetaInformation.Domain;
                });

                value = Replace(value, "$SESSION_ID$", () =>
                {
                    return connection.ID.ToString();
                });

                value = Replace(value, "$DATA_SOURCE_ID$", () =>
                {
                    return ConnectionService.DataSource.ID.ToString();
                });

                // URI mode turns group separators into "/": "Clients\Acme" gives "Clients/Acme"
                // for $GROUP$ and "Clients" for $ROOT_GROUP$. A null group gives empty.
                if (isUri)
                {
                    value = Replace(value, "$GROUP$", () =>
                    {
                        return StringUtils.NullToEmpty(connection.Group).Replace(@"\", "/");
                    });

                    value = Replace(value, "$ROOT_GROUP$", () =>
                    {
                        // Splitting on backslash first leaves no backslash in the root segment, so
                        // the following Replace has nothing to change.
                        return StringUtils.NullToEmpty(connection.Group).Split('\\')[0].Replace(@"\", "/");
                    });
                }
                else
                {
                    value = Replace(value, "$GROUP$", () =>
                    {
                        return StringUtils.NullToEmpty(connection.Group);
                    });

                    value = Replace(value, "$ROOT_GROUP$", () =>
                    {
                        return StringUtils.NullToEmpty(connection.Group).Split('\\')[0];
                    });
                }

                value = Replace(value, "$ID$", () =>
                {
                    return connection.ID.ToString();
                });
            }

            // Environment expansion is skipped for ad hoc calls and jump connections, so their
            // %NAME% markers remain in the result.
            if (value.Contains("%") && !isAddhoc && !connection.JumpCommand.IsJump)
            {
                return ExpandEnvironmentVariables(value);
            }

            return value;
        }

        /// <summary>
        /// Round-trips the connection through serialized text with the dynamic port enabled and
        /// password resolution disabled. All other variables are expanded in the same pass. Returns
        /// null when the text fails to load.
        /// </summary>
        public static Connection ResolveDynamicPortVariable(Connection connection)
        {
            ConnectionSubData subData = new ConnectionSubData(connection);

            string serializedText = SerializationManager.SaveObjectToString(connection);

            // The original connection is the expansion context, so $DYNAMIC_PORT$ becomes its
            // current HostPort.
            connection = SerializationManager.LoadObjectFromString<Connection>(ReplaceVariables(serializedText, false, false, connection, 0, false, true), false);
            if (connection == null)
            {
                return null;
            }

            // As in ApplyVariables, the snapshot taken before serialization is reapplied to the
            // reloaded instance.
            subData.Restore(connection);

            return connection;
        }

        /// <summary>
        /// Fills the "$LINKED_OWNER_" tokens from the connection that uses this entry. Null or
        /// empty text, a null owner, or text without the prefix is returned unchanged.
        /// </summary>
        public static string ResolveLinkedOwnerVariables(string value, Connection owner)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            if (owner == null)
            {
                return value;
            }

            if (!value.Contains("$LINKED_OWNER_"))
            {
                return value;
            }

            value = Replace(value, "$LINKED_OWNER_NAME$", () =>
            {
                return owner.NameExpanded;
            });

            value = Replace(value, "$LINKED_OWNER_GROUP$", () =>
            {
                return owner.Group;
            });

            value = Replace(value, "$LINKED_OWNER_HOST$", () =>
            {
                return owner.Host;
            });

            value = Replace(value, "$LINKED_OWNER_ROOT_GROUP$", () =>
            {
                // Root group is the first backslash-separated segment: "A\B\C" gives "A", and an
                // empty group gives empty.
                return string.IsNullOrEmpty(owner.Group) ? string.Empty : owner.Group.Split('\\')[0];

            });

            return value;
        }

        /// <summary>
        /// Prepare credentials only if not already prepared
        /// </summary>
        private static Connection PrepareToolVariables(Connection connection)
        {
            // A non-empty prepared username marks the tool credentials as already prepared. An
            // empty username, even after preparation, triggers preparation again on the next call.
            if (!string.IsNullOrEmpty(connection.Tools.PreparedUserName))
            {
                return connection;
            }

            // With credentials taken from the connection, a copy is prepared with fresh tool
            // settings, and its host credentials become the prepared tool values. The copy is
            // returned, so the caller's original is left unchanged.
            if (connection.Tools.CredentialSource == ToolCredentialSource.Connection)
            {
                connection = connection.Copy();
                // Fresh tool settings are assigned before Prepare, so the copy's tool data is
                // whatever Prepare produces from a new ToolConnection.
                connection.Tools = new ToolConnection();
                connection = ConnectionService.Prepare(connection);

                connection.Tools.PreparedDomain = connection.HostDomain;
                connection.Tools.PreparedPassword = connection.HostPassword;
                connection.Tools.PreparedUserName = connection.HostUserName;

                return connection;
            }

            // Other credential sources are handed the passed connection itself, not a copy, and
            // that same instance is returned.
            SessionToolManager.PrepareCredentials(connection);

            return connection;
        }

        /// <summary>
        /// Runs every definition that supports OnlyParent against the parent. isUri is false, and
        /// nesting goes up by one per call. A null connection, text or parent returns the text
        /// unchanged.
        /// </summary>
        private static string ProcessParentVariables(string value, Connection connection, Connection parent, bool isAddhoc, int nesting)
        {
            if (connection == null || value == null || parent == null)
            {
                return value;
            }

            foreach (VariableDefinition definition in variables)
            {
                if (definition.IsSupportedMode(VariableMode.OnlyParent))
                {
                    value = Replace(value, definition.GetVariableName(VariableMode.OnlyParent), definition.Action, parent, VariableMode.OnlyParent, false, isAddhoc, nesting + 1);
                }
            }

            return value;
        }

        /// <summary>
        /// Order is deprecated-name rewrite, data source variables, option variables, then each
        /// definition in registration order. For each definition the parent form, any group
        /// connection type forms, and the current form are tried in turn.
        /// </summary>
        private static string ProcessVariables(string value, bool isUri, bool isAddhoc, Connection connection, Connection parent, int nesting)
        {
            if (connection == null || value == null)
            {
                return value;
            }

            value = ReplaceDeprecatedVariables(value);

            foreach (DataSourceVariable variable in DataSourceService.DataSourceSettings.DataSourceVariables)
            {
                if (string.IsNullOrEmpty(variable.Name)) { continue; }
                if (string.IsNullOrEmpty(variable.Value)) { continue; }

                value = Replace(value, variable.Name, () =>
                {
                    return variable.Value;
                });
            }

            foreach (OptionVariable variable in OptionService.Options.VariablesArray)
            {
                if (string.IsNullOrEmpty(variable.Name)) { continue; }
                if (string.IsNullOrEmpty(variable.SafeValue)) { continue; }

                value = Replace(value, variable.Name, () =>
                {
                    return variable.Value;
                });
            }

            foreach (VariableDefinition definition in variables)
            {
                // In ad hoc expansion a definition registered without supportAdhoc is skipped in
                // every form, so its tokens stay in the text.
                if (isAddhoc && !definition.SupportAddhoc)
                {
                    continue;
                }

                // The parent form runs only when a parent was found; otherwise parent tokens are
                // left for later steps or remain.
                if (parent != null && definition.IsSupportedMode(VariableMode.OnlyParent))
                {
                    value = Replace(value, definition.GetVariableName(VariableMode.OnlyParent), definition.Action, parent, VariableMode.OnlyParent, isUri, isAddhoc, nesting + 1);
                }

                // Each descriptor with a prefix is tried only when the text contains "$" + prefix
                // + "_", the definition is supported by it, and it finds a context connection. The
                // definition's action then runs against that context in the descriptor's mode.
                foreach (GroupConnectionTypeDescriptor descriptor in GroupConnectionTypeManager.Descriptors)
                {
                    if (string.IsNullOrEmpty(descriptor.VariablePrefix))
                    {
                        continue;
                    }

                    if (!value.Contains("$" + descriptor.VariablePrefix + "_"))
                    {
                        continue;
                    }

                    if (!descriptor.IsVariableSupported(definition))
                    {
                        continue;
                    }

                    Connection context = descriptor.FindVariableContext(connection);

                    if (context != null)
                    {
                        value = Replace(value, descriptor.GetVariableName(definition.Name), definition.Action, context, descriptor.VariableMode, isUri, isAddhoc, nesting + 1);
                    }
                }

                // The current-connection form runs last for each definition, after its parent and
                // group forms.
                if (definition.SupportDefault)
                {
                    value = Replace(value, definition.GetVariableName(VariableMode.OnlyCurrent), definition.Action, connection, VariableMode.OnlyCurrent, isUri, isAddhoc, nesting + 1);
                }
            }

            return value;
        }

        /// <summary>
        /// Sample values for display only; several refer to other markers or placeholders in braces
        /// and are never expanded here.
        /// </summary>
        private static void RegisterEnvironmentVariables()
        {
            environmentVariables.Add(new EnvironmentVariableDefinition("%ALLUSERSPROFILE%", @"C:\ProgramData"));
            environmentVariables.Add(new EnvironmentVariableDefinition("%PROGRAMDATA%", @"C:\ProgramData"));
            environmentVariables.Add(new EnvironmentVariableDefinition("%APPDATA%", @"C:\Users\{username}\AppData\Roaming"));
            environmentVariables.Add(new EnvironmentVariableDefinition("%COMPUTERNAME%", @"{computername}"));
            environmentVariables.Add(new EnvironmentVariableDefinition("%COMMONPROGRAMFILES%", @"C:\Program Files\Common Files"));
            environmentVariables.Add(new EnvironmentVariableDefinition("%COMMONPROGRAMFILES(x86)%", @"C:\Program Files (x86)\Common Files"));
            environmentVariables.Add(new EnvironmentVariableDefinition("%COMSPEC%", @"C:\Windows\System32\cmd.exe"));
            environmentVariables.Add(new EnvironmentVariableDefinition("%HOMEDRIVE%", @"C:"));
            environmentVariables.Add(new EnvironmentVariableDefinition("%HOMEPATH%", @"\Users\{username}"));
            environmentVariables.Add(new EnvironmentVariableDefinition("%LOCALAPPDATA%", @"C:\Users\{username}\AppData\Local"));
            environmentVariables.Add(new EnvironmentVariableDefinition("%LOGONSERVER%", @"\\{domain_logon_server}"));
            environmentVariables.Add(new EnvironmentVariableDefinition("%PATH%", @"C:\Windows\system32;C:\Windows;C:\Windows\System32\Wbem;{plus program paths}"));
            environmentVariables.Add(new EnvironmentVariableDefinition("%PATHEXT%", @".com;.exe;.bat;.cmd;.vbs;.vbe;.js;.jse;.wsf;.wsh;.msc"));
            environmentVariables.Add(new EnvironmentVariableDefinition("%PROGRAMFILES%", @"%SystemDrive%\Program Files"));
            environmentVariables.Add(new EnvironmentVariableDefinition("%PROGRAMFILES(X86)%", @"%SystemDrive%\Program Files (x86) (only in 64-bit version)"));
            environmentVariables.Add(new EnvironmentVariableDefinition("%PROMPT%", @"Code for current command prompt format. Code is usually $P$G {Drive}:\$Recycle.Bin    C:\Recycle.Bin"));
            environmentVariables.Add(new EnvironmentVariableDefinition("%SystemDrive%", @"C:"));
            environmentVariables.Add(new EnvironmentVariableDefinition("%SystemRoot%", @"%SystemDrive%\Windows"));
            environmentVariables.Add(new EnvironmentVariableDefinition("%TMP%", @"%SystemDrive%\Users\{username}\AppData\Local\Temp"));
            environmentVariables.Add(new EnvironmentVariableDefinition("%TEMP%", @"%SystemDrive%\Users\{username}\AppData\Local\Temp"));
            environmentVariables.Add(new EnvironmentVariableDefinition("%USERDOMAIN%", @"{userdomain}"));
            environmentVariables.Add(new EnvironmentVariableDefinition("%USERNAME%", @"{username}"));
            environmentVariables.Add(new EnvironmentVariableDefinition("%USERPROFILE%", @"%SystemDrive%\Users\{username}"));
            environmentVariables.Add(new EnvironmentVariableDefinition("%WINDIR%", @"C:\Windows"));
            environmentVariables.Add(new EnvironmentVariableDefinition("%PUBLIC%", @"%SystemDrive%\Users\Public"));
            environmentVariables.Add(new EnvironmentVariableDefinition("%PROGRAMDATA%", @"%SystemDrive%\ProgramData"));
            environmentVariables.Add(new EnvironmentVariableDefinition("%PSModulePath%", @"%SystemRoot%\system32\WindowsPowerShell\v1.0\Modules\"));
        }

        /// <summary>
        /// Lazy replacement: the value function runs only when the token is present, and its result
        /// goes through StringUtils.XmlEncode. An empty token name leaves the text unchanged.
        /// </summary>
        private static string Replace(string text, string variable, ProcessVariableActionValue action)
        {
            if (string.IsNullOrEmpty(variable) || !text.Contains(variable))
            {
                return text;
            }
            return text.Replace(variable, StringUtils.XmlEncode(action.Invoke()));
        }

        /// <summary>
        /// Replacement for registered definitions. It invokes the action with a context and mode,
        /// encodes the result on most paths, and re-expands any result containing "$" through
        /// FormatAddhoc one nesting level deeper.
        /// </summary>
        private static string Replace(string text, string variable, ProcessVariableAction action, Connection connection, VariableMode variableMode, bool isUri, bool isAddhoc, int nesting)
        {
            if (string.IsNullOrEmpty(variable) || !text.Contains(variable))
            {
                return text;
            }

            string actionResult;

            // Only an ad hoc call at nesting 0 or 1 passes isAddhoc true to the action and skips
            // encoding; every other call passes false and encodes. ReplaceParentVariables reaches
            // here at nesting 1, while ReplaceVariables called at nesting 0 reaches here at
            // nesting 2.
            if (isAddhoc && nesting <= 1)
            {
                actionResult = action(connection, variableMode, isUri, true);
            }
            else
            {
                actionResult = StringUtils.XmlEncode(action(connection, variableMode, isUri, false));
            }

            // A result that maps a token to itself, such as "$VPN_PASSWORD$", is re-expanded until
            // the nesting guard stops it and ends up unchanged.
            if (!string.IsNullOrEmpty(actionResult) && actionResult.Contains("$"))
            {
                actionResult = FormatAddhoc(actionResult, isUri, connection, nesting + 1);
            }

            // Every occurrence of the token is replaced with the same computed value.
            return text.Replace(variable, actionResult);
        }

        /// <summary>
        /// Rewrites the older $DATASOURCE_ID$ spelling to $DATA_SOURCE_ID$ so that the standard
        /// token handling resolves it.
        /// </summary>
        private static string ReplaceDeprecatedVariables(string value)
        {
            return value.Replace("$DATASOURCE_ID$", "$DATA_SOURCE_ID$");
        }

        /// <summary>
        /// Screen sizes are formatted with the invariant culture, so the digits do not depend on
        /// the user's locale.
        /// </summary>
        private static string GetFullScreenHeight()
        {
            return ScreenHelperService.GetMainDestinationScreen().Bounds.Height.ToString(CultureInfo.InvariantCulture);
        }

        private static string GetFullScreenWidth()
        {
            return ScreenHelperService.GetMainDestinationScreen().Bounds.Width.ToString(CultureInfo.InvariantCulture);
        }

        private static string GetLocalIP()
        {
            return PingService.LocalIP;
        }

        private static string GetMachineName()
        {
            return Environment.MachineName;
        }

        private static string GetPublicIP()
        {
            return NetworkUtils.GetPublicIPAddress();
        }

        private static string GetWorkAreaHeight()
        {
            return ScreenHelperService.GetMainDestinationScreen().WorkingArea.Height.ToString(CultureInfo.InvariantCulture);
        }

        private static string GetWorkAreaWidth()
        {
            return ScreenHelperService.GetMainDestinationScreen().WorkingArea.Width.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Signature of a definition's action: the context connection (null under FormatGlobal),
        /// the mode of the current pass, the URI flag and the ad hoc flag decided by Replace.
        /// </summary>
        public delegate string ProcessVariableAction(Connection connection, VariableMode variableMode, bool isUri, bool isAddhoc);

        /// <summary>
        /// Parameterless value function used by the simple Replace overload for fixed tokens.
        /// </summary>
        public delegate string ProcessVariableActionValue();

        public static OptionVariable EditCustomVariableOption(OptionVariable variable, OptionVariable[] referenceOptionVariables)
        {
            return null;
        }
    }
}
