/*
 * Maintains an ordered list of port knocks, each a protocol and a port, in a tree view with
 * buttons to add, edit, delete and reorder. orderList holds the order and the PortKnock objects.
 * The store mirrors it row for row, and the same object sits in column 3 of each row. Add and Edit
 * share one popover: OnOk tells the two apart by the button the popover was anchored to. Every
 * change ends with SetControlStates, which enables the buttons that match the selection and its
 * position. Callers read the result through PortKnocks, which stamps each entry's position into
 * its SortPriority.
 */
using Client.Helpers;
using System;
using System.Collections.ObjectModel;
using Daldevel.RemoteDesktopManager;
using Gtk;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using TreeViewColumn = Gtk.TreeViewColumn;

namespace Client.Views.Connections
{
    public class PortKnocksView : Grid
    {
        [Builder.Object] readonly TreeView tvPortKnocks;
        /// <summary>
        /// Columns: 0 protocol text, 1 port, 2 protocol enum, 3 the PortKnock object itself.
        /// </summary>
        [Builder.Object] readonly ListStore storePortKnocks;
        [Builder.Object] readonly Button butEdit;
        [Builder.Object] readonly Button butDelete;
        [Builder.Object] readonly Button butMoveUp;
        [Builder.Object] readonly Button butMoveDown;
        [Builder.Object] readonly Popover popAddEdit;
        [Builder.Object] readonly ComboBox cbProtocolType;
        [Builder.Object] readonly SpinButton sbPort;

        /// <summary>
        /// Sets the order; after a move the store is rebuilt from this list.
        /// </summary>
        readonly ObservableCollection<PortKnock> orderList = new ObservableCollection<PortKnock>();

        public PortKnocksView()
            : this(BuilderHelper.CreateBuilder("Views.Connections.PortKnocksView"))
        {
        }

        /// <summary>
        /// Store column holding the PortKnock object, used to map a selected row back to its entry.
        /// </summary>
        const int MODEL_VALUE_COLUMN_ID = 3;

        PortKnocksView(Builder builder)
            : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            // The popover is translated separately from the main grid.
            BuilderHelper.Translate(popAddEdit);
        }

        public System.Collections.Generic.List<PortKnock> PortKnocks
        {
            get
            {
                System.Collections.Generic.List<PortKnock> k = new System.Collections.Generic.List<PortKnock>();
                foreach (PortKnock pk in orderList)
                {
                    // Writes each entry's zero-based position into SortPriority on the shared
                    // objects; for example the list [A, B] gives A 0 and B 1.
                    pk.SortPriority = orderList.IndexOf(pk);
                    k.Add(pk);
                }
                return k;
            }
        }

        /// <summary>
        /// Appends each knock to both the store and orderList in array order, so row i and list
        /// index i refer to the same object.
        /// </summary>
        public void LoadSettings(PortKnock[] portKnocks)
        {
            foreach (PortKnock pk in portKnocks)
            {
                storePortKnocks.AppendValues(
                    pk.ProtocolType.ToString(),
                    pk.Port,
                    pk.ProtocolType,
                    pk);

                orderList.Add(pk);
            }

            SelectFirstPortKnock();
            SetControlStates();
        }

        /// <summary>
        /// Rebuilds every row from orderList, which makes all earlier TreeIters stale.
        /// </summary>
        void Reload()
        {
            storePortKnocks.Clear();
            foreach (PortKnock pk in orderList)
            {
                storePortKnocks.AppendValues(
                    pk.ProtocolType.ToString(),
                    pk.Port,
                    pk.ProtocolType,
                    pk);
            }
        }

        void SelectFirstPortKnock()
        {
            TreeIter firstIter;
            if (tvPortKnocks.Model.GetIterFirst(out firstIter))
            {
                tvPortKnocks.Selection.SelectIter(firstIter);
            }
        }

        void SelectPortKnock(PortKnock portKnock)
        {
            if (portKnock == null)
            {
                return;
            }

            TreeIter iter;
            if (tvPortKnocks.Model.GetIterFirst(out iter))
            {
                do
                {
                    var val = (PortKnock)tvPortKnocks.Model.GetValue(iter, MODEL_VALUE_COLUMN_ID);
                    if (val == portKnock)
                    {
                        tvPortKnocks.Selection.SelectIter(iter);
                        tvPortKnocks.ScrollToCell(tvPortKnocks.Model.GetPath(iter), null, true, 0, 0);
                        return;
                    }
                } while (tvPortKnocks.Model.IterNext(ref iter));
            }
        }

        PortKnockProtocolType GetProtocolType()
        {
            TreeIter iter;
            if (!cbProtocolType.GetActiveIter(out iter))
            {
                // With no active protocol row, Tcp is returned.
                return PortKnockProtocolType.Tcp;
            }

            return (PortKnockProtocolType)cbProtocolType.Model.GetValue(iter, 1);
        }

        /// <summary>
        /// Returns null and sets selectedIter to TreeIter.Zero when nothing is selected; otherwise
        /// returns the object from column 3 and that row's iter.
        /// </summary>
        PortKnock GetSelectedPortKnock(out TreeIter selectedIter)
        {
            selectedIter = TreeIter.Zero;
            TreeIter iter;
            ITreeModel model;
            if (tvPortKnocks.Selection.GetSelected(out model, out iter))
            {
                selectedIter = iter;
                return (PortKnock)model.GetValue(iter, MODEL_VALUE_COLUMN_ID);
            }
            return null;
        }

