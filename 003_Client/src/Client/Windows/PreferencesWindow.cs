/*
 * Builds the preferences window as a stack of paged preference views, one per category, and
 * switches between them from the category toggle handlers. Each page is added under a string name.
 * A toggle handler shows that name without animation and then copies the visible page's title into
 * the window title. Closing asks each page to save in stack order and writes the options only when
 * every page succeeds, while cancelling asks each page to discard its edits.
 */
using System;
using System.Linq;
using Core;
using Daldevel.RemoteDesktopManager.Kernel;
using Client.Helpers;
using Client.Views.Preferences;
using Client.Views.Preferences.AdvancedPreferences;
using Client.Views.Preferences.GeneralPreferences;
using Client.Views.Preferences.SecurityPreferences;
using Client.Views.Preferences.SessionTypePreferences;
using Client.Views.Preferences.UserInterfacePreferences;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Resources;
using Gtk;
using ActionManager = Daldevel.RemoteDesktopManager.Managers.ActionManager;
using ClipboardManager = Daldevel.RemoteDesktopManager.Managers.ClipboardManager;
using OptionManager = Daldevel.RemoteDesktopManager.Managers.OptionManager;
using TreeViewExtension = Client.Helpers.TreeViewExtension;
using UIManager = Daldevel.RemoteDesktopManager.Managers.UIManager;

namespace Client.Windows
{
    public class PreferencesWindow : BaseWindow
    {
        [Builder.Object]
        private readonly Stack stkSettingsCategory;

        public PreferencesWindow() : this(Helpers.BuilderHelper.CreateBuilder("Windows." + nameof(PreferencesWindow))){}

        private PreferencesWindow(Builder builder) : base(builder.GetObject("PreferencesWindow").Handle)
        {
			
            builder.Autoconnect(this);
            this.Translate();

            // The general category always gets the start and close views. On a development
            // computer a cloud view is appended after them.
            BasePreferencesView[] generalPreferences =
            {
                new ApplicationStartGeneralPreferencesView(),
                new ApplicationCloseGeneralPreferencesView()
            };

            if (SystemService.IsDevelopmentComputer)
            {
                // An array can't grow, so it is copied to a list, extended and turned back into an
                // array.
                var temp = generalPreferences.ToList();
                temp.Add(new CloudGeneralPreferencesView());
                generalPreferences = temp.ToArray();
            }

            // These names are the keys that the toggle handlers pass to SetVisibleChildFull, so
            // renaming a page here also requires changing its handler.
            stkSettingsCategory.AddNamed(
                new PagedPreferencesView(UIResources.lblGeneral,
                    generalPreferences
                ), "general");

            stkSettingsCategory.AddNamed(
                new PagedPreferencesView(UIResources.lblUserInterface,
                    new UserInterfaceUserInterfacePreferencesView(),
                    new TreeViewUserInterfacePreferencesView(),
                    new DashboardUserInterfacePreferencesView()
                ), "userInterface");

            stkSettingsCategory.AddNamed(
                new PagedPreferencesView(UIResources.lblSessionType,
                    new RDPSessionTypePreferencesView(),
                    new SshShellSessionTypePreferencesView(),
                    new OthersSessionTypePreferencesView()
                ), "sessionType");

            stkSettingsCategory.AddNamed(
                new PagedPreferencesView(UIResources.lblSecurity,
                    new SecurityPreferencesView()
                ), "securityPreferences");

            stkSettingsCategory.AddNamed(
                new PagedPreferencesView(UIResources.lblAdvanced,
                    new AdvancedPreferencesView()
                ), "advancedPreferences");

            // Sets the initial title from whichever page the stack shows first.
            OnCategoryChange();
        }

        private void OnGeneralToggle(object sender, EventArgs args)
        {
            this.stkSettingsCategory.SetVisibleChildFull("general", StackTransitionType.None);
            this.OnCategoryChange();
        }

        private void OnUserInterfaceToggle(object sender, EventArgs args)
        {
            this.stkSettingsCategory.SetVisibleChildFull("userInterface", StackTransitionType.None);
            this.OnCategoryChange();
        }

        private void OnSessionTypeToggle(object sender, EventArgs args)
        {
            this.stkSettingsCategory.SetVisibleChildFull("sessionType", StackTransitionType.None);
            this.OnCategoryChange();
        }
        private void OnBrowserExtensionToggle(object sender, EventArgs args)
        {
        }

        private void OnSecurityToggle(object sender, EventArgs args)
        {
            this.stkSettingsCategory.SetVisibleChildFull("securityPreferences", StackTransitionType.None);
            this.OnCategoryChange();
        }

        private void OnToolsToggle(object sender, EventArgs args)
        {
        }
        
        private void OnAdvancedToggle(object sender, EventArgs args)
        {
            this.stkSettingsCategory.SetVisibleChildFull("advancedPreferences", StackTransitionType.None);
            this.OnCategoryChange();
        }

        private void OnClose(object sender, EventArgs args)
        {
            foreach (var widget in this.stkSettingsCategory.Children)
            {
                if (widget is PagedPreferencesView page)
                {
                    // Stops at the first page whose Save returns false. The window stays open and
                    // SaveOptions is not called, although pages earlier in the stack have already
                    // run their Save.
                    if (!page.Save())
                        return;
                }
            }

            // This is reached only after every paged view saved successfully, and the window is
            // destroyed afterwards.
            OptionManager.SaveOptions(false);
            this.Destroy();
        }

        private void OnCancel(object sender, EventArgs args)
        {
            // Every page gets Cancel, and no options are written on this path before the window is
            // destroyed.
            foreach (var widget in this.stkSettingsCategory.Children)
            {
                (widget as PagedPreferencesView)?.Cancel();
            }

            this.Destroy();
        }

        private void OnCategoryChange()
        {
            // When the visible child isn't a BasePreferencesView, the window title becomes null.
            this.Title = (this.stkSettingsCategory.VisibleChild as BasePreferencesView)?.Title;
        }
    }
}
