/*
 * Edits the list of alarm entries stored on a data-entry connection, using a tree view backed by a
 * list store and a popover form. The constructor fills the store from DataEntry.Alarms. The add
 * and edit buttons both open the same popover, which SetPopOverControls fills either blank or from
 * the selected row. OnAddToList then appends a row or rewrites the selected one, with the
 * editingEntry flag carrying that choice from opening the popover to confirming it. Save rebuilds
 * the Alarms array from the item objects in the store's fourth column.
 */
using System;
using System.Collections.Generic;
using Client.Helpers;
using Client.Interfaces;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;
using Builder = Gtk.Builder;

namespace Client.Views.Connections.DataEntrySettings
{
    [EditorForTypeDescriptor(typeof(DataEntryAlarmConnectionTypeDescriptor))]
    public class AlarmDataEntrySettingsView : Notebook, ISettingPage
    {
        /// <summary>
        /// Columns 0 to 2 hold the displayed name, alarm code text and employee code; column 3
        /// holds the DataEntryAlarmValue object itself, which is what Save reads back.
        /// </summary>
        private const int MODEL_EMPLOYEE_COLUMN_ID = 0;
        private const int MODEL_ALARM_CODE_COLUMN_ID = 1;
        private const int MODEL_EMPLOYEE_CODE_COLUMN_ID = 2;
        private const int MODEL_ITEM_COLUMN_ID = 3;
        /// <summary>
        /// Shown in the alarm code column in place of the real code when an entry is protected; the
        /// real code stays on the item in column 3.
        /// </summary>
        private const string HIDDEN_ALARM_CODE_STRING = "*****";

        [Builder.Object] private readonly Button butAdd;
        [Builder.Object] private readonly Button butEdit;
        [Builder.Object] private readonly Button butPopCreate;
        [Builder.Object] private readonly CheckButton chkPopIsHidden;
        [Builder.Object] private readonly Entry txtPopEmployee;
        [Builder.Object] private readonly Entry txtPopAlarmCode;
        [Builder.Object] private readonly Entry txtPopEmployeeCode;
        [Builder.Object] private readonly Popover popAddEdit;
        [Builder.Object] private readonly TreeView tvCodes;
        [Builder.Object] private readonly TextView txtPopNote;

        private readonly Connection dataEntryConnection;
        /// <summary>
        /// Set only when the popover was opened from the edit button with a row selected; it tells
        /// OnAddToList to update the selected row instead of appending one.
        /// </summary>
        private bool editingEntry;

        public AlarmDataEntrySettingsView(Connection dataEntryConnection) : this(dataEntryConnection, BuilderHelper.CreateBuilder("Views.Connections.DataEntrySettings.AlarmDataEntrySettingsView"))
        {
        }

        private AlarmDataEntrySettingsView(Connection dataEntryConnection, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            // Autoconnect must run first, because it fills the Builder.Object fields that every
            // later line uses.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            BuilderHelper.Translate(popAddEdit);
            
            this.dataEntryConnection = dataEntryConnection;
            editingEntry = false;
            
            tvCodes.Columns[0].Title = UIResources.lblName;
            tvCodes.Columns[1].Title = UIResources.lblAlarmCode;
            tvCodes.Columns[2].Title = UIResources.lblEmployeeCode;

            LoadList(dataEntryConnection);
        }
        
        public bool Save()
        {
            var list = new List<DataEntryAlarmValue>();
            // Rows are saved in store order, and returning false keeps the walk going over every
            // row. An empty store saves an empty array, not null.
            tvCodes.Model.Foreach((model, path, iter) =>
                                      {
                                          list.Add((DataEntryAlarmValue)model.GetValue(iter, MODEL_ITEM_COLUMN_ID));
                                          return false;
                                      });

            dataEntryConnection.DataEntry.Alarms = list.ToArray();
            return true;
        }

        private void LoadList(Connection connection)
        {
            if (connection.DataEntry.Alarms == null)
                return;

            foreach (var item in connection.DataEntry.Alarms)
            {
                ((ListStore)tvCodes.Model).AppendValues(item.Employee, item.IsProtected ? HIDDEN_ALARM_CODE_STRING : item.AlarmCode, item.EmployeeCode, item);
            }
        }

