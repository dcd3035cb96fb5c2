/*
 * Edits a connection's list of custom name/value entries in a GTK box. Each ListStore row holds
 * the name, the displayed value (masked for protected entries) and the DataEntryOtherValue object
 * itself. orderList mirrors the same objects in display order and drives reordering,
 * duplicate-name checks and button states. Adding and editing go through two popovers whose
 * confirm handlers, OnCreate and OnClose, validate the input and then update both the store and
 * orderList; the move handlers reorder orderList and rebuild the store with Reload. Save collects
 * the row objects in order into DataEntry.Others, only when an Other type info exists.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager;
using Daldevel.Utils;
using Gtk;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Client.Helpers;
using Client.Windows;
using Client.Interfaces;

namespace Client.Views.Connections.DataEntrySettings
{
  [EditorForTypeDescriptor(typeof(DataEntryOtherConnectionTypeDescriptor))]
  public class OtherDataEntrySettingsView : Gtk.Box, ISettingPage
  {
    #region Constants

    private const int MODEL_NAME_COLUMN_ID = 0;
    private const int MODEL_VALUE_COLUMN_ID = 1;
    private const int MODEL_OBJECT_COLUMN_ID = 2;
    /// <summary>
    /// Shown in the value column for protected entries; the real value stays in the object column.
    /// </summary>
    private const string HIDDEN_VALUE = "••••••";

    #endregion

    #region Fields - Gtk Controls

    [Builder.Object] private readonly TreeView tvValues;
    [Builder.Object] private readonly ListStore storeValues;
    [Builder.Object] private readonly Button butEdit;
    [Builder.Object] private readonly Button butCopy;
    [Builder.Object] private readonly Button butDelete;
    [Builder.Object] private readonly Button butMoveUp;
    [Builder.Object] private readonly Button butMoveDown;

    [Builder.Object] private readonly Popover popAdd;
    [Builder.Object] private readonly Entry txtName;
    [Builder.Object] private readonly Entry txtValue;
    [Builder.Object] private readonly CheckButton chkIsHidden;

    [Builder.Object] private readonly Popover popEdit;
    [Builder.Object] private readonly Entry txtNameEdit;
    [Builder.Object] private readonly Entry txtValueEdit;
    [Builder.Object] private readonly CheckButton chkIsHiddenEdit;

    #endregion

    #region Fields - Private

    private readonly Connection connection;

    #endregion

    #region Constructors

    public OtherDataEntrySettingsView(Connection connection)
      : this(connection, BuilderHelper.CreateBuilder("Views.Connections.DataEntrySettings.OtherDataEntrySettingsView"))
    {

    }

    /// <summary>
    /// Must hold the same objects as the store rows, in the same order. SetControlStates relies on
    /// its indexes, and Reload rebuilds the store from it.
    /// </summary>
    private readonly ObservableCollection<DataEntryOtherValue> orderList = new ObservableCollection<DataEntryOtherValue>();

    /// <summary>
    /// The popovers are translated separately from the main widget. Selecting the first row before
    /// SetControlStates makes the buttons match the initial selection.
    /// </summary>
    private OtherDataEntrySettingsView(Connection connection, Builder builder) : base(builder.GetObject("MainWidget").Handle)
    {
      builder.Autoconnect(this);
      BuilderHelper.Translate(this);
      BuilderHelper.Translate(popAdd);
      BuilderHelper.Translate(popEdit);
      this.connection = connection;

      LoadSettings();
      SelectFirstValue();
      SetControlStates();
    }
    #endregion

    #region Methods - ISettingPage

    public bool Save()
    {
      if (connection.DataEntry.ConnectionTypeInfos.FirstOrDefault(typeInfo => typeInfo.DataEntryConnectionType == DataEntryConnectionType.Other) == null)
        return true;

      var list = new System.Collections.Generic.List<DataEntryOtherValue>();

      // Walks the rows in display order; an empty store gives an empty array, not null.
      if (storeValues.GetIterFirst(out var iter))
      {
        do
        {
          list.Add((DataEntryOtherValue)storeValues.GetValue(iter, MODEL_OBJECT_COLUMN_ID));
        } while (storeValues.IterNext(ref iter));
      }

      // Replaces Others with a new array of the same objects that OnClose edits in place.
      connection.DataEntry.Others = list.ToArray();
      
      return true;
    }

    #endregion

    #region Methods - Helpers

    private void LoadSettings()
    {
      foreach (var value in connection.DataEntry.GetDataEntryOtherValues(null))
      {
        storeValues.AppendValues(new object[] { value.Name, value.IsProtected ? HIDDEN_VALUE : value.Value, value });
        orderList.Add(value);
      }
    }

    /// <summary>
    /// Clearing the store drops the selection and existing iters, so callers select a row again
    /// afterwards.
    /// </summary>
    private void Reload()
    {
      storeValues.Clear();

      foreach (var value in orderList)
      {
        storeValues.AppendValues(new object[] { value.Name, value.IsProtected ? HIDDEN_VALUE : value.Value, value });
      }
    }

    private void SelectFirstValue()
    {
      if (tvValues.Model.GetIterFirst(out var iter))
      {
        tvValues.Selection.SelectIter(iter);
      }
    }

    /// <summary>
    /// Selects and scrolls to the first row whose name matches exactly; a null name, or no match,
    /// leaves the selection unchanged.
    /// </summary>
    private void SelectValue(string name)
    {
      if (name == null)
      {
        return;
      }

      if (tvValues.Model.GetIterFirst(out var iter))
      {
        do
        {
          if ((string)tvValues.Model.GetValue(iter, MODEL_NAME_COLUMN_ID) == name)
          {
            tvValues.Selection.SelectIter(iter);
            tvValues.ScrollToCell(tvValues.Model.GetPath(iter), null, true, 0f, 0f);
            break;
          }
        } while (tvValues.Model.IterNext(ref iter));
      }
    }

    /// <summary>
    /// Returns null and TreeIter.Zero when no row is selected; callers check for null before using
    /// the iter.
    /// </summary>
    private DataEntryOtherValue GetSelectedValue(out TreeIter selectedIter)
    {
      selectedIter = TreeIter.Zero;
      if (tvValues.Selection.GetSelected(out ITreeModel model, out TreeIter iter))
      {
        selectedIter = iter;
        return (DataEntryOtherValue)model.GetValue(iter, MODEL_OBJECT_COLUMN_ID);
      }

      return null;
    }

    private bool HasSelectedValue() => GetSelectedValue(out TreeIter _) != null;

    #endregion

    #region Methods - Signals

    private void OnAdd(object sender, EventArgs args)
    {
      txtName.Text = string.Empty;
      txtValue.Text = string.Empty;
      chkIsHidden.Active = false;
      popAdd.Show();
    }

    private void OnRemove(object sender, EventArgs args)
    {
      // The row and its object are removed together to keep the store and orderList in step, then
      // the first row is selected.
      var value = GetSelectedValue(out TreeIter iter);
      if (value == null)
      {
        return;
      }

      storeValues.Remove(ref iter);

      orderList.Remove(value);

      SelectFirstValue();
      SetControlStates();
    }

    private void OnEdit(object sender, EventArgs args)
    {
      var value = GetSelectedValue(out TreeIter _);
      if (value == null)
      {
        return;
      }

      txtNameEdit.Text = value.Name;
      txtValueEdit.Text = value.Value;
      chkIsHiddenEdit.Active = value.IsProtected;

      popEdit.Show();
    }

    private void OnCopy(object sender, EventArgs args)
    {
      var value = GetSelectedValue(out TreeIter _);
      if (value == null)
      {
        return;
      }

      // A protected value is copied only if SecurityManager allows revealing it for this
      // connection; otherwise an error is shown and the clipboard is left as it was.
      if (value.IsProtected && !SecurityManager.AllowRevealPassword(connection, false))
      {
        UIManager.ShowErrorMessage(MsgResources.UnableToCopyToTheClipboardTheValueIsProtected, null, null);
        return;
      }

      ClipboardManager.SetText(value.Value);
    }

    private void OnMoveUp(object sender, EventArgs args)
    {
      var value = GetSelectedValue(out TreeIter _);
      if (value == null)
      {
        return;
      }

      // The index must be above 0; SetControlStates only enables Move Up in that case.
      var index = orderList.IndexOf(value);

      orderList.Move(index, index - 1);

      Reload();

      // Selects the value again by name, because Reload cleared the selection.
      SelectValue(value.Name);
      SetControlStates();
    }

    private void OnMoveDown(object sender, EventArgs args)
    {
      var value = GetSelectedValue(out TreeIter _);
      if (value == null)
      {
        return;
      }

      var index = orderList.IndexOf(value);

      // The index must be below the last position; SetControlStates only enables Move Down in that
      // case.
      orderList.Move(index, index + 1);

      Reload();

      SelectValue(value.Name);
      SetControlStates();
    }

    private void OnCancel(object sender, EventArgs args)
    {
      popAdd.Hide();
    }

    private void OnCreate(object sender, EventArgs args)
    {
      // Both name and value are required. Names are compared ignoring case with the invariant
      // culture, so "Pin" is rejected when "PIN" exists.
      if (string.IsNullOrEmpty(txtName.Text) || string.IsNullOrEmpty(txtValue.Text))
      {
        UIManager.ShowValidationMessage(MsgResources.PleaseEnterTheNameAndValue);
        return;
      }

      if (orderList.Any(existingValue => txtName.Text.Equals(existingValue.Name, StringComparison.InvariantCultureIgnoreCase)))
      {
        UIManager.ShowValidationMessage(MsgResources.ThisNameAlreadyExists);
        return;
      }

      var value = new DataEntryOtherValue();
      value.Name = txtName.Text;
      value.Value = txtValue.Text;
      value.IsProtected = chkIsHidden.Active;

      // The new value goes to the end of both the store and orderList, which keeps their order
      // identical.
      storeValues.AppendValues(new object[] { value.Name, value.IsProtected ? HIDDEN_VALUE : value.Value, value });
      orderList.Add(value);
      SelectValue(value.Name);

      popAdd.Hide();
      SetControlStates();
    }

    private void OnClose(object sender, EventArgs args)
    {
      if (string.IsNullOrEmpty(txtNameEdit.Text) || string.IsNullOrEmpty(txtValueEdit.Text))
      {
        UIManager.ShowValidationMessage(MsgResources.PleaseEnterTheNameAndValue);
        return;
      }

      // The duplicate check skips the selected object itself, so keeping its name or changing only
      // the case passes.
      if (orderList.Any(existingValue => !ReferenceEquals(existingValue, GetSelectedValue(out TreeIter _)) && txtNameEdit.Text.Equals(existingValue.Name, StringComparison.InvariantCultureIgnoreCase)))
      {
        UIManager.ShowValidationMessage(MsgResources.ThisNameAlreadyExists);
        return;
      }

      var value = GetSelectedValue(out TreeIter iter);
      if (value == null)
      {
        return;
      }

      // The object is changed in place, so the orderList entry holding the same reference sees the
      // change; SetValues then refreshes the row's visible columns.
      value.Name = txtNameEdit.Text;
      value.Value = txtValueEdit.Text;
      value.IsProtected = chkIsHiddenEdit.Active;

      storeValues.SetValues(iter, new object[] { value.Name, value.IsProtected ? HIDDEN_VALUE : value.Value, value });
      SelectValue(value.Name);

      popEdit.Hide();

      SetControlStates();
    }

    private void OnHiddenToggle(object sender, EventArgs args)
    {
      // Hides the typed text while "hidden" is checked; the popover's confirm handler stores the
      // checkbox state as IsProtected.
      txtValue.Visibility = !chkIsHidden.Active;
    }

    private void OnHiddenEditToggle(object sender, EventArgs args)
    {
      txtValueEdit.Visibility = !chkIsHiddenEdit.Active;
    }

    private void OnSelectionChanged(object sender, EventArgs args)
    {
      SetControlStates();
    }

    /// <summary>
    /// Enables the buttons from the selected value's position in orderList. With three entries and
    /// the last one selected, Move Up is enabled and Move Down is not, because 2 &lt; 2 is false.
    /// With no selection, every button is disabled.
    /// </summary>
    private void SetControlStates()
    {
      if (HasSelectedValue())
      {
        var value = GetSelectedValue(out _);

        butMoveUp.Sensitive = orderList.IndexOf(value) > 0;
        butMoveDown.Sensitive = orderList.IndexOf(value) < orderList.Count - 1;
        butEdit.Sensitive = butDelete.Sensitive = butCopy.Sensitive = true;
      }
      else
      {
        butMoveUp.Sensitive = butMoveDown.Sensitive = butEdit.Sensitive = butDelete.Sensitive = butCopy.Sensitive = false;
      }
    }
    #endregion
  }
}
