using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.ProxyServer;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.Server.Pam.Dto;
using Daldevel.Utils;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.AccessControl;
using System.Windows.Forms;

namespace Daldevel.RemoteDesktopManager.Managers
{
	public static class ProtocolHandlerManager
	{
		public static string ExtractAccessRequestIDParameter(Uri url)
		{
			return ProtocolHandlerManager.ExtractUrlOpenParameter(url, "accessrequestID");
		}

		public static string ExtractDataSourceUrlOpenParameter(Uri url)
		{
			return ProtocolHandlerManager.ExtractUrlOpenParameter(url, "datasource");
		}

		public static string ExtractPAMCredentialOpenParameter(Uri url)
		{
			return ProtocolHandlerManager.ExtractUrlOpenParameter(url, "pamcheckoutid");
		}

		public static string ExtractSessionUrlOpenParameter(Uri url)
		{
			return ProtocolHandlerManager.ExtractUrlOpenParameter(url, "session");
		}

		/// <summary>
		/// Reads the query key starting with "parameter", the key GenerateUriAction writes.
		/// </summary>
		public static string ExtractUrlDefaultParameter(Uri url)
		{
			return ProtocolHandlerManager.ExtractUrlOpenParameter(url, "parameter");
		}

		/// <summary>
		/// The action is written by its enum member name, so the host is that name as declared, not
		/// the lower-case words GenerateUri uses.
		/// </summary>
		public static string GenerateAccessRequestUri(ProtocolHandlerAction action, string accessRequestID)
		{
			return string.Format("rdm://{0}?accessrequestID={1}", action, accessRequestID);
		}

		/// <summary>
		/// The value is appended as given, without escaping, and ParseUri later reads it back under
		/// the FILTER key.
		/// </summary>
		public static string GenerateFilterUri(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return string.Empty;
			}
			return "rdm://action?Filter=" + value;
		}

		/// <summary>
		/// Template links end with Host=?, so parsing one yields "?" as the HOST value; unlike
		/// GenerateUri, the session form here carries no Repository key.
		/// </summary>
		public static string GenerateOpenUri(Connection connection)
		{
			if (connection == null)
			{
				return string.Empty;
			}
			if (connection.IsTemplate)
			{
				return "rdm://open?DataSource=" + DataSourceService.DBID + "&Template=" + connection.ID.ToString() + "&Host=?";
			}
			return "rdm://open?DataSource=" + DataSourceService.DBID + "&Session=" + connection.ID.ToString();
		}

		public static string GeneratePamCheckoutUri(PamCheckout pamCheckout, ProtocolHandlerAction action)
		{
			if (pamCheckout == null)
			{
				return string.Empty;
			}
			// Only ApprovePAM and CheckInPAM map to a host; any other action leaves str empty and
			// the method returns an empty string.
			string str = action == ProtocolHandlerAction.ApprovePAM ? "approvePAM" : (action == ProtocolHandlerAction.CheckInPAM ? "checkInPAM" : string.Empty);
			if (string.IsNullOrEmpty(str))
			{
				return string.Empty;
			}
			// Placeholder {1} is the host and {0} the checkout ID, so the order in the format
			// string differs from the argument order.
			return string.Format("rdm://{1}?pamCheckoutID={0}", pamCheckout.ID, str);
		}

		public static string GenerateUri(Connection connection, ProtocolHandlerAction action)
		{
			if (connection == null)
			{
				return string.Empty;
			}
			// Edit, View and Select get their own host; every other action, None included, falls
			// back to open.
			string str = action == ProtocolHandlerAction.Edit ? "edit" : (action == ProtocolHandlerAction.View ? "view" : (action == ProtocolHandlerAction.Select ? "select" : "open"));
			if (connection.IsTemplate)
			{
				return string.Format("rdm://{2}?DataSource={0}&Template={1}&Host=?", DataSourceService.DBID, connection.ID, str);
			}
			// Non-template links also carry the current data source's repository, but ParseUri
			// does not read the Repository key.
			return string.Format("rdm://{3}?DataSource={0}&Repository={1}&Session={2}", new object[] { DataSourceService.DBID, DataSourceService.DataSource.RepositoryID, connection.ID, str });
		}

		public static string GenerateUriAction(ProtocolHandlerAction action, string parameter = null)
		{
			if (!string.IsNullOrEmpty(parameter))
			{
				return string.Format("rdm://{0}?parameter={1}", action, parameter);
			}
			return string.Format("rdm://{0}", action);
		}

