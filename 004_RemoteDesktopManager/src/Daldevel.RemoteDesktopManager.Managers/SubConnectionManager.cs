/*
 * Decides whether sub-connections may be used. The answer is always no in the free edition;
 * otherwise it is yes unless the data source's AllowSubConnection setting is explicitly False.
 */
namespace Daldevel.RemoteDesktopManager.Managers
{
	using Daldevel.RemoteDesktopManager.Business;
	using Daldevel.RemoteDesktopManager.Kernel;

	public static class SubConnectionManager
	{
		#region #Singleton

		public static bool IsSupported
		{
			get
			{
				if (RegistrationManager.IsFreeEdition) { return false; }

				switch (DataSourceManager.DataSourceSettings.AllowSubConnection)
				{
					case DefaultBoolean.Default: return true;
					case DefaultBoolean.False: return false;
				}

				return true;
			}
		}

		#endregion #Singleton
	}
}
