/*
 * Exposes the static RtfHelper.ToText through IRtfHelperService, so callers that resolve the
 * service get the same conversion; the input string is passed through unchanged.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class RtfHelperService : IRtfHelperService
    {
		#region IRtfHelperService Members

		public string ServiceName { get { return "RtfHelperService"; } }
		public string ToText(string rtf)
        {
            return RtfHelper.ToText(rtf);
        }

        #endregion
    }
}
