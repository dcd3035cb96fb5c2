/*
 * Shows a dashboard grid of action buttons, one for each allowed action type, in the order given.
 * The constructor maps each type to a localized title, a large icon and an ActionState from
 * ActionStateManager, then adds the resulting DashboardActionItem to this FlowBox. The caller sets
 * Source and calls RefreshActionButtons. That method passes the source and one shared
 * ConnectionControlStates to every button's SetControlState.
 */
using Client.Enums;
using Gtk;
using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;

namespace Client.Views.Controls.Dashboard
{
    public class DashboardActionList : FlowBox
    {
        public DashboardActionList(List<DashboardActionType> allowedActions)
        {
            // Valign Start keeps the rows at the top of any extra vertical space. Horizontal
            // orientation fills rows first and wraps after at most three items, so seven actions
            // need at least three rows.
            Valign = Align.Start;
            Orientation = Orientation.Horizontal;
            MaxChildrenPerLine = 3;


            // The list is kept by reference and duplicates are not filtered, so a type listed
            // twice produces two identical buttons.
            AllowedActions = allowedActions;
            foreach (DashboardActionType action in AllowedActions)
            {
                // DashboardActionItem already derives from FlowBoxChild, so Add inserts it
                // directly instead of wrapping it. This is what lets RefreshActionButtons cast
                // Children back to DashboardActionItem.
                var item = new DashboardActionItem();
                switch (action)
                { 
                    case DashboardActionType.COPY_DOMAIN:
                        item.Title = UIResources.mnuClipboardDomain;
                        item.Image = ImageResources.RibbonCopyDomainLarge;
                        item.ActionState = ActionStateManager.ClipboardDomainState;
                        break;
                    case DashboardActionType.COPY_USERNAME:
                        item.Title = UIResources.mnuClipboardUserName;
                        item.Image = ImageResources.RibbonCopyUserNameLarge;
                        item.ActionState = ActionStateManager.ClipboardUserNameState;
                        break;
                    case DashboardActionType.COPY_PASSWORD:
                        item.Title = UIResources.mnuClipboardPassword;
                        item.Image = ImageResources.RibbonCopyPasswordLarge;
                        item.ActionState = ActionStateManager.ClipboardPasswordState;
                        break;
                    case DashboardActionType.COPY_USERNAME_PASSWORD:
                        item.Title = UIResources.mnuClipboardUserNameAndPassword;
                        item.Image = ImageResources.RibbonCopyUserNamePasswordLarge;
                        item.ActionState = ActionStateManager.ClipboardUserNameAndPasswordState;
                        break;
                    case DashboardActionType.OPEN_SESSION:
                        item.Title = UIResources.mnuOpenConnection;
                        item.Image = ImageResources.RibbonConnectLarge;
                        item.ActionState = ActionStateManager.OpenSessionState;
                        break;
                    case DashboardActionType.CLOSE_SESSION:
                        item.Title = UIResources.mnuClose;
                        item.Image = ImageResources.RibbonDisconnectLarge;
                        item.ActionState = ActionStateManager.CloseSessionState;
                        break;
                    case DashboardActionType.EDIT_SESSION:
                        item.Title = UIResources.mnuEditConnection;
                        item.Image = ImageResources.RibbonEditLarge;
                        item.ActionState = ActionStateManager.EditConnectionState;
                        break;
                    case DashboardActionType.ADD_ENTRY:
                        item.Title = UIResources.mnuAddEntry;
                        item.Image = ImageResources.RibbonAddLarge;
                        item.ActionState = ActionStateManager.AddEntryState;
                        break;
                    case DashboardActionType.ADD_SESSION:
                        item.Title = UIResources.mnuAddConnection;
                        item.Image = ImageResources.RibbonSessionLarge;
                        item.ActionState = ActionStateManager.AddConnectionState;
                        break;
                    case DashboardActionType.ADD_FOLDER:
                        item.Title = UIResources.mnuAddGroup;
                        item.Image = ImageResources.RibbonGroupLarge;
                        item.ActionState = ActionStateManager.AddGroupState;
                        break;
                    case DashboardActionType.ADD_CREDENTIALS:
                        item.Title = UIResources.mnuAddCredential;
                        item.Image = ImageResources.RibbonCredentialsLarge;
                        item.ActionState = ActionStateManager.AddCredentialState;
                        break;
                    case DashboardActionType.ADD_DATA_ENTRY:
                        item.Title = UIResources.mnuAddDataEntry;
                        item.Image = ImageResources.RibbonDataEntryLarge;
                        item.ActionState = ActionStateManager.AddDataEntryState;
                        break;
                    case DashboardActionType.ADMIN_SYSTEM_SETTINGS:
                        // Only some titles pass through TrimDots; the others use the menu text
                        // unchanged.
                        item.Title = UIResources.mnuDatabaseSettings.TrimDots();
                        item.Image = ImageResources.RibbonDataSourceSettingsLarge;
                        item.ActionState = ActionStateManager.DatabaseSettingsState;
                        break;
                    case DashboardActionType.UPDATE_DOCUMENT:
                        item.Title = UIResources.mnuUpdateDocument.TrimDots();
                        item.Image = ImageResources.RibbonUpdateDocumentLarge;
                        item.ActionState = ActionStateManager.UpdateDocumentState;
                        break;
                    case DashboardActionType.SAVE_DOCUMENT_AS:
                        item.Title = UIResources.mnuExportDocument.TrimDots();
                        item.Image = ImageResources.RibbonSaveAsLarge;
                        item.ActionState = ActionStateManager.SaveDocumentAsState;
                        break;
                    case DashboardActionType.VIEW_PASSWORD:
                        item.Title = UIResources.mnuDataEntryPasswordView;
                        item.Image = ImageResources.RibbonViewPasswordLarge;
                        item.ActionState = ActionStateManager.ViewPasswordState;
                        break;
                    case DashboardActionType.ADMIN_VAULT_SETTINGS:
                        item.Title = UIResources.mnuRootSettings.TrimDots();
                        item.Image = ImageResources.RibbonAllEntriesLarge;
                        item.ActionState = ActionStateManager.EditRootState;
                        break;
                    // Any type without a case, including a newly added enum member, throws here
                    // and aborts the whole constructor. Adding a DashboardActionType therefore
                    // needs a matching case.
                    default:
                        throw new InvalidOperationException();
                }

                Add(item);
            }
        }

        /// <summary>
        /// Read by RefreshActionButtons, which passes it unchanged, null included, to
        /// ConnectionControlStates and to every button.
        /// </summary>
        public IConnectionSource Source { get; set; }

        /// <summary>
        /// Read only in the constructor; the items are created once there, so later changes to the
        /// list do not add or remove buttons.
        /// </summary>
        private List<DashboardActionType> AllowedActions { get; }

        public void RefreshActionButtons()
        {
            // One ConnectionControlStates instance is created per refresh and handed to every
            // button.
            var states = new ConnectionControlStates(Source);
            // The as cast with ?. skips any child that is not a DashboardActionItem instead of
            // throwing.
            Children.ForEach(widget =>
            {
                (widget as DashboardActionItem)?.ActionButton.SetControlState(Source, states);
            });
        }

    }
}