        bool HasSelectedPortKnock()
        {
            TreeIter iter;
            return GetSelectedPortKnock(out iter) != null;
        }

        void OnAdd(object sender, EventArgs args)
        {
            (cbProtocolType.Model as ListStore)?.Clear();
            // The combo model is cleared first so each opening starts from an empty list; Tcp is
            // preselected and the port starts at 0.
            EnumHelper.PopulateLocalized<PortKnockProtocolType>(cbProtocolType, value => value == PortKnockProtocolType.Tcp);
            sbPort.Value = 0;

            // Anchoring to the clicked button is what OnOk later checks to choose between adding
            // and editing.
            popAddEdit.RelativeTo = sender as Widget;
            popAddEdit.Show();
        }

        void OnRemove(object sender, EventArgs args)
        {
            TreeIter iter;
            PortKnock portKnock = GetSelectedPortKnock(out iter);
            if (portKnock == null)
            {
                return;
            }

            // Deletion goes ahead only after the user answers Yes.
            if (UIService.ShowYesNoQuestionMessage(MsgResources.DoYouReallyWantToDeleteTheSelectedPortKnock)
                != System.Windows.Forms.DialogResult.Yes)
            {
                return;
            }

            // Removes the row and the list entry together so both stay aligned.
            storePortKnocks.Remove(ref iter);
            orderList.Remove(portKnock);

            SelectFirstPortKnock();
            SetControlStates();
        }

        void OnEdit(object sender, EventArgs args)
        {
            TreeIter iter;
            PortKnock portKnock = GetSelectedPortKnock(out iter);
            if (portKnock == null)
            {
                return;
            }

            (cbProtocolType.Model as ListStore)?.Clear();
            // Prefills the popover with the selected knock's protocol and port.
            EnumHelper.PopulateLocalized<PortKnockProtocolType>(cbProtocolType, value => value == portKnock.ProtocolType);
            sbPort.Value = portKnock.Port;

            popAddEdit.RelativeTo = sender as Widget;
            popAddEdit.Show();
        }

        void OnMoveUp(object sender, EventArgs args)
        {
            TreeIter iter;
            PortKnock portKnock = GetSelectedPortKnock(out iter);
            if (portKnock == null)
            {
                return;
            }

            int index = orderList.IndexOf(portKnock);
            // SetControlStates disables this button at index 0. For example, [A, B, C] with B
            // selected gives Move(1, 0), resulting in [B, A, C].
            orderList.Move(index, index - 1);

            Reload();
            // Reload invalidated the old iter, so the moved object is found again by value and
            // reselected.
            SelectPortKnock(portKnock);
            SetControlStates();
        }

        void OnMoveDown(object sender, EventArgs args)
        {
            TreeIter iter;
            PortKnock portKnock = GetSelectedPortKnock(out iter);
            if (portKnock == null)
            {
                return;
            }

            int index = orderList.IndexOf(portKnock);
            // With C last in [A, B, C], the button is disabled; with B selected, Move(1, 2) gives
            // [A, C, B].
            orderList.Move(index, index + 1);

            Reload();
            SelectPortKnock(portKnock);
            SetControlStates();
        }

        void OnCancel(object sender, EventArgs args)
        {
            popAddEdit.Hide();
        }

        void OnOk(object sender, EventArgs args)
        {
            // Popover anchored to the Edit button means edit; an anchor on any other widget adds a
            // new knock.
            if (popAddEdit.RelativeTo == butEdit)
            {
                TreeIter iter;
                PortKnock portKnock = GetSelectedPortKnock(out iter);
                if (portKnock == null)
                {
                    return;
                }

                // The object is changed in place; orderList holds the same instance, so only the
                // row's cached columns need updating.
                portKnock.ProtocolType = GetProtocolType();
                portKnock.Port = sbPort.ValueAsInt;

                storePortKnocks.SetValues(
                    iter,
                    portKnock.ProtocolType.ToString(),
                    portKnock.Port,
                    portKnock.ProtocolType,
                    portKnock);

                SelectPortKnock(portKnock);
            }
            else
            {
                // The new knock goes to the end of both the store and orderList.
                PortKnock pk = new PortKnock();
                pk.ProtocolType = GetProtocolType();
                pk.Port = sbPort.ValueAsInt;

                storePortKnocks.AppendValues(
                    pk.ProtocolType.ToString(),
                    pk.Port,
                    pk.ProtocolType,
                    pk);

                orderList.Add(pk);
                SelectPortKnock(pk);
            }

            popAddEdit.Hide();
            SetControlStates();
        }

        void OnSelectionChanged(object sender, EventArgs args)
        {
            SetControlStates();
        }

        void SetControlStates()
        {
            // Move Up needs an index above 0 and Move Down an index below Count - 1. For example,
            // with 3 knocks and index 2 selected, only Move Up is enabled. With no selection, all
            // four buttons are disabled.
            if (HasSelectedPortKnock())
            {
                TreeIter iter;
                PortKnock portKnock = GetSelectedPortKnock(out iter);

                butMoveUp.Sensitive = orderList.IndexOf(portKnock) > 0;
                butMoveDown.Sensitive = orderList.IndexOf(portKnock) < orderList.Count - 1;
                butEdit.Sensitive = butDelete.Sensitive = true;
            }
            else
            {
                butMoveUp.Sensitive = butMoveDown.Sensitive = butEdit.Sensitive = butDelete.Sensitive = false;
            }
        }
    }
}