        private void SetPopOverControls(Widget sender)
        {
            var item = new DataEntryAlarmValue();
            butPopCreate.Label = UIResources.butCreate;
            editingEntry = false;

            // Edit and add share this handler, so the sender's widget name picks the mode. With no
            // row selected it returns before filling the fields, which leaves the popover in
            // create mode.
            if (sender.Name.Equals(butEdit.Name))
            {
                ITreeModel model;
                if (tvCodes.Selection.GetSelected(out model, out var iter) == false)
                    return;

                editingEntry = true;
                item = (DataEntryAlarmValue) model.GetValue(iter, MODEL_ITEM_COLUMN_ID);
                butPopCreate.Label = UIResources.butOk;
            }

            txtPopEmployee.Text = item.Employee ?? string.Empty;
            txtPopAlarmCode.Text = item.AlarmCode ?? string.Empty;
            txtPopEmployeeCode.Text = item.EmployeeCode ?? string.Empty;
            chkPopIsHidden.Active = item.IsProtected;
            txtPopNote.Buffer.Text = item.Note ?? string.Empty;
        }

        private void OnAddToList(object sender, EventArgs args)
        {
            // Employee name and alarm code are required, while the employee code and note may be
            // empty. On an error the popover stays open so the user can correct the input.
            if (string.IsNullOrEmpty(txtPopEmployee.Text))
            {
                UIManager.ShowErrorMessage(MsgResources.TheEmployeeNameIsRequiredInAlarmDataEntry, null, null);
                return;
            }
            if (string.IsNullOrEmpty(txtPopAlarmCode.Text))
            {
                UIManager.ShowErrorMessage(MsgResources.TheAlarmCodeIsRequiredInAlarmDataEntry, null, null);
                return;
            }

            var item = new DataEntryAlarmValue();
            var currentIter = TreeIter.Zero;

            // The selection is read again here, so the row that gets updated is whatever is
            // selected when the user confirms.
            if (editingEntry && tvCodes.Selection.GetSelected(out var model, out currentIter))
            {
                editingEntry = true;
                item = (DataEntryAlarmValue) model.GetValue(currentIter, MODEL_ITEM_COLUMN_ID);
            }

            item.Employee = txtPopEmployee.Text;
            item.AlarmCode = txtPopAlarmCode.Text;
            item.IsProtected = chkPopIsHidden.Active;
            item.EmployeeCode = txtPopEmployeeCode.Text;
            item.Note = txtPopNote.Buffer.Text;

            // Only the three display columns are rewritten, and column 3 keeps the item fetched
            // above. Toggling protection switches the shown code between the real value and the
            // mask.
            if (editingEntry)
            {
                tvCodes.Model.SetValue(currentIter, MODEL_EMPLOYEE_COLUMN_ID, item.Employee);
                tvCodes.Model.SetValue(currentIter, MODEL_ALARM_CODE_COLUMN_ID, item.IsProtected ? HIDDEN_ALARM_CODE_STRING : item.AlarmCode);
                tvCodes.Model.SetValue(currentIter, MODEL_EMPLOYEE_CODE_COLUMN_ID, item.EmployeeCode);
            }
            else
            {
                ((ListStore)tvCodes.Model).AppendValues(item.Employee, item.IsProtected ? HIDDEN_ALARM_CODE_STRING : item.AlarmCode, item.EmployeeCode, item);
            }

            editingEntry = false;
            popAddEdit.Hide();
        }

        private void OnAddOrEdit(object sender, EventArgs args)
        {
            popAddEdit.RelativeTo = sender as Widget;
            SetPopOverControls(sender as Widget);
            popAddEdit.Show();
        }

        private void OnCancel(object sender, EventArgs args)
        {
            popAddEdit.Hide();
        }

        private void OnRemove(object sender, EventArgs args)
        {
            // Removing with no selection does nothing. The alarm leaves the stored array only when
            // Save next rebuilds it.
            if (tvCodes.Selection.GetSelected(out var model, out var iter))
                ((ListStore) model).Remove(ref iter);
        }

        private void OnHideCodeToggle(object sender, EventArgs args)
        {
            // Setting Entry.Visibility to false shows masked characters, so ticking the hidden box
            // also hides the code while it is typed.
            txtPopAlarmCode.Visibility = !chkPopIsHidden.Active;
        }
    }
}