		/// <summary>
		/// Returns an empty int? on both paths, so the effect of a call is the AutoOpenManager
		/// state. A link is ignored when it fails to parse or names none of data source, session,
		/// template or filter.
		/// </summary>
		public static int? Process(string argument)
		{
			ProtocolHandlerManager.ProtocolHandlerResult protocolHandlerResult = ProtocolHandlerManager.ParseUri(argument);
			if (protocolHandlerResult == null || (string.IsNullOrEmpty(protocolHandlerResult.DataSourceID) && string.IsNullOrEmpty(protocolHandlerResult.ConnectionID) && string.IsNullOrEmpty(protocolHandlerResult.TemplateID) && string.IsNullOrEmpty(protocolHandlerResult.Filter)))
			{
				return new int?();
			}
			// Every field is overwritten, so values from an earlier link do not survive; fields
			// read through GetParameter arrive as empty strings when absent.
			AutoOpenManager.Action = protocolHandlerResult.Action;
			AutoOpenManager.DataSourceID = protocolHandlerResult.DataSourceID.ToGuid();
			// Only one connection ID is passed, wrapped in a one-element array.
			AutoOpenManager.ConnectionIDs = new Guid[] { protocolHandlerResult.ConnectionID.ToGuid() };
			AutoOpenManager.Department = protocolHandlerResult.Department;
			AutoOpenManager.HostName = protocolHandlerResult.HostName;
			AutoOpenManager.PortText = protocolHandlerResult.PortText;
			AutoOpenManager.UserName = protocolHandlerResult.UserName;
			AutoOpenManager.Domain = protocolHandlerResult.Domain;
			AutoOpenManager.Password = protocolHandlerResult.Password;
			AutoOpenManager.TabPageText = protocolHandlerResult.TabPage;
			AutoOpenManager.TabTitle = protocolHandlerResult.TabTitle;
			AutoOpenManager.TemplateID = protocolHandlerResult.TemplateID;
			AutoOpenManager.Filter = protocolHandlerResult.Filter;
			return null;
		}

		private static string ExtractUrlOpenParameter(Uri url, string paramName)
		{
			if (url == null)
			{
				return string.Empty;
			}
			// Every '?' is removed, not just the leading one, so a value containing '?' changes
			// too: Host=? becomes Host= and yields an empty string.
			string[] strArrays = url.Query.Replace("?", string.Empty).Split(new char[] { '&' });
			// Matching is by prefix and the first match wins, so "session" would also match a key
			// such as SessionName that comes earlier.
			int parameterIndex = ProtocolHandlerManager.GetParameterIndex(strArrays, paramName);
			if (parameterIndex < 0)
			{
				return string.Empty;
			}
			// Splitting on every '=' keeps only the text up to the next '=', and the value is
			// returned without URL decoding.
			strArrays = strArrays[parameterIndex].Split(new char[] { '=' });
			if (ArrayUtils.IsNullOrEmpty(strArrays) || (int)strArrays.Length < 2)
			{
				return string.Empty;
			}
			return strArrays[1];
		}

		private static string GetParameter(Dictionary<string, string> parameters, string property, bool decode = true)
		{
			if (!parameters.ContainsKey(property))
			{
				return string.Empty;
			}
			if (!decode)
			{
				return parameters[property];
			}
			return HtmlUtils.UrlDecode(parameters[property]);
		}

		/// <summary>
		/// Compares the start of each whole "key=value" piece case-insensitively; returns -1 when
		/// nothing matches.
		/// </summary>
		private static int GetParameterIndex(string[] values, string paramName)
		{
			for (int i = 0; i < (int)values.Length; i++)
			{
				if (values[i].ToLowerInvariant().StartsWith(paramName.ToLowerInvariant()))
				{
					return i;
				}
			}
			return -1;
		}

		private static Dictionary<string, string> ParseQueryString(string query)
		{
			// Everything up to and including the first '?' is dropped, so this accepts either a
			// full link or Uri.Query, which starts with '?'.
			string[] strArrays = query.Substring(query.IndexOf("?", StringComparison.Ordinal) + 1).Split(new char[] { '&' });
			Dictionary<string, string> strs = new Dictionary<string, string>();
			string[] strArrays1 = strArrays;
			for (int i = 0; i < (int)strArrays1.Length; i++)
			{
				// Pieces without '=' are skipped, and only the text between the first and second
				// '=' is kept; for example, Filter=a=b stores "a".
				string[] strArrays2 = strArrays1[i].Split(new char[] { '=' });
				if (strArrays2.Length > 1)
				{
					// Keys are upper-cased so lookups ignore case, and Dictionary.Add throws
					// ArgumentException on an existing key, so a link repeating a key, in any
					// casing, throws.
					strs.Add(strArrays2[0].ToUpperInvariant(), strArrays2[1]);
				}
			}
			return strs;
		}

