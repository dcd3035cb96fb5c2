/*
 * A modal dialog that deletes local logs in one of three ways, chosen by radio buttons: all logs,
 * the logs passed in by the caller, or a custom filter. The custom filter is built from log-type
 * checkboxes and an optional date range. The date range has a start date, an end date and a range
 * kind picked from a combo box. One shared calendar popover edits both dates, and the button that
 * opened it decides which date receives the pick. OnDelete asks for confirmation, runs the chosen
 * deletion, then responds Ok and hides the dialog.
 */
using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business.DataSources.Filters;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Gtk;
using RemoteDesktopManager.Business;

namespace Client.Windows
{
    public class DeleteLogWindow : BaseModalDialog
    {
        #region BuilderControls

        /// <summary>
        /// Only radCustom enables the type and date frames (see OnRadioToggle); the other two
        /// options ignore the filter controls.
        /// </summary>
        [Builder.Object] private readonly RadioButton radDeleteAll;
        [Builder.Object] private readonly RadioButton radDeleteSelection;
        [Builder.Object] private readonly RadioButton radCustom;

        [Builder.Object] private readonly Frame frameType;
        [Builder.Object] private readonly CheckButton chkDebug;
        [Builder.Object] private readonly CheckButton chkError;
        [Builder.Object] private readonly CheckButton chkErrorSilent;
        [Builder.Object] private readonly CheckButton chkInfo;

        [Builder.Object] private readonly Frame frameDate;
        [Builder.Object] private readonly CheckButton chkDate;
        [Builder.Object] private readonly ComboBox cbDate;
        /// <summary>
        /// Backing model of cbDate; column 1 holds the DateRangeSelectionType value that
        /// OnDateChange and OnDelete read back.
        /// </summary>
        [Builder.Object] private readonly ListStore dateStore;
        [Builder.Object] private readonly Button butMinDate;
        [Builder.Object] private readonly Button butMaxDate;
        /// <summary>
        /// Widgets in this group are enabled or disabled together with chkDate.
        /// </summary>
        [Builder.Object] private readonly SizeGroup sgDate;
        /// <summary>
        /// Widgets in this group are shown only while the range kind is Between, because only that
        /// kind uses an end date.
        /// </summary>
        [Builder.Object] private readonly SizeGroup sgDateMax;

        /// <summary>
        /// One popover and calendar serve both date buttons; RelativeTo records which button opened
        /// it.
        /// </summary>
        [Builder.Object] private readonly Popover popDateSelection;
        [Builder.Object] private readonly Calendar calDateSelection;

        #endregion

        public DeleteLogWindow(List<string> selectedLogs) : this(selectedLogs, Helpers.BuilderHelper.CreateBuilder("Windows.DeleteLogWindow"))
        {
        }

        private DeleteLogWindow(List<string> selectedLogs, Builder builder) : base(builder.GetObject(
            "MainWidget").Handle)
        {
            builder.Autoconnect(this);
            Helpers.BuilderHelper.Translate(this);
            this.selectedLogs = selectedLogs;

            // Field initializers run before this body, so both labels start as today's date.
            butMinDate.Label = this.startDate.ToShortDateString();
            butMaxDate.Label = this.endDate.ToShortDateString();

            // The predicate passed here is true only for Between, the same value OnDelete falls
            // back to when nothing is active in the combo.
            Helpers.EnumHelper.PopulateLocalized<DateRangeSelectionType>(cbDate, value => value == DateRangeSelectionType.Between, null);
        }

        /// <summary>
        /// Log identifiers from the caller, used only when radDeleteSelection is active.
        /// </summary>
        private readonly List<string> selectedLogs;

        /// <summary>
        /// Both dates start at today and change only through OnCalendarClose; nothing here checks
        /// that startDate is before endDate.
        /// </summary>
        private DateTime startDate = DateTime.Today;
        private DateTime endDate = DateTime.Today;

