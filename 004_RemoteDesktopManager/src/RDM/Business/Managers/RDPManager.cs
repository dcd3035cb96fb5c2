/*
 * Translates the application's RDP setting enums to and from the plain numbers an RDP client
 * takes, with fallbacks for numbers no enum member defines. One fixed, read-only list of keyboard
 * layouts serves three lookups: a table to choose from, a name by id, and the numeric id parsed
 * from the hex string. The class also builds the stored-credential target for a host and points an
 * entry at the gateway of another entry found by id. It holds no other state, so its methods can
 * be called in any order.
 */
using System;
using System.Globalization;
using System.Linq;
using Core;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>RDP settings as the RDP clients take them: numeric values, keyboard layouts, gateways.</summary>
    public static class RDPManager
    {
        /// <summary>
        /// Each id is an eight-digit hex string: name lookups ignore its case, and
        /// GetKeyboardLayoutId parses it as hex. The row order here is the row order of the table.
        /// Cultures are not unique (two layouts share en-US), so a culture cannot serve as a key.
        /// </summary>
        private static readonly (string Id, string Name, string Culture)[] keyboardLayouts =
        {
            ("00000401", "Arabic (101)", "ar-SA"), ("00000402", "Bulgarian", "bg-BG"), ("00000405", "Czech", "cs-CZ"),
            ("00000406", "Danish", "da-DK"), ("00000407", "German", "de-DE"), ("00000807", "Swiss German", "de-CH"),
            ("00000408", "Greek", "el-GR"), ("00000409", "US", "en-US"), ("00000809", "United Kingdom", "en-GB"),
            ("00020409", "United States-International", "en-US"), ("0000040A", "Spanish", "es-ES"), ("0000080A", "Latin American", "es-MX"),
            ("0000040B", "Finnish", "fi-FI"), ("0000040C", "French", "fr-FR"), ("0000080C", "Belgian French", "fr-BE"),
            ("00001009", "Canadian French", "fr-CA"), ("0000100C", "Swiss French", "fr-CH"), ("0000040D", "Hebrew", "he-IL"),
            ("0000040E", "Hungarian", "hu-HU"), ("0000040F", "Icelandic", "is-IS"), ("00000410", "Italian", "it-IT"),
            ("00000411", "Japanese", "ja-JP"), ("00000412", "Korean", "ko-KR"), ("00000413", "Dutch", "nl-NL"),
            ("00000813", "Belgian (Period)", "nl-BE"), ("00000414", "Norwegian", "nb-NO"), ("00000415", "Polish (Programmers)", "pl-PL"),
            ("00000416", "Portuguese (Brazilian ABNT)", "pt-BR"), ("00000816", "Portuguese", "pt-PT"), ("00000418", "Romanian (Legacy)", "ro-RO"),
            ("00000419", "Russian", "ru-RU"), ("0000041A", "Croatian", "hr-HR"), ("0000041B", "Slovak", "sk-SK"),
            ("0000041D", "Swedish", "sv-SE"), ("0000041E", "Thai Kedmanee", "th-TH"), ("0000041F", "Turkish Q", "tr-TR"),
            ("00000422", "Ukrainian", "uk-UA"), ("00000424", "Slovenian", "sl-SI"), ("00000425", "Estonian", "et-EE"),
            ("00000426", "Latvian", "lv-LV"), ("00000427", "Lithuanian", "lt-LT"), ("00000804", "Chinese (Simplified) - US", "zh-CN"),
            ("00000404", "Chinese (Traditional) - US", "zh-TW")
        };

        /// <summary>The name under which credentials for the host are stored (as Windows names RDP credentials).</summary>
        public static string BuildCredentialTarget(string host)
        {
            // A null host gives the prefix alone; "server1" gives "TERMSRV/server1".
            return "TERMSRV/" + (host ?? string.Empty);
        }

        public static AuthentificationLevel GetAuthentificationLevel(uint authenticationLevel)
        {
            // The uint is cast to int before the check. Only a number that a member defines comes
            // back as that member; any other stored number becomes WarnMe.
            return Enum.IsDefined(typeof(AuthentificationLevel), (int)authenticationLevel)
                ? (AuthentificationLevel)authenticationLevel
                : AuthentificationLevel.WarnMe;
        }

        public static uint GetAuthentificationLevelIntValue(AuthentificationLevel authentificationLevel)
        {
            // For defined members this undoes GetAuthentificationLevel: the enum's own number
            // passes through unchanged.
            return (uint)authentificationLevel;
        }

        /// <summary>The colour depth in bits.</summary>
        public static int GetColorIntValue(ScreenColor color)
        {
            switch (color)
            {
                case ScreenColor.C24Bits:
                    return 24;
                case ScreenColor.C16Bits:
                    return 16;
                case ScreenColor.C15Bits:
                    return 15;
                case ScreenColor.C256:
                    return 8;
                // Any member not listed above, and any undefined value, falls through to 32.
                default:
                    return 32;
            }
        }

        /// <summary>The "keyboardhook" value: 0 on this computer, 1 on the remote computer, 2 in full screen only.</summary>
        public static int GetKeyboardHookIntValue(KeyboardHook hook)
        {
            // The enum's number passes through as is, so the values in the summary hold only while
            // KeyboardHook keeps that numbering.
            return (int)hook;
        }

        /// <summary>The keyboard layouts the RDP session can be given: columns ID, Name, Culture.</summary>
        public static DataTable GetKeyboardLayoutDataTable()
        {
            // A new table is built on each call, so a caller may change or sort it without
            // touching the shared list.
            var table = new DataTable("KeyboardLayouts");
            table.Columns.Add("ID", typeof(string));
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("Culture", typeof(string));
            foreach ((string id, string name, string culture) in keyboardLayouts)
            {
                table.Rows.Add(id, name, culture);
            }

            return table;
        }

        /// <summary>The numeric layout id ("00000409" gives 0x409); 0 when there is none.</summary>
        public static int GetKeyboardLayoutId(string layoutID)
        {
            // Null is read as an empty string, which fails to parse and gives 0, as does any
            // non-hex text; "0000040A" gives 1034. The hex style does not accept a "0x" prefix.
            return int.TryParse(layoutID ?? string.Empty, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int id) ? id : 0;
        }

        public static string GetKeyboardLayoutName(string layoutID)
        {
            if (string.IsNullOrEmpty(layoutID))
            {
                return string.Empty;
            }

            // An id not in the list yields the default tuple, whose Name is null, so the given id
            // is returned as it came. "0000040a" still finds Spanish because case is ignored.
            var layout = keyboardLayouts.FirstOrDefault(k => string.Equals(k.Id, layoutID, StringComparison.OrdinalIgnoreCase));
            return layout.Name ?? layoutID;
        }

        /// <summary>The virtual channel plug-ins to load: none on Linux, where the RDP client brings its own channels.</summary>
        public static string GetRdpPluginDlls()
        {
            return string.Empty;
        }

        public static SoundHook GetSoundHook(int value)
        {
            // A number that no SoundHook member defines falls back to BringToThisComputer.
            return Enum.IsDefined(typeof(SoundHook), value) ? (SoundHook)value : SoundHook.BringToThisComputer;
        }

        /// <summary>The "audiomode" value: 0 on this computer, 1 on the remote computer, 2 none.</summary>
        public static int GetSoundHookIntValue(SoundHook hook)
        {
            return (int)hook;
        }

        /// <summary>Makes the entry go through the gateway of an existing gateway entry.</summary>
        public static void InjectGateway(Connection connection, string gatewayID)
        {
            Connection gateway = ConnectionManager.FindConnection(gatewayID);
            if (connection == null || gateway == null)
            {
                return;
            }

            // The gateway host set on the gateway entry is preferred, and that entry's own host is
            // the fallback, so the gateway entry may be a plain host or one that names its own
            // gateway.
            string host = !string.IsNullOrEmpty(gateway.RDP.GatewayHostname) ? gateway.RDP.GatewayHostname : gateway.Host;
            connection.RDP.GatewayHostname = host;
            connection.RDP.GatewayUsageMethod = RDPGatewayUsageMethod.AlwaysUseAnRDPGateway;
            connection.RDP.GatewayProfileUsageMethod = RDPGatewayProfileUsageMethod.UseExplicitSettings;
            // Only the source of the gateway credentials is copied, not any credentials
            // themselves.
            connection.RDP.GatewayCredentialsSource = gateway.RDP.GatewayCredentialsSource;
        }

        public static ClientSpec ToClientProtocolSpec(RDPClientSpec clientSpec)
        {
            // The cast goes through int, so this holds only while both enums give the same numbers
            // to matching members. Undefined values are not checked.
            return (ClientSpec)(int)clientSpec;
        }
    }
}
