/*
 * Hosts one embedded remote session in a GTK event box and gives subclasses overridable hooks.
 * When a subclass turns on UseAsyncConnect, the first size allocation starts the connection: a
 * BackgroundWorker runs OnConnect off the GTK thread, and a timer cancels it after AsyncTimeout
 * milliseconds. The completion handler then either calls OnConnectCompleted or closes the view
 * through EmbeddedViewManager. Disconnect and Reconnect use the same worker and timer fields.
 * LateClose delays closing the connection result by half a second on a separate timer.
 */
using System;
using System.ComponentModel;
using System.Timers;
using Gtk;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Managers;
using Client.Enums;
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Services;
using Timer = System.Timers.Timer;

namespace Client.Views.Embedded
{
    public class BaseEmbeddedView : EventBox, IEmbeddedView, IBaseEmbeddedView
	{
		/// <summary>
		/// Timer armed by LateClose(). Its handler disables it again, so it fires once per arming.
		/// </summary>
		private readonly Timer lateCloseTimer;
		/// <summary>
		/// Null until the first asynchronous connect. OnSizeAllocated uses that null to start
		/// connecting only once.
		/// </summary>
		private BackgroundWorker backgroundWorkerConnect;
		private Timer connectTimer;

		protected BaseEmbeddedView(EmbeddedConnectionResult result)
		{
			ConnectionResult = result;
			if (result != null)
				Connection = result.Connection;
			// The event box receives pointer motion events only if they are requested explicitly.
			AddEvents((int)Gdk.EventMask.PointerMotionMask);
			lateCloseTimer = new Timer(500.0) { Enabled = false };
			lateCloseTimer.Elapsed += LateClose;
		}

		public virtual bool CanClose => true;
		public virtual bool CanLiveDisplay => false;
		public virtual bool Connected => false;
		public Connection Connection { get; }
		public EmbeddedConnectionResult ConnectionResult { get; }
		public bool IsDetached { get; protected set; }
		public bool IsDetachRequested { get; protected set; }
		public virtual bool IsRDP => false;
		protected DisplayStyle DisplayStyle { get; set; }
		protected virtual bool UseAsyncConnect => false;
		protected virtual int AsyncTimeout => 15000;

		public virtual void Attach()
		{
		}

		public virtual void Close()
		{
		}

		public virtual bool Connect()
		{
			return true;
		}

		public virtual Widget Detach()
		{
			return null;
		}

		public virtual void Disconnect()
		{
			// Only a busy worker is cancelled. CancelConnect lets the subclass abort its blocking
			// connect so the worker can finish.
			if (backgroundWorkerConnect != null && backgroundWorkerConnect.WorkerSupportsCancellation)
				if (backgroundWorkerConnect.IsBusy)
				{
					backgroundWorkerConnect.CancelAsync();
					CancelConnect();
				}

			connectTimer?.Stop();
		}

		public virtual void ExecuteSpecialCommand(string name)
		{
		}

		public virtual void FocusContent()
		{
		}

		public virtual MenuItem[] GetSpecialCommands()
		{
			return new MenuItem[0];
		}

		public virtual ThumbnailInfo GetThumbnail(int width, int height)
		{
			return null;
		}

        public virtual void LogOffMacro()
        {
        }

        public virtual void Reconnect()
		{
			Disconnect();
			// Blocks the calling thread for half a second between teardown and the new connect.
			System.Threading.Thread.Sleep(500);
			if (UseAsyncConnect)
				ConnectAsync();
			else
				Connect();
		}

		public void RefreshSize()
		{
			// Growing the height by 5 and then restoring it gives two allocations that each change
			// the bottom edge, so both pass the check in OnSizeAllocated. For example, a height of
			// 400 becomes 405 and then 400 again.
			var allocation = Allocation;
			allocation.Height += 5;
			SizeAllocate(allocation);
			allocation.Height -= 5;
			SizeAllocate(allocation);
		}

		public void RequestDetach()
		{
			IsDetachRequested = true;
		}

		public virtual bool Setup(Connection connection, OpenConnectionMode mode)
		{
			return true;
		}

		public virtual void Terminate()
		{
		}

