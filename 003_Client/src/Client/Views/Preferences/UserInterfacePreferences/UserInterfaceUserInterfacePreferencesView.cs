/*
 * Edits language, theme and password masking. The constructor fills the language and theme stores,
 * selects the entries matching the current settings and remembers the theme shown at open. The two
 * change handlers show a notice label when the selection differs from what the application started
 * with. Save stores the chosen culture name, theme and mask flag into OptionManager.Options.
 */
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;
using System;

namespace Client.Views.Preferences.UserInterfacePreferences
{
    public class UserInterfaceUserInterfacePreferencesView : BasePreferencesView, ISettingPage
    {
#pragma warning disable CS0649
        [Builder.Object] private readonly Label txtThemeChanges;
        [Builder.Object] private readonly Label txtLanguageChanges;
        [Builder.Object] private readonly ComboBox cbLanguages;
        [Builder.Object] private readonly ComboBox cbTheme;
        [Builder.Object] private readonly CheckButton chkMaskThePassword;
        [Builder.Object] private readonly ListStore languageStore;
        [Builder.Object] private readonly ListStore themeStore;
#pragma warning restore CS0649
        /// <summary>
        /// Theme that was active when the page opened, used by OnThemeChange; it keeps its default
        /// value if no theme matched the stored option.
        /// </summary>
        private LinuxUITheme initialLinuxTheme;

        public UserInterfaceUserInterfacePreferencesView() : this(BuilderHelper.CreateBuilder("Views.Preferences.UserInterfacePreferences.UserInterfaceUserInterfacePreferencesView"))
        {
        }

        private UserInterfaceUserInterfacePreferencesView(Builder builder) : base(
            builder.GetObject("UserInterfaceUserInterfacePreferencesView").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            Name = "userInterface";
            Title = UIResources.butUserInterface;

            foreach (var lang in LocalizationManager.LanguageInfos)
            {
                // Column 0 holds the display text and column 1 the LanguageInfo object; if
                // languageStore is null, the iter falls back to TreeIter.Zero.
                var iter = languageStore?.AppendValues(lang.ToString(), (object)lang) ?? TreeIter.Zero;
                if (lang.CultureName == LocalizationManager.CurrentLanguage)
                {
                    cbLanguages.SetActiveIter(iter);
                }
            }

            EnumHelper.EachLocalizedValue((LinuxUITheme theme, string value) =>
            {
                var iter = themeStore.AppendValues(value, theme);
                if (theme == OptionManager.Options.LinuxTheme)
                {
                    cbTheme.SetActiveIter(iter);
                    initialLinuxTheme = OptionManager.Options.LinuxTheme;
                }
            });


            // Called once directly, with null arguments that they ignore, so the notice labels
            // start in the state that matches the preselected rows.
            OnLanguageChange(null, null);
            OnThemeChange(null, null);

            chkMaskThePassword.Active = OptionManager.Options.SaveViewPasswordMaskPasswordState;
        }

        public bool Save()
        {
            if (cbLanguages.GetActiveIter(out var iterLanguage))
            {
                var lanInfo = (LocalizationManager.LanguageInfo)languageStore.GetValue(iterLanguage, 1);
                // Only the culture name is stored, not the LanguageInfo object.
                OptionManager.Options.CurrentLanguage = lanInfo.CultureName;
            }

            if (cbTheme.GetActiveIter(out var iterTheme))
            {
                OptionManager.Options.LinuxTheme = (LinuxUITheme)themeStore.GetValue(iterTheme, 1);
            }


            OptionManager.Options.SaveViewPasswordMaskPasswordState = chkMaskThePassword.Active;

            return true;
        }

        private void OnThemeChange(object sender, EventArgs args)
        {
            if (cbTheme.GetActiveIter(out var iterTheme))
            {
                // Example: when the page opens on theme A, choosing B shows the label and
                // returning to A hides it again.
                txtThemeChanges.Visible = initialLinuxTheme != (LinuxUITheme)themeStore.GetValue(iterTheme, 1);
            }
        }

        private void OnLanguageChange(object sender, EventArgs args)
        {
            if (cbLanguages.GetActiveIter(out var iterLanguage))
            {
                var lanInfo = (LocalizationManager.LanguageInfo)languageStore.GetValue(iterLanguage, 1);
                // Both sides are compared as normalized culture names, so the label appears when
                // the chosen language differs from InitialCultureInfo.
                txtLanguageChanges.Visible = LocalizationManager
                    .CreateCultureInfo(lanInfo.CultureName).Name != LocalizationManager.InitialCultureInfo.Name;
            }
        }
    }
}
