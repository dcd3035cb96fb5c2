/*
 * Extends a connection source with a tree view: selected nodes, expanding and collapsing,
 * collecting the connections under a node, and updating a connection's connected or disconnected
 * state.
 */
using System;

using Client;

using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Forms
{
    public interface ITreeConnectionSource : IConnectionSource
	{
		ITreeListNode[] CurrentSelectedNodes { get; }
		ITreeList TreeView { get; }
		void CollapseAll();
		void ExpandAll();
		Connection[] GetGroupConnections(ITreeListNode nodeParam, bool includeConnectionGroup);
		void UpdateConnectedConnection(Guid id, string groupName, string remoteAppName);
		void UpdateDisconnectedConnection(Guid id, string groupName, string remoteAppName);
	}
}
