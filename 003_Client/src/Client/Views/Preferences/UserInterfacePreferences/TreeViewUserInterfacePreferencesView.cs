/*
 * Edits tree view behaviour: the shortcut overlay mode, the jump display clue, two auto-focus
 * links between tree items and tabs, and drag-and-drop. The constructor has EnumHelper fill the
 * two combo boxes with localized enum values, preselecting the one equal to the current option,
 * and sets the check boxes. Save reads each combo's active row from its list store and copies the
 * check boxes back.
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
    public class TreeViewUserInterfacePreferencesView : BasePreferencesView, ISettingPage
    {
#pragma warning disable CS0649
        [Builder.Object] private readonly ComboBox cbShortcutOverlay;
        [Builder.Object] private readonly ListStore storeShortcutOverlay;
        [Builder.Object] private readonly ComboBox cbJumpDisplayClue;
        [Builder.Object] private readonly ListStore storeJumpDisplayClue;
        [Builder.Object] private readonly CheckButton chkAutoFocusTabOnItemSelect;
        [Builder.Object] private readonly CheckButton chkAutoFocusItemOnTabSelect;
        [Builder.Object] private readonly CheckButton chkDisableDragAndDrop;
#pragma warning restore CS0649

        public TreeViewUserInterfacePreferencesView() : this(BuilderHelper.CreateBuilder("Views.Preferences.UserInterfacePreferences.TreeViewUserInterfacePreferencesView"))
        {
        }

        private TreeViewUserInterfacePreferencesView(Builder builder) : base(
            builder.GetObject("TreeViewUserInterfacePreferencesView").Handle)
        {
            builder.Autoconnect(this);

            BuilderHelper.Translate(this);

            Name = "treeView";
            Title = UIResources.butTreeView;

            // The predicate marks which enum value to preselect. Save later reads the value from
            // column 1 of storeShortcutOverlay, so the combo is expected to be backed by that
            // store.
            EnumHelper.PopulateLocalized<ShortcutOverlayMode>(cbShortcutOverlay,
                value => value == OptionManager.Options.ShortcutOverlayMode);

            EnumHelper.PopulateLocalized<JumpDisplayClue>(cbJumpDisplayClue,
                value => value == OptionManager.Options.JumpDisplayClue);

            chkAutoFocusTabOnItemSelect.Active = OptionManager.Options.AutoFocusTabOnItemSelect;
            chkAutoFocusItemOnTabSelect.Active = OptionManager.Options.AutoFocusItemOnTabSelect;
            chkDisableDragAndDrop.Active = OptionManager.Options.DisableDragAndDrop;
        }

        public bool Save()
        {
            // Without an active row the option keeps its previous value rather than being reset.
            if (cbShortcutOverlay.GetActiveIter(out var shortcutOverlay))
            {
                OptionManager.Options.ShortcutOverlayMode = (ShortcutOverlayMode)storeShortcutOverlay.GetValue(shortcutOverlay, 1);
            }

            if (cbJumpDisplayClue.GetActiveIter(out var jumpDisplayClue))
            {
                OptionManager.Options.JumpDisplayClue = (JumpDisplayClue)storeJumpDisplayClue.GetValue(jumpDisplayClue, 1);
            }

            // The three flags are copied unconditionally, and the method always returns true.
            OptionManager.Options.AutoFocusTabOnItemSelect = chkAutoFocusTabOnItemSelect.Active;
            OptionManager.Options.AutoFocusItemOnTabSelect = chkAutoFocusItemOnTabSelect.Active;
            OptionManager.Options.DisableDragAndDrop = chkDisableDragAndDrop.Active;


            return true;
        }
    }
}
