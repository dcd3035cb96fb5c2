/*
 * Contract of the main window, combining the form, connection-source and filter roles. It exposes
 * the full connection tree and the active tree source, and holds the filter string and first-load
 * flag. Its operations refresh views, data sources and repositories, select a data source, lock
 * and unlock, and report connections that became connected or disconnected.
 */
using System.Threading;

using Client;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Forms
{
	public partial interface IMainForm : IForm, IConnectionSource, IFilter
	{
		ITreeConnectionSource CurrentAllConnectionTree { get; }
		bool ExecutingFirstLoad { get; set; }
		string Filter { get; set; }
		ITreeConnectionSource TreeSource { get; }

		void ApplyFilter();
		bool CanFocusFilter();
		void CheckForUpdate();
		void DisableSetControlStates();
		void EnableSetControlStates(bool shouldSetControlStates = true);
		void FocusFilter();
		void LoadAllConnectionView(bool saveState);
		void Lock();
		void RefreshAllConnectionView(bool saveState, bool checkOnline);
		void RefreshDataSources();
		void RefreshDashboard();
		void RefreshRepositories();
		void RefreshSelectedDataSource();
		void SelectDataSource(System.Guid dataSourceId);
		void SetControlStates();
		void ShowSearch(bool forceShow);
		bool Unlock();
		void UpdateConnectedConnection(System.Guid id, string groupName, string remoteAppName);
		void UpdateDisconnectedConnection(System.Guid id, string groupName, string remoteAppName);
    }
}
