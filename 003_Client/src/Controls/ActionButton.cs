/*
 * Wraps a GTK widget so that an ActionState decides whether it is sensitive and visible and, for
 * buttons and menu items, what runs when it is clicked or activated. The owner assigns
 * ActionState, which wires the handler unless allowCommand was false, then calls SetControlState
 * whenever the source or connection states change.
 */
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;
using System;
using Application = Gtk.Application;

namespace Client.Views.Controls
{
    public class ActionButton
    {
        private Widget Widget {get;}

        public ActionState ActionState 
        { 
            get => actionState;
            // Each assignment calls SetAsCommand again and subscribes one more handler; the
            // handlers read the actionState field when they fire, so they run the Command of the
            // latest state.
            set { actionState = value; if(!allowCommand) return; SetAsCommand();}
        }

        private readonly bool allowCommand;

        private ActionState actionState = new ActionState();
        public ActionButton(Widget widget, bool allowCommand = true)
        {
            this.Widget = widget;
            this.allowCommand = allowCommand;
        }

        public static implicit operator Widget(ActionButton button)
        {
            return button.Widget; 
        }

        /// <summary>
        /// Only Button and MenuItem get a handler, so Command of any other widget's state is never
        /// invoked here; the command receives the main form's tree source at the time of the click.
        /// </summary>
        private void SetAsCommand()
        {
            switch (Widget)
            {
                case Button button:
                    button.Clicked += (sender, args) => actionState.Command(UIManager.FrmMain.TreeSource);
                    break;
                case MenuItem menu:
                    menu.Activated += (sender, args) => actionState.Command(UIManager.FrmMain.TreeSource);
                    break;
            }
        }

        public void SetControlState(IConnectionSource source, ConnectionControlStates states)
        {
            this.Widget.Sensitive = this.ActionState.Enabled(source, states);
            this.Widget.Visible = this.ActionState.Visible(source, states);
        }
    }

    public class ActionState
    {
        /// <summary>
        /// These defaults make an unassigned state enabled, visible and inert, so SetControlState
        /// works before ActionState is set.
        /// </summary>
        public Func<IConnectionSource, ConnectionControlStates, bool> Enabled { get; set; } = (source, states) => true;
        public Func<IConnectionSource, ConnectionControlStates, bool> Visible { get; set; } = (source, states) => true;
        public Action<IConnectionSource> Command { get; set; } = source => { };
    }
}
