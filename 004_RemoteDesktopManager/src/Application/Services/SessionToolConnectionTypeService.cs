/*
 * Serves session-tool connection types by forwarding every call to the static
 * SessionToolTypeManager, so this class holds no data. Descriptors is implemented twice,
 * explicitly: once with the typed element type and once as the base interface's
 * IConnectionTypeDescriptor array. Callers must reach Descriptors through one of those interfaces,
 * because the class has no public Descriptors member.
 */
using System.Windows;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
	public class SessionToolConnectionTypeService : ISessionToolTypeService
	{
		#region IService Members

		public string ServiceName { get { return "SessionToolConnectionTypeService"; } }

		#endregion

		#region IBaseConnectionTypeService<SessionToolConnectionType,SessionToolConnectionTypeDescriptor>

		Business.SessionToolConnectionTypeDescriptor[] IBaseConnectionTypeService<SessionToolConnectionType, SessionToolConnectionTypeDescriptor>.Descriptors { get { return SessionToolTypeManager.Descriptors; } }
		/// <summary>
		/// The typed array is widened by array covariance, so the same array object is returned,
		/// not a copy. Writing a descriptor of another type into it through this view throws
		/// ArrayTypeMismatchException.
		/// </summary>
		Business.IConnectionTypeDescriptor[] IBaseConnectionTypeService.Descriptors { get { Business.IConnectionTypeDescriptor[] descriptor = SessionToolTypeManager.Descriptors; return descriptor; } }

		#endregion

		#region ISessionToolTypeService Members

		/// <summary>
		/// The type and sub-type go to the manager together as the lookup key. Any not-found result
		/// comes from SessionToolTypeManager.Find, unchanged.
		/// </summary>
		public SessionToolConnectionTypeDescriptor Find(SessionToolConnectionType sessionToolType, string toolSubType)
		{
			return SessionToolTypeManager.Find(sessionToolType, toolSubType);
		}
		public MacroScriptToolVisibility GetDefaultVisibility(Business.Connection sessionToolConnection)
		{
			return SessionToolTypeManager.GetDefaultVisibility(sessionToolConnection);
		}
		public Business.QuickScriptMessage GetQuickScriptMessage(Business.Connection connection)
		{
			return SessionToolTypeManager.GetQuickScriptMessage(connection);
		}
		public string GetTypeID(SessionToolConnectionType connectionType, string connectionSubType)
		{
			return SessionToolTypeManager.GetTypeID(connectionType, connectionSubType);
		}
		public bool IsQuickScriptSupported(Business.Connection connection)
		{
			return SessionToolTypeManager.IsQuickScriptSupported(connection);
		}
		#endregion
	}
}