		private static ProtocolHandlerManager.ProtocolHandlerResult ParseUri(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return null;
			}
			// Backslashes are percent-escaped before the well-formedness check; GetParameter later
			// passes values through HtmlUtils.UrlDecode.
			value = value.Replace("\\", "%5C");
			if (!Uri.IsWellFormedUriString(value, UriKind.Absolute))
			{
				return null;
			}
			Uri uri = new Uri(value);
			Dictionary<string, string> strs = ProtocolHandlerManager.ParseQueryString(uri.Query);
			ProtocolHandlerAction protocolHandlerAction = ProtocolHandlerAction.None;
			// OPEN, EDIT and VIEW set the action, and ACTION is accepted with action None. Any
			// other host, SELECT included, makes ParseUri return null.
			string upperInvariant = uri.Host.ToUpperInvariant();
			if (upperInvariant != null && (upperInvariant == "OPEN" || upperInvariant == "EDIT" || upperInvariant == "VIEW"))
			{
				protocolHandlerAction = (uri.Host.ToUpperInvariant() == "OPEN" ? ProtocolHandlerAction.Open : (uri.Host.ToUpperInvariant() == "VIEW" ? ProtocolHandlerAction.View : ProtocolHandlerAction.Edit));
			}
			if (protocolHandlerAction == ProtocolHandlerAction.None && upperInvariant != "ACTION")
			{
				return null;
			}
			ProtocolHandlerManager.ProtocolHandlerResult protocolHandlerResult = new ProtocolHandlerManager.ProtocolHandlerResult()
			{
				Action = protocolHandlerAction,
				DataSourceID = DataSourceService.FindDataSourceIDByDBID(ProtocolHandlerManager.GetParameter(strs, "DATASOURCE", true)),
				Department = ProtocolHandlerManager.GetParameter(strs, "DEPARTMENT", true),
				ConnectionID = ProtocolHandlerManager.GetParameter(strs, "SESSION", true),
				TemplateID = ProtocolHandlerManager.GetParameter(strs, "TEMPLATE", true),
				HostName = ProtocolHandlerManager.GetParameter(strs, "HOST", true),
				PortText = ProtocolHandlerManager.GetParameter(strs, "PORT", true),
				UserName = ProtocolHandlerManager.GetParameter(strs, "USERNAME", true),
				Domain = ProtocolHandlerManager.GetParameter(strs, "DOMAIN", true),
				Password = StringUtils.ToSecureString(ProtocolHandlerManager.GetParameter(strs, "PASSWORD", true)),
				TabPage = ProtocolHandlerManager.GetParameter(strs, "TABPAGE", true),
				TabTitle = ProtocolHandlerManager.GetParameter(strs, "TITLE", true)
			};
			// A non-empty TABTITLE takes precedence over TITLE.
			string parameter = ProtocolHandlerManager.GetParameter(strs, "TABTITLE", true);
			if (!string.IsNullOrEmpty(parameter))
			{
				protocolHandlerResult.TabTitle = parameter;
			}
			protocolHandlerResult.Filter = ProtocolHandlerManager.GetParameter(strs, "FILTER", true);
			return protocolHandlerResult;
		}

		/// <summary>
		/// Holds the values read from one link; fields filled by GetParameter are empty strings,
		/// not null, when their key is absent.
		/// </summary>
		public class ProtocolHandlerResult
		{
			public Daldevel.RemoteDesktopManager.ProtocolHandlerAction Action
			{
				get;
				set;
			}

			public string ConnectionID
			{
				get;
				set;
			}

			public string DataSourceID
			{
				get;
				set;
			}

			public string Department
			{
				get;
				set;
			}

			public string Domain
			{
				get;
				set;
			}

			public string Filter
			{
				get;
				set;
			}

			public string HostName
			{
				get;
				set;
			}

			public SecureString Password
			{
				get;
				set;
			}

			public string PortText
			{
				get;
				set;
			}

			public string TabPage
			{
				get;
				set;
			}

			public string TabTitle
			{
				get;
				set;
			}

			public string TemplateID
			{
				get;
				set;
			}

			public string UserName
			{
				get;
				set;
			}

			public ProtocolHandlerResult()
			{
			}
		}
	}
}
