/*
 * Answers whether descriptors and sub-types are supported by forwarding each call to
 * SupportManager. The class is internal, so code outside the assembly reaches it only through
 * ISupportService.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
	class SupportService : ISupportService
	{

		#region IService Members

		public string ServiceName { get { return "SupportService"; } }

		public bool IsAddSupport(IConnectionTypeDescriptor descriptor)
		{
			return SupportManager.IsAddSupport(descriptor);
		}

		public bool IsSubTypeSupported(string subType)
		{
			return SupportManager.IsSubTypeSupported(subType);
		}

		public bool IsSupported(IConnectionTypeDescriptor descriptor)
		{
			return SupportManager.IsSupported(descriptor);
		}
		#endregion
	}
}
