/*
 * Applies the user's default proxy option to web requests, web clients and SOAP web service
 * proxies, and builds IWebProxy objects from it. The setting type chooses the system proxy
 * (Default) or a proxy built from the configured address, port and bypass list (Manual). IE leaves
 * the object's proxy unchanged. Both built proxies take credentials from
 * GetProxyNetworkCredential. Errors while applying are logged to debug and swallowed, so the
 * request goes on with whatever was already set.
 */
using System;
using System.Net;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using System.Web.Services.Protocols;

namespace Daldevel.RemoteDesktopManager.Managers
{
	public static class ProxyManager
	{
		public static void ApplyProxy(WebRequest request)
		{
			if (request == null)
			{
				return;
			}

			try
			{
				switch (OptionManager.Options.DefaultProxy.ProxySettingType)
				{
					case ProxySettingType.Default:
						// Default and IE also send the current user's credentials to the target,
						// while Manual leaves UseDefaultCredentials as it was.
						request.Proxy = GetDefaultWebProxy();
						request.UseDefaultCredentials = true;
						break;

					case ProxySettingType.IE:
						request.UseDefaultCredentials = true;
						break;

					case ProxySettingType.Manual:
						request.Proxy = GetCustomWebProxy();
						break;
				}
			}
			catch (Exception ex)
			{
				LogManager.LogDebug(ex, false, true);
			}
		}

		public static void ApplyProxy(WebClient client)
		{
			if (client == null)
			{
				return;
			}

			try
			{
				switch (OptionManager.Options.DefaultProxy.ProxySettingType)
				{
					case ProxySettingType.Default:
						{
							client.Proxy = GetDefaultWebProxy();
							client.UseDefaultCredentials = true;
						}
						break;

					case ProxySettingType.IE:
						client.UseDefaultCredentials = true;
						break;

					case ProxySettingType.Manual:
						client.Proxy = GetCustomWebProxy();
						break;
				}
			}
			catch (Exception ex)
			{
				LogManager.LogDebug(ex, false, true);
			}
		}

		public static void ApplyProxy(HttpWebClientProtocol webServices)
		{
			if (webServices == null)
			{
				return;
			}

			try
			{
				switch (OptionManager.Options.DefaultProxy.ProxySettingType)
				{
					// Only the proxy is set here; the IE type and any other value leave the web
					// service unchanged.
					case ProxySettingType.Default:
						webServices.Proxy = GetDefaultWebProxy();
						break;

					case ProxySettingType.Manual:
						webServices.Proxy = GetCustomWebProxy();
						break;
				}
			}
			catch (Exception ex)
			{
				LogManager.LogDebug(ex, false, true);
			}
		}

		public static IWebProxy GetCustomWebProxy()
		{
			string proxy = BusinessHelper.AddPortToHost(OptionManager.Options.DefaultProxy.Address, OptionManager.Options.DefaultProxy.Port);
			IWebProxy proxyObject;
			if (!string.IsNullOrEmpty(OptionManager.Options.DefaultProxy.BypassList))
			{
				// Splitting keeps empty pieces, so "a.com;;b.com" gives three entries, one of them
				// empty.
				var bypassList = OptionManager.Options.DefaultProxy.BypassList.Split(new[] { ";" }, StringSplitOptions.None);
				proxyObject = new WebProxy(proxy, OptionManager.Options.DefaultProxy.BypassOnLocal, bypassList);
			}
			else
			{
				proxyObject = new WebProxy(proxy, OptionManager.Options.DefaultProxy.BypassOnLocal);
			}
			proxyObject.Credentials = GetProxyNetworkCredential();
			return proxyObject;
		}

		public static IWebProxy GetDefaultWebProxy()
		{
			var proxyObject = WebRequest.GetSystemWebProxy();
			// The system proxy gets the same credentials as a manual proxy.
			proxyObject.Credentials = GetProxyNetworkCredential();
			return proxyObject;
		}

		public static IWebProxy GetWebProxy()
		{
			switch (OptionManager.Options.DefaultProxy.ProxySettingType)
			{
				case ProxySettingType.Default:
					return GetDefaultWebProxy();
				case ProxySettingType.Manual:
					return GetCustomWebProxy();
			}
			// Returns null for IE or any other type, leaving the choice of proxy to the caller.
			return null;
		}

		private static NetworkCredential GetProxyNetworkCredential()
		{
			NetworkCredential credential;
			// Uses the stored domain, user name and password when a specific credential is
			// enabled, and otherwise the current user's default network credentials.
			if (OptionManager.Options.DefaultProxy.UseSpecificCredential)
			{
				credential = new NetworkCredential
				{
					Domain = OptionManager.Options.DefaultProxy.Domain,
					UserName = OptionManager.Options.DefaultProxy.UserName,
					Password = OptionManager.Options.DefaultProxy.Password
				};
			}
			else
			{
				credential = CredentialCache.DefaultNetworkCredentials;
			}
			return credential;
		}
	}
}
