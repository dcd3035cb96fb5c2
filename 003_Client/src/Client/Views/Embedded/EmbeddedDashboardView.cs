/*
 * Shows one of seven dashboard pages in a GTK stack, chosen from the current selection.
 * RefreshDashboard classifies the selected connection. SwitchToDashboard adds the chosen page to
 * the stack the first time it is needed and makes it visible by name, and the active page is then
 * loaded with the connection. SetControlStates forwards to whichever page is active.
 */
using Gtk;
using Client.Views.Dashboard;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;

namespace Client.Views.Embedded
{
	public partial class EmbeddedDashboardView : Stack
	{
		#region Views

		/// <summary>
		/// All pages are created up front but added to the stack only when SwitchToDashboard first
		/// needs them.
		/// </summary>
		readonly BaseDashboardView rootView = new DashboardRootView();
		readonly BaseDashboardView connectionView = new DashboardConnectionView();
		readonly BaseDashboardView credentialView = new DashboardCredentialView();
		readonly BaseDashboardView dataEntryView = new DashboardDataEntryView();
		readonly BaseDashboardView documentView = new DashboardDocumentView();
		readonly BaseDashboardView groupView = new DashboardGroupView();
		readonly BaseDashboardView unsupportedView = new DashboardUnsupportedConnectionView();

		BaseDashboardView activeDashboard;

		#endregion

		public void RefreshDashboard(IConnectionSource source)
		{
			Connection connection = source.CurrentConnectionWithGroup;

			// An unsupported connection type short-circuits every other check, and the active page
			// is not reloaded.
			if (connection != null && !SupportManager.IsSupported(ConnectionTypeManager.GetDescriptor(connection)))
			{
				SwitchToDashboard(unsupportedView);
				return;
			}

			// These checks are not exclusive. Each match switches the page, so when several match,
			// the last one in this sequence decides. When none match, the previous page stays
			// active and is refreshed with the new connection.
			if (source.IsConnectionRootSelected)
				SwitchToDashboard(rootView);

			if (IsConnectionSelected(connection) && !source.IsConnectionRootSelected)
				SwitchToDashboard(connectionView);

			if (IsGroupSelected(connection) && !source.IsConnectionRootSelected)
				SwitchToDashboard(groupView);

			if (IsCredentialSelected(connection) && !source.IsConnectionRootSelected)
				SwitchToDashboard(credentialView);

			if (IsDataEntrySelected(connection) && !source.IsConnectionRootSelected)
				SwitchToDashboard(dataEntryView);

			if (IsDocumentSelected(connection) && !source.IsConnectionRootSelected)
				SwitchToDashboard(documentView);

			activeDashboard?.LoadConnectionViews(connection);
			activeDashboard?.SetConnectionInfo(connection);
		}

		public void SetControlStates()
		{
			activeDashboard?.SetControlState();
		}

		bool IsDocumentSelected(Connection connection)
		{
			return ConnectionDefinitionManager.IsDocumentType(connection, false);
		}

		bool IsConnectionSelected(Connection connection)
		{
			// VPN entries are kept off the session page.
			return ConnectionDefinitionManager.IsSessionType(connection, false) && !IsVPNSelected(connection);
		}

		bool IsCredentialSelected(Connection connection)
		{
			return ConnectionDefinitionManager.IsCredentialType(connection, false);
		}

		bool IsDataEntrySelected(Connection connection)
		{
			return ConnectionDefinitionManager.IsDataEntryType(connection, false);
		}

		bool IsGroupSelected(Connection connection)
		{
			return ConnectionDefinitionManager.IsGroupType(connection, false);
		}

		bool IsVPNSelected(Connection connection)
		{
			if (connection == null) return false;
			return connection.ConnectionType == ConnectionType.VPN;
		}

		void SwitchToDashboard(BaseDashboardView dashboard)
		{
			if (activeDashboard == dashboard)
				return;

			string activeDashboardName = string.Empty;

			// Every child is cast to BaseDashboardView, so the stack must hold only dashboard
			// pages.
			foreach (var child in Children)
			{
				if ((BaseDashboardView)child == dashboard)
					activeDashboardName = dashboard.DashboardName;
			}

			if (activeDashboardName == string.Empty)
			{
				activeDashboardName = dashboard.DashboardName;
				AddNamed(dashboard, activeDashboardName);
			}

			activeDashboard = dashboard;

			// Switches by the page's name with no transition animation.
			SetVisibleChildFull(activeDashboardName, StackTransitionType.None);
		}
	}
}
