/*
 * Buffers option-change notifications until every registered dispatcher is ready. SignalChanges
 * sends each change to the ready dispatchers; if any is not ready, the change is kept in a shared
 * list. SignalDispatcherReady then replays every buffered change to the dispatcher that just
 * became ready. The list is cleared when a change reaches all dispatchers, or after a replay if
 * the latest signal was fully delivered.
 */
using Client.Interfaces;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Managers
{
	public static class OptionChangeManager
	{
		private static readonly List<IOptionChangeDispatcher> dispatchers = new List<IOptionChangeDispatcher>();

		private static readonly List<OptionChange> changes = new List<OptionChange>();

		/// <summary>
		/// Holds whether the most recent SignalChanges reached every dispatcher; SendAllChanges
		/// reads it to decide if the buffer may be emptied.
		/// </summary>
		private static bool canClearChangesBuffer = true;

		public static void SignalChanges(object sender, string optionName, object option)
		{
			OptionChange change = new OptionChange(sender, optionName, option);
			if (!SendChange(change))
			{
				canClearChangesBuffer = false;
				changes.Add(change);
			}
			else
			{
				// Full delivery also clears any earlier buffered changes.
				canClearChangesBuffer = true;
				changes.Clear();
			}
		}

		public static void SignalDispatcherReady(IOptionChangeDispatcher sender)
		{
			sender.IsReady = true;
			SendAllChanges(sender);
		}

		/// <summary>
		/// Passing false makes changes buffer for this dispatcher until it calls
		/// SignalDispatcherReady.
		/// </summary>
		public static void RegisterDispatcher(IOptionChangeDispatcher dispatcher, bool ready = true)
		{
			dispatcher.IsReady = ready;
			dispatchers.Add(dispatcher);
		}

		public static void UnregisterDispatcher(IOptionChangeDispatcher dispatcher)
		{
			dispatchers.Remove(dispatcher);
		}

		private static bool SendChange(OptionChange change)
		{
			bool allDispatchersAreReady = true;

			// With no dispatchers registered the loop does not run and true is returned, so
			// nothing is buffered. Example: A is ready and B is not, so A gets the change, false
			// is returned, and the change waits for B.
			foreach (IOptionChangeDispatcher dispatcher in dispatchers)
			{
				if (!dispatcher.IsReady)
				{
					allDispatchersAreReady = false;
				}
				else
				{
					dispatcher.DispatchSignal(change.Sender, change.OptionName, change.Option);
				}
			}

			return allDispatchersAreReady;
		}

		private static void SendAllChanges(IOptionChangeDispatcher dispatcher)
		{
			foreach (OptionChange change in changes)
			{
				dispatcher.DispatchSignal(change.Sender, change.OptionName, change.Option);
			}

			if (canClearChangesBuffer)
				changes.Clear();
		}
	}

	/// <summary>
	/// Immutable record of one SignalChanges call's arguments, kept so it can be replayed later.
	/// </summary>
	class OptionChange
	{
		public object Sender { get; private set; }
		public string OptionName { get; private set; }
		public object Option { get; private set; }

		public OptionChange(object sender, string optionName, object option)
		{
			this.Sender = sender;
			this.OptionName = optionName;
			this.Option = option;
		}
	}
}