        private void OnDelete(object sender, EventArgs args)
        {
            // If the user declines, nothing is deleted and the dialog stays open.
            if (!UIManager.ShowConfirmationMessage(MsgResources.DoYouReallyWantToDeleteSelectedLogs, false, System.Windows.Forms.MessageBoxIcon.Asterisk))
            {
                return;
            }

            if (radDeleteAll.Active)
            {
                LocalLogManager.DeleteAllLogs();
            }
            else if (radDeleteSelection.Active)
            {
                LocalLogManager.DeleteSelectedLogs(this.selectedLogs);
            }
            else
            {
                // Each checked type box adds one LocalLogType to the filter; with no box checked,
                // filter.Type is left with no entries added here.
                var filter = new LocalLogFilter();
                // Default range kind, kept when chkDate is off or the combo has no active item.
                var type = DateRangeSelectionType.Between;

                if (chkDebug.Active)
                {
                    filter.Type.Add(LocalLogType.Debug);
                }

                if (chkError.Active)
                {
                    filter.Type.Add(LocalLogType.Error);
                }

                if (chkErrorSilent.Active)
                {
                    filter.Type.Add(LocalLogType.ErrorSilent);
                }

                if (chkInfo.Active)
                {
                    filter.Type.Add(LocalLogType.Info);
                }

                // With chkDate off, no dates are set and type stays Between, so only the type list
                // limits the deletion.
                if (chkDate.Active)
                {
                    filter.StartDate = this.startDate;

                    if (this.cbDate.GetActiveIter(out TreeIter iter))
                    {
                        type = (DateRangeSelectionType)this.dateStore.GetValue(iter, 1);
                    }

                    // Only Between uses the end date; for any other kind just the start date goes
                    // into the filter, together with that kind.
                    if (type == DateRangeSelectionType.Between)
                    {
                        filter.EndDate = this.endDate;
                    }
                }

                LocalLogManager.DeleteLogs(filter, type);
            }

            // Responding before hiding lets the caller's Run return Ok whichever branch ran.
            Respond(ResponseType.Ok);
            this.Hide();
        }

        private void OnRadioToggle(object sender, EventArgs args)
        {
            // Both frames are enabled only when the toggled button is radCustom; any other sender
            // disables them.
            frameDate.Sensitive = frameType.Sensitive = sender == radCustom;
        }

        private void OnDateToggle(object sender, EventArgs args)
        {
            this.sgDate.Widgets.ForEach(widget => widget.Sensitive = chkDate.Active);
        }

        /// <summary>
        /// Shows the end-date widgets only for Between; when the combo has no active item,
        /// visibility is left unchanged.
        /// </summary>
        private void OnDateChange(object sender, EventArgs args)
        {
            if (!this.cbDate.GetActiveIter(out TreeIter iter))
            {
                return;
            }

            DateRangeSelectionType type = (DateRangeSelectionType)dateStore.GetValue(iter, 1);
            this.sgDateMax.Widgets.ForEach(widget => widget.Visible = type == DateRangeSelectionType.Between);
        }

        /// <summary>
        /// Loads the current start date into the shared calendar and anchors the popover to the
        /// start button, which OnCalendarClose then reads.
        /// </summary>
        private void OnMinDate(object sender, EventArgs args)
        {
            this.calDateSelection.Date = startDate;
            this.popDateSelection.RelativeTo = butMinDate;
            this.popDateSelection.Show();
        }

        private void OnMaxDate(object sender, EventArgs args)
        {
            this.calDateSelection.Date = endDate;
            this.popDateSelection.RelativeTo = butMaxDate;
            this.popDateSelection.Show();
        }

        /// <summary>
        /// Anything other than butMaxDate as the anchor counts as the start date, e.g. after
        /// OnMinDate the pick goes to startDate and its button label.
        /// </summary>
        private void OnCalendarClose(object sender, EventArgs args)
        {
            if (popDateSelection.RelativeTo == butMaxDate)
            {
                this.endDate = this.calDateSelection.Date;
                this.butMaxDate.Label = endDate.ToShortDateString();
            }
            else
            {
                this.startDate = this.calDateSelection.Date;
                this.butMinDate.Label = startDate.ToShortDateString();
            }

            this.popDateSelection.Hide();
        }
    }
}
