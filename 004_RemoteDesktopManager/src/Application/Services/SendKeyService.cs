/*
 * Sends keystrokes on behalf of callers. The single-string Send goes straight to WinForms
 * SendKeys, while the sequence overload and SendEnter hand off to SendKeyManager.
 */
using System.Windows.Forms;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
	public class SendKeyService : ISendKeyService
	{

		#region "Methods"

		public string ServiceName { get { return "SendKeyService"; } }
		public void Send(string keys)
		{
			SendKeys.Send(keys);
		}

		/// <summary>
		/// The delays, connection and password flag all pass unchanged to SendKeyManager.Send,
		/// which is responsible for using them.
		/// </summary>
		public void Send(string sequence, int delay, int commandDelay, Business.Connection connection, bool includePassword)
		{
			SendKeyManager.Send(sequence, delay, commandDelay, connection, includePassword);
		}

		public void SendEnter()
		{
			SendKeyManager.SendEnter();
		}
		#endregion
	}
}
