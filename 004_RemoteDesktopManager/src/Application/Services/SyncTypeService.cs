/*
 * Exposes the sync connection types held by SyncTypeManager, along with its descriptor list,
 * connection list, lookup and type-ID helpers. The public Descriptors returns the manager's array
 * as IConnectionTypeDescriptor[], and the two explicit typed Descriptors views cast that same
 * array back to SyncTypeDescriptor[].
 */
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
	public class SyncTypeService : IBaseConnectionTypeService<SyncConnectionType, SyncTypeDescriptor>, ISyncTypeService
	{
		#region IBaseConnectionTypeService<SyncConnectionType,SyncTypeDescriptor>

		public IConnectionTypeDescriptor[] Descriptors { get { IConnectionTypeDescriptor[] descriptor = Managers.SyncTypeManager.Descriptors; return descriptor; } }
		#endregion

		#region IService Members

		public string ServiceName { get { return "ContactTypeService"; } }

		Business.SyncTypeDescriptor[] IBaseConnectionTypeService<SyncConnectionType, SyncTypeDescriptor>.Descriptors
		{
			// The cast works only if the array's runtime element type is SyncTypeDescriptor or
			// derived from it. A plain IConnectionTypeDescriptor[] would throw
			// InvalidCastException here.
			get { return (Business.SyncTypeDescriptor[])Descriptors; }
		}

		Business.SyncTypeDescriptor[] ISyncTypeService.Descriptors
		{
			// This is the same cast as above, reached when the caller holds ISyncTypeService
			// instead of the generic interface.
			get { return (Business.SyncTypeDescriptor[])Descriptors; }
		}
		public System.Collections.Generic.List<Business.Connection> SyncConnections { get { return Managers.SyncTypeManager.SyncConnections; } }
		#endregion

		#region ISyncTypeService Members

		public SyncTypeDescriptor Find(SyncConnectionType connectionType, string connectionSubType)
		{
			return Managers.SyncTypeManager.Find(connectionType, connectionSubType);
		}

		public string GetTypeID(SyncConnectionType connectionType, string connectionSubType)
		{
			return Managers.SyncTypeManager.GetTypeID(connectionType, connectionSubType);
		}

		#endregion
	}
}