		protected void ShowEmbeddedError(string message)
		{
			var currentChild = Child;
			Remove(currentChild);
			var box = new Box(Orientation.Horizontal, 5)
			{
				RedrawOnAllocate = true,
				HeightRequest = Allocation.Height,
				WidthRequest = Allocation.Width,
				Halign = Align.Fill,
				Valign = Align.Fill,
				Hexpand = true,
				Vexpand = true,
				HexpandSet = true,
				VexpandSet = true,
				Visible = true
			};
			box.Add(new Label(message)
			{
				Halign = Align.Fill,
				Valign = Align.Fill,
				WidthChars = 100,
				LineWrap = true,
				Wrap = true,
				LineWrapMode = Pango.WrapMode.Word,
				RedrawOnAllocate = true,
				Hexpand = true,
				Vexpand = true,
				HexpandSet = true,
				VexpandSet = true,
				Visible = true
			});
			box.ShowAll();
			Add(box);
			ShowAll();
			box.SizeAllocate(Allocation);
		}

		protected virtual void CancelConnect()
		{
		}

		protected virtual void OnConnect()
		{
		}

		protected virtual bool OnConnectCompleted()
		{
			return true;
		}

		protected override void OnRealized()
		{
			HasFocus = true;
			base.OnRealized();
		}

		protected override void OnSizeAllocated(Gdk.Rectangle allocation)
		{
			// Only a change in the bottom or right edge is handled. For example, a move from top 0
			// and height 300 to top 10 and height 290 keeps the bottom at 300; if the right edge
			// is also unchanged, it is ignored entirely, including the base call.
			if (Allocation.Top + Allocation.Height != allocation.Top + allocation.Height ||
			    Allocation.Left + Allocation.Width != allocation.Left + allocation.Width)
			{
				base.OnSizeAllocated(allocation);
				// The first qualifying allocation starts the asynchronous connect instead of
				// resizing. Later allocations go to Resize.
				if (UseAsyncConnect && backgroundWorkerConnect == null)
					ConnectAsync();
				else
					Resize(allocation);
			}
		}

		protected virtual void Resize(Gdk.Rectangle newSize)
		{
		}
		
		protected void LateClose()
		{
			lateCloseTimer.Enabled = true;
		}

		void ConnectAsync()
		{
			// Each call creates a fresh worker and timer, replacing the fields that Disconnect and
			// the handlers read.
			backgroundWorkerConnect = new BackgroundWorker
			{
				WorkerSupportsCancellation = true
			};
			backgroundWorkerConnect.DoWork += Background_Connect;
			backgroundWorkerConnect.RunWorkerCompleted += Background_ConnectCompleted;
			backgroundWorkerConnect.RunWorkerAsync();
			// Timeout watchdog: if the worker is still busy when AsyncTimeout elapses (15000 ms by
			// default), it requests cancellation and calls CancelConnect.
			connectTimer = new Timer(AsyncTimeout);
			connectTimer.Elapsed += delegate
			{
				connectTimer.Stop();
				if (backgroundWorkerConnect.IsBusy)
				{
					backgroundWorkerConnect.CancelAsync();
					CancelConnect();
				}
			};
			connectTimer.Start();
		}

		void Background_Connect(object sender, DoWorkEventArgs e)
		{
			// Runs on the worker thread. Cancellation is checked only after OnConnect returns, and
			// setting e.Cancel makes the completed handler see Cancelled.
			OnConnect();
			if (backgroundWorkerConnect.WorkerSupportsCancellation)
				if (backgroundWorkerConnect.CancellationPending)
				{
					connectTimer?.Stop();
					e.Cancel = true;
					Disconnect();
				}
		}

		void Background_ConnectCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			connectTimer?.Stop();
			var isSuccess = false;
			// A cancelled connect never reaches OnConnectCompleted, and any unsuccessful outcome
			// closes the view.
			if (!e.Cancelled)
				isSuccess = OnConnectCompleted();
			if (!isSuccess)
				EmbeddedViewManager.Close(this);
		}

		void LateClose(object sender, EventArgs e)
		{
			// The timer resets automatically, so disabling it here stops it from firing again.
			lateCloseTimer.Enabled = false;
			ConnectionResult?.Close();
		}
	}
}
