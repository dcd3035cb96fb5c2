/*
 * Preference page for SSH shell terminals, covering terminal behaviour options in combo boxes,
 * twenty terminal colors in color buttons and the terminal font in a font button. The constructor
 * loads the widgets from a builder layout, fills each combo with localized enum values and
 * preselects the one equal to the stored option. It also copies the stored color strings and font
 * into the buttons. Save reads every widget back into the shared options object. OnRestoreDefaults
 * resets only the color buttons to a fixed palette, and those colors reach the options only once
 * Save runs.
 */
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Properties;
using System;
using Gtk;
using Gdk;
using Daldevel.RemoteDesktopManager.Managers;
using Client.Interfaces;

namespace Client.Views.Preferences.SessionTypePreferences
{
    public class SshShellSessionTypePreferencesView : BasePreferencesView, ISettingPage
    {
        /// <summary>
        /// Shows and edits the terminal font as a Pango font name. The constructor fills it from
        /// the stored family and height, and Save splits it back into those two options.
        /// </summary>
        [Builder.Object]
        private readonly global::Gtk.FontButton butFont;
        [Builder.Object]
        private readonly global::Gtk.ComboBox cbBackspaceKeyMode;
        [Builder.Object]
        private readonly global::Gtk.ComboBox cbCopyMode;
        [Builder.Object]
        private readonly global::Gtk.ComboBox cbDisableKeypadMode;
        [Builder.Object]
        private readonly global::Gtk.ComboBox cbInitialKeypadMode;
        [Builder.Object]
        private readonly global::Gtk.ComboBox cbInteractiveAuthentication;
        [Builder.Object]
        private readonly global::Gtk.ComboBox cbLogOverwriteMode;
        [Builder.Object]
        private readonly global::Gtk.ComboBox cbResetScrollOnDisplay;
        /// <summary>
        /// One color button per terminal color: default foreground and background, cursor and
        /// cursor text, then a normal and a bright variant of eight base colors. The constructor,
        /// Save and OnRestoreDefaults all handle them in the same order.
        /// </summary>
        [Builder.Object]
        private readonly global::Gtk.ColorButton butForeground;
        [Builder.Object]
        private readonly global::Gtk.ColorButton butBackground;
        [Builder.Object]
        private readonly global::Gtk.ColorButton butCursor;
        [Builder.Object]
        private readonly global::Gtk.ColorButton butCursorText;
        [Builder.Object]
        private readonly global::Gtk.ColorButton butBlackNormal;
        [Builder.Object]
        private readonly global::Gtk.ColorButton butBlackBright;
        [Builder.Object]
        private readonly global::Gtk.ColorButton butRedNormal;
        [Builder.Object]
        private readonly global::Gtk.ColorButton butRedBright;
        [Builder.Object]
        private readonly global::Gtk.ColorButton butGreenNormal;
        [Builder.Object]
        private readonly global::Gtk.ColorButton butGreenBright;
        [Builder.Object]
        private readonly global::Gtk.ColorButton butYellowNormal;
        [Builder.Object]
        private readonly global::Gtk.ColorButton butYellowBright;
        [Builder.Object]
        private readonly global::Gtk.ColorButton butBlueNormal;
        [Builder.Object]
        private readonly global::Gtk.ColorButton butBlueBright;
        [Builder.Object]
        private readonly global::Gtk.ColorButton butMagentaNormal;
        [Builder.Object]
        private readonly global::Gtk.ColorButton butMagentaBright;
        [Builder.Object]
        private readonly global::Gtk.ColorButton butCyanNormal;
        [Builder.Object]
        private readonly global::Gtk.ColorButton butCyanBright;
        [Builder.Object]
        private readonly global::Gtk.ColorButton butWhiteNormal;
        [Builder.Object]
        private readonly global::Gtk.ColorButton butWhiteBright;

        public SshShellSessionTypePreferencesView()
            : this(BuilderHelper.CreateBuilder("Views.Preferences.SessionTypePreferences.SshShellSessionTypePreferencesView"))
        {
        }

