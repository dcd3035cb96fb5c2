/*
 * Dispatches URIs with the rdm scheme to application actions. Navigate ignores any other scheme,
 * turns the URI host into a ProtocolHandlerAction and switches on it to select a connection, run a
 * report, approve or deny an access request, open license screens or hide dashboard warnings.
 * Parameters come from the ProtocolHandlerManager extract helpers, and each handler returns
 * quietly when its parameter is empty or its lookup finds nothing. GenerateOpenConnectionUri
 * builds the matching connect URI for a connection.
 */
using System;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.DataSources;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Helpers;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
	public static class NavigationInternalManager
	{
		public static string GenerateOpenConnectionUri(Connection connection)
		{
			// Uses the ConnectSession action, which Navigate sends to ProcessOpen just like Open.
			return ProtocolHandlerManager.GenerateUri(connection, ProtocolHandlerAction.ConnectSession);
		}

		public static bool IsInternal(Uri uri)
		{
			// An ordinal, case-sensitive comparison against the parsed scheme; every other scheme
			// makes Navigate return without doing anything.
			if (uri.Scheme == "rdm")
				return true;
			return false;
		}

		public static void Navigate(Uri uri)
		{
			if (!IsInternal(uri))
				return;

			ProtocolHandlerAction action = GetProtocolHandlerAction(uri.Host);

			switch (action)
			{
				case ProtocolHandlerAction.Open:
				case ProtocolHandlerAction.ConnectSession:
					ProcessOpen(uri);
					break;
				case ProtocolHandlerAction.View:
					ProcessView(uri);
					break;
				case ProtocolHandlerAction.CheckOut:
				case ProtocolHandlerAction.CheckIn:
					ProcessPam(uri, action);
					break;
				case ProtocolHandlerAction.SaveAs:
					ProcessSaveAs();
					break;
				case ProtocolHandlerAction.Reports:
					ProcessSelectVault();
					break;
				case ProtocolHandlerAction.RequestQuarantine:
					ProcessReport(uri);
					break;
				case ProtocolHandlerAction.ShowAccessRequestList:
					ActionManager.ShowAccessRequestList();
					break;
				case ProtocolHandlerAction.ApproveAccessRequest:
					ProcessApproveAccessRequest(uri);
					break;
				case ProtocolHandlerAction.DenyAccessRequest:
					ProcessDenyAccessRequest(uri);
					break;
				case ProtocolHandlerAction.RefreshDashboard:
					EmbeddedViewManager.RefreshDashboard(UIManager.FrmMain);
					break;
				// Runs the license screen only when RegistrationManager allows it; otherwise the
				// link is ignored.
				case ProtocolHandlerAction.ViewLicense:

					if (RegistrationManager.CanShowLicenses())
					{
						ActionManager.ManageLicenses();
					}

					break;
				case ProtocolHandlerAction.ImportLicense:
					// Registering a product is skipped when the policy disables it.
					if (PolicyManager.Policy.DisableRegisterProduct == false)
					{
						ActionManager.RegisterVersion();
					}

					break;
				case ProtocolHandlerAction.HideWarningForSession:
					// The default URL parameter names the warning to hide, and the dashboard is
					// refreshed so it disappears at once; the next case does the same through
					// AddTemporaryHiddenWarning.
					DashboardWarningManager.AddHiddenWarning(ProtocolHandlerManager.ExtractUrlDefaultParameter(uri));
					((IMainForm)UIManager.FrmMain).RefreshDashboard();
					break;
				case ProtocolHandlerAction.HideWarningForSessionUntilNextStart:
					DashboardWarningManager.AddTemporaryHiddenWarning(ProtocolHandlerManager.ExtractUrlDefaultParameter(uri));
					((IMainForm)UIManager.FrmMain).RefreshDashboard();
					break;
				default:
					break;
			}
		}

		static Connection FindConnection(string parameterSession)
		{
			// Looks in the shared connections first and falls back to private ones only when that
			// lookup returns null.
			return ConnectionManager.FindConnection(parameterSession) ?? PrivateConnectionManager.FindConnection(parameterSession);
		}

		static ProtocolHandlerAction GetProtocolHandlerAction(string action)
		{
			ProtocolHandlerAction actionEnum;
			// The match ignores case, so "connectsession" parses as ConnectSession; Enum.TryParse
			// also accepts numeric strings. Unparsable names become None, which Navigate's default
			// case ignores.
			if (Enum.TryParse(action, true, out actionEnum))
				return actionEnum;
			return ProtocolHandlerAction.None;
		}

		static void ProcessApproveAccessRequest(Uri uri)
		{
			var requestID = ProtocolHandlerManager.ExtractAccessRequestIDParameter(uri);
			if (string.IsNullOrEmpty(requestID))
				return;

			// A request ID that matches no pending request ends the handler here, before anything
			// is refreshed.
			var request = TemporaryAccessManager.GetAccessRequest(requestID.ToGuid());

			if (request == null)
				return;

			TemporaryAccessManager.ApproveRequest(request);
			// Connection states are refreshed after the approval so that the dashboard and view
			// redrawn next show the new access.
			ConnectionStateManager.RefreshConnectionStates();
			var main = (IMainForm)UIManager.FrmMain;
			if (main != null)
				main.RefreshDashboard();
			UIManager.RefreshView();
		}

		private static void ProcessDenyAccessRequest(Uri uri)
		{
			var requestID = ProtocolHandlerManager.ExtractAccessRequestIDParameter(uri);
			if (string.IsNullOrEmpty(requestID))
				return;

			var request = TemporaryAccessManager.GetAccessRequest(requestID.ToGuid());

			if (request == null)
				return;

			// Mirrors the approve path, with the same refresh order after the denial.
			TemporaryAccessManager.DenyRequest(request);
			ConnectionStateManager.RefreshConnectionStates();
			var main = (IMainForm)UIManager.FrmMain;
			if (main != null)
				main.RefreshDashboard();
			UIManager.RefreshView();
		}
		static void ProcessOpen(Uri uri)
		{
			var session = ProtocolHandlerManager.ExtractSessionUrlOpenParameter(uri);
			var dataSource = ProtocolHandlerManager.ExtractDataSourceUrlOpenParameter(uri);

			if (string.IsNullOrEmpty(session))
				return;

			var connection = FindConnection(session);
			// When present, the data source parameter must be GUID text, since the Guid
			// constructor throws otherwise; it is selected before the connection.
			if (!string.IsNullOrEmpty(dataSource))
				UIService.FrmMain.SelectDataSource(new Guid(dataSource));
			((IConnectionSource)UIService.FrmMain).SelectConnection(connection);
		}

		static void ProcessView(Uri uri)
		{
			var reportID = ProtocolHandlerManager.ExtractUrlDefaultParameter(uri);

			if (string.IsNullOrEmpty(reportID))
				return;

			// The null-conditional call means an unknown report ID does nothing.
			ReportManager.GetReportDescriptor(reportID.ToGuid())?.Execute(false);
		}

		static void ProcessPam(Uri uri, ProtocolHandlerAction action)
		{
		}

		private static void ProcessReport(Uri uri)
		{
		}

		private static void ProcessSaveAs()
		{
			ActionManager.SaveAsRootDashboardOverView();
		}

		private static void ProcessSelectVault()
		{
			ActionManager.ChangeCurrentRepository();
		}
	}
}