        private SshShellSessionTypePreferencesView(Builder builder)
            : base(builder.GetObject("SshShellSessionTypePreferencesView").Handle)
        {
            // Assigns the [Builder.Object] fields from the layout, so it must run before any
            // widget field is touched below.
            builder.Autoconnect(this);

            BuilderHelper.Translate(this);

            Name = "SshShell";
            Title = BusinessResources.ConnectionType_SSHShell;
            // Sets the title of the font chooser dialog that the button opens.
            butFont.Title = UIResources.lblTerminalFont;

            // Each predicate picks the entry equal to the currently stored option, so the combo
            // opens on the saved value. Save later reads these combos back from column 1 of their
            // models.
            EnumHelper.PopulateLocalized<DefaultBoolean>(cbResetScrollOnDisplay, value => value == OptionManager.Options.Terminal.ResetScrollOnDisplay);
            EnumHelper.PopulateLocalized<DefaultBoolean>(cbInteractiveAuthentication, value => value == OptionManager.Options.Terminal.InteractiveAuthOnTerminal);
            EnumHelper.PopulateLocalized<TerminalCopyMode>(cbCopyMode, value => value == OptionManager.Options.TerminalCopyMode);
            EnumHelper.PopulateLocalized<TerminalLogOverwriteMode>(cbLogOverwriteMode, value => value == OptionManager.Options.Terminal.LogOverwriteMode);
            EnumHelper.PopulateLocalized<DefaultBoolean>(cbDisableKeypadMode, value => value == OptionManager.Options.Terminal.DisableKeypadMode);
            EnumHelper.PopulateLocalized<TerminalKeypadMode>(cbInitialKeypadMode, value => value == OptionManager.Options.Terminal.KeypadMode);
            EnumHelper.PopulateLocalized<TerminalBackspaceKeyMode>(cbBackspaceKeyMode, value => value == OptionManager.Options.Terminal.BackspaceKeyMode);

            // Stored colors are strings handed to Gdk.RGBA.Parse, which accepts hex forms such as
            // "#BBBBBB". Save writes them back with ToHexColor.
            butForeground.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorDefaultForeground);
            butBackground.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorDefaultBackground);
            butCursor.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorCursorBackground);
            butCursorText.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorCursorForeground);
            butBlackNormal.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorNormalBlack);
            butBlackBright.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorBrightBlack);
            butRedNormal.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorNormalRed);
            butRedBright.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorBrightRed);
            butGreenNormal.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorNormalGreen);
            butGreenBright.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorBrightGreen);
            butYellowNormal.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorNormalYellow);
            butYellowBright.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorBrightYellow);
            butBlueNormal.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorNormalBlue);
            butBlueBright.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorBrightBlue);
            butMagentaNormal.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorNormalMagenta);
            butMagentaBright.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorBrightMagenta);
            butCyanNormal.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorNormalCyan);
            butCyanBright.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorBrightCyan);
            butWhiteNormal.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorNormalWhite);
            butWhiteBright.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorBrightWhite);

            // The font button is set only when a family is stored; otherwise it keeps the font
            // from the layout.
            if (!String.IsNullOrEmpty(OptionManager.Options.Terminal.Font))
            {
                // FontHeight holds the Pango Size written by Save, which is in Pango units (1024
                // per point). Keeping the leading digits turns it into a point count for the font
                // string. For example, 10240 has five digits and becomes "10", 9216 has four and
                // becomes "9", and three or fewer digits are kept whole.
                var height = OptionManager.Options.Terminal.FontHeight.ToString();
                if (height.Length >= 5)
                {
                    height = height.Substring(0, 2);
                }
                else if (height.Length == 4)
                {
                    height = height.Substring(0, 1);
                }
                // Builds a Pango-style description with the family followed by the size, such as
                // "Monospace 10".
                butFont.FontName = $"{OptionManager.Options.Terminal.Font} {height}";
            }
        }

        /// <summary>
        /// Copies every widget back into the shared options and always returns true. Each combo
        /// read gets the option's current value as its fallback, so a combo with no active row
        /// leaves its option unchanged.
        /// </summary>
        public bool Save()
        {
            //Terminal
            OptionManager.Options.Terminal.ResetScrollOnDisplay = this.GetComboValue<DefaultBoolean>(cbResetScrollOnDisplay, 1, OptionManager.Options.Terminal.ResetScrollOnDisplay);
            OptionManager.Options.Terminal.InteractiveAuthOnTerminal = this.GetComboValue<DefaultBoolean>(cbInteractiveAuthentication, 1, OptionManager.Options.Terminal.InteractiveAuthOnTerminal);
            OptionManager.Options.TerminalCopyMode = this.GetComboValue<TerminalCopyMode>(cbCopyMode, 1, OptionManager.Options.TerminalCopyMode);
            OptionManager.Options.Terminal.LogOverwriteMode = this.GetComboValue<TerminalLogOverwriteMode>(cbLogOverwriteMode, 1, OptionManager.Options.Terminal.LogOverwriteMode);
            OptionManager.Options.Terminal.DisableKeypadMode = this.GetComboValue<DefaultBoolean>(cbDisableKeypadMode, 1, OptionManager.Options.Terminal.DisableKeypadMode);
            OptionManager.Options.Terminal.KeypadMode = this.GetComboValue<TerminalKeypadMode>(cbInitialKeypadMode, 1, OptionManager.Options.Terminal.KeypadMode);
            OptionManager.Options.Terminal.BackspaceKeyMode = this.GetComboValue<TerminalBackspaceKeyMode>(cbBackspaceKeyMode, 1, OptionManager.Options.Terminal.BackspaceKeyMode);

            //Terminal Colors
            OptionManager.Options.SSHTerminalColorDefaultForeground = butForeground.Rgba.ToHexColor();
            OptionManager.Options.SSHTerminalColorDefaultBackground = butBackground.Rgba.ToHexColor();
            OptionManager.Options.SSHTerminalColorCursorBackground = butCursor.Rgba.ToHexColor();
            OptionManager.Options.SSHTerminalColorCursorForeground = butCursorText.Rgba.ToHexColor();
            OptionManager.Options.SSHTerminalColorNormalBlack = butBlackNormal.Rgba.ToHexColor();
            OptionManager.Options.SSHTerminalColorBrightBlack = butBlackBright.Rgba.ToHexColor();
            OptionManager.Options.SSHTerminalColorNormalRed = butRedNormal.Rgba.ToHexColor();
            OptionManager.Options.SSHTerminalColorBrightRed = butRedBright.Rgba.ToHexColor();
            OptionManager.Options.SSHTerminalColorNormalGreen = butGreenNormal.Rgba.ToHexColor();
            OptionManager.Options.SSHTerminalColorBrightGreen = butGreenBright.Rgba.ToHexColor();
            OptionManager.Options.SSHTerminalColorNormalYellow = butYellowNormal.Rgba.ToHexColor();
            OptionManager.Options.SSHTerminalColorBrightYellow = butYellowBright.Rgba.ToHexColor();
            OptionManager.Options.SSHTerminalColorNormalBlue = butBlueNormal.Rgba.ToHexColor();
            OptionManager.Options.SSHTerminalColorBrightBlue = butBlueBright.Rgba.ToHexColor();
            OptionManager.Options.SSHTerminalColorNormalMagenta = butMagentaNormal.Rgba.ToHexColor();
            OptionManager.Options.SSHTerminalColorBrightMagenta = butMagentaBright.Rgba.ToHexColor();
            OptionManager.Options.SSHTerminalColorNormalCyan = butCyanNormal.Rgba.ToHexColor();
            OptionManager.Options.SSHTerminalColorBrightCyan = butCyanBright.Rgba.ToHexColor();
            OptionManager.Options.SSHTerminalColorNormalWhite = butWhiteNormal.Rgba.ToHexColor();
            OptionManager.Options.SSHTerminalColorBrightWhite = butWhiteBright.Rgba.ToHexColor();

            //Terminal Fonts
            OptionManager.Options.Terminal.FontHeight = Pango.FontDescription.FromString(butFont.FontName).Size;
            // Together with the line above, this splits the button's font name into family and
            // size. The size is stored in Pango units, which the constructor turns back into
            // points by keeping leading digits.
            OptionManager.Options.Terminal.Font = Pango.FontDescription.FromString(butFont.FontName).Family;
            return true;

        }

        /// <summary>
        /// Builds a Gdk.RGBA from a color string through Gdk.RGBA.Parse; the boolean that Parse
        /// returns is not used.
        /// </summary>
        private Gdk.RGBA GetColorFromString(string colorInformation)
        {
            Gdk.RGBA rgba = new Gdk.RGBA();
            rgba.Parse(colorInformation);
            return rgba;
        }

        /// <summary>
        /// Reads the value in the given column of the combo's ListStore for the active row. It
        /// returns defaultValue when no row is active or the value read is null. Save passes the
        /// option's current value as defaultValue, so in those cases the option keeps what it had.
        /// </summary>
        T GetComboValue<T>(ComboBox cb, int column, T defaultValue)
        {
            TreeIter iter;
            if (cb.GetActiveIter(out iter))
            {
                var store = cb.Model as ListStore;
                var value = (T)store?.GetValue(iter, column);

                if (value == null)
                    return defaultValue;

                return value;
            }
            return defaultValue;
        }

        /// <summary>
        /// Resets only the twenty color buttons to a fixed palette; the combos and the font are
        /// untouched. Nothing reaches the options until Save runs. It is not called within this
        /// class, and its parameters match a GTK signal handler.
        /// </summary>
        void OnRestoreDefaults(object sender, EventArgs args)
        {
            butForeground.Rgba = GetColorFromString("#BBBBBB");
            butBackground.Rgba = GetColorFromString("#000000");
            butCursor.Rgba = GetColorFromString("#00FF00");
            butCursorText.Rgba = GetColorFromString("#000000");
            butBlackNormal.Rgba = GetColorFromString("#000000");
            butBlackBright.Rgba = GetColorFromString("#555555");
            butRedNormal.Rgba = GetColorFromString("#BB0000");
            butRedBright.Rgba = GetColorFromString("#FF5555");
            butGreenNormal.Rgba = GetColorFromString("#00BB00");
            butGreenBright.Rgba = GetColorFromString("#55FF55");
            butYellowNormal.Rgba = GetColorFromString("#BBBB00");
            butYellowBright.Rgba = GetColorFromString("#FFFF55");
            butBlueNormal.Rgba = GetColorFromString("#5555FF");
            butBlueBright.Rgba = GetColorFromString("#0000BB");
            butMagentaNormal.Rgba = GetColorFromString("#BB00BB");
            butMagentaBright.Rgba = GetColorFromString("#FF55FF");
            butCyanNormal.Rgba = GetColorFromString("#00BBBB");
            butCyanBright.Rgba = GetColorFromString("#55FFFF");
            butWhiteNormal.Rgba = GetColorFromString("#BBBBBB");
            butWhiteBright.Rgba = GetColorFromString("#FFFFFF");
        }
    }
}
