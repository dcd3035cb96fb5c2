/*
 * Connects the app to a hub server in two separate ways and keeps the live connections in static
 * stores for later lookups. In the first way, a cloud client is logged in if needed. Its bearer
 * and refresh tokens then build a LucidContext for HubManager.Connect, and the resulting
 * HubInstance is cached in HubInstanceRegistry by host and email. In the second way, a HubClient
 * is health-checked and pre-logged-in, and the hub key is decrypted from the user's private key.
 * The key, host, username and client are then appended to the shared HubClients list. The vault,
 * entry and connection getters read through whichever of these stores they take.
 */
using Daldevel.Cryptography;
using Daldevel.Hub.Clients;
using Daldevel.Hub.Core;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.Utils;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System;
using Daldevel.Cloud.ApiWrapper.Models;
using Daldevel.Hub.Interoperability.Common;
using Daldevel.Hub.Interoperability.Entities;
using Daldevel.Hub.Interoperability.Entities.Authentication;
using Daldevel.Hub.Interoperability.Entities.Entries;
using Daldevel.Hub.Interoperability.Entities.Instances;
using Daldevel.Hub.Interoperability.Exceptions;
using Daldevel.Hub.Interoperability.Manager;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.DataSources.RDMO.Clients;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.RDMOProxy;

namespace Devolution.RemoteDesktopManager.Managers
{
	public static class DaldevelHubCredentialManager
	{
		public static bool ConnectToHub(string host, string masterKey, IRDMOClient cloudClient)
		{
			return ConnectToHub(host, masterKey, cloudClient, false);
		}
		public static bool ConnectToHub(string host, string masterKey, Guid connectionID)
		{
			// Logging in here records the outcome on the client's IsLogged flag. The connect call
			// then passes true, so a cached HubInstance is always replaced by a fresh connection.
			var cloudClient = RDMOWebApiClientRegistry.Get(connectionID);

			if (!cloudClient.IsLogged)
			{
				if (!DaldevelHubCredentialManager.Login(cloudClient))
				{
					cloudClient.IsLogged = false;
					return false;
				}
				cloudClient.IsLogged = true;
			}

			return ConnectToHub(host, masterKey, cloudClient, true);
		}
		public static HubEntry[] GetEntries(HubInstance instance, Guid vaultID)
		{
			// Returns null and writes a debug error whenever the result is anything other than
			// Success. Callers must treat null as failure, not as an empty vault.
			var result = instance.GetEntrySummaries(vaultID);

			if (result.Result != SaveResult.Success)
			{
				LogManager.LogDebug(string.Format(MsgResources.AnErrorOccuredX, result.DetailedMessage), DebugLevel.Error);
				return null;
			}

			return result.Data;
		}
		public static HubEntry GetEntry(HubInstance instance, Guid id)
		{
			var result = instance.GetEntry(id, true);

			if (result.Result != SaveResult.Success)
			{
				LogManager.LogDebug(string.Format(MsgResources.AnErrorOccuredX, result.DetailedMessage), DebugLevel.Error);
				return null;
			}

			return result.Data;
		}
		public static UserService[] GetPasswordHubUrls(Guid connectionID)
		{
			var cloudClient = RDMOWebApiClientRegistry.Get(connectionID);

			// The null-conditional yields null when the client has no WebClient. In that case
			// GetHubs is never called.
			return cloudClient.WebClient?.GetHubs().Data;
		}
		public static HubVault GetVault(HubInstance instance, Guid id)
		{
			var result = instance.GetVault(id);

			if (result.Result != SaveResult.Success)
			{
				// Any non-Success result gives null, and nothing is logged.
				return null;
			}

			return result.Data;
		}
		public static HubVault[] GetVaults(HubInstance instance)
		{
			// Data is returned without checking Result.
			return instance.GetVaults().Data;
		}
		public static bool Login(IRDMOClient cloudClient, string userName = null)
		{
			RDMOLoginEntity entity = null;

			// Clears any earlier cancel flag before a new attempt, so a past cancel does not carry
			// into this one.
			cloudClient.UserCanceled = false;

			if (!cloudClient.IsLogged)
			{
				entity = cloudClient.Login(userName, null, true, UIResources.lblApplication);
			}

			// A client that was already logged in returns true at once, without processing
			// messages or persisting a header.
			if (cloudClient.IsLogged && entity == null)
			{
				return true;
			}

			RDMOManager.ProcessMessages(entity);

			// Both Success and Authorized count as logged in. Any other result, or a null entity,
			// falls through to the error message and false.
			if (entity?.Result == RDMOLoginResult.Success || entity?.Result == RDMOLoginResult.Authorized)
			{
				cloudClient.PersistHeader(entity);
				return true;
			}

			UIService.ShowErrorMessage(MsgResources.FailedToConnectToDaldevelCloud);

			return false;
		}

		public static void RemoveConnectionFromHubLoginItems(Guid connectionID)
		{
			RDMOWebApiClientRegistry.Remove(connectionID);
		}
		private static bool ConnectToHub(string host, string masterKey, IRDMOClient cloudClient, bool isForceConnect)
		{
			HubInstance instance;

			host = !host.ToLowerInvariant().StartsWith("http") ? "https://" + host : host;

			var tokens = new LucidTokens
			{
				AccessToken = cloudClient.BearerToken,
				RefreshToken = cloudClient.RefreshToken,
			};

			var loginAuthenticationParameter = CloudManager.GetLoginParameters();
			var context = new LucidContext(loginAuthenticationParameter.ClientID, tokens, loginAuthenticationParameter.Authority);

			// Tokens refreshed by the context are written back to the cloud client, so later calls
			// use the new tokens.
			context.OnUpdateLucidTokens += (sender, lucidTokens) => cloudClient.UpdateTokens(lucidTokens);

			try
			{
				// A cached instance for this host and email is reused unless isForceConnect is
				// set. Otherwise a new connection is made with the master key.
				instance = !isForceConnect && HubInstanceRegistry.Has(host, cloudClient.Email)
					? HubInstanceRegistry.Get(host, cloudClient.Email)
					: HubManager.Connect(host, masterKey, context);
			}
			catch (InvalidMasterKeyHubException e)
			{
				// Listed before the HubException and Exception handlers so that this case gets its
				// own message and a debug log entry.
				UIService.ShowErrorMessage(MsgResources.AccessDeniedMakeSureYourHostAndMasterKeyAreValid);
				LogManager.LogDebug(e.DetailedMessage, DebugLevel.Error);

				return false;
			}
			catch (HubException e)
			{
				string errorMessage;
				// An invalid token shows the same access-denied text as a bad master key.
				if (e.Result == SaveResult.InvalidToken)
				{
					errorMessage = MsgResources.AccessDeniedMakeSureYourHostAndMasterKeyAreValid;
				}
				else if (string.IsNullOrEmpty(e.Message) && string.IsNullOrEmpty(e.DetailedMessage))
				{
					// When both texts are empty, the SaveResult member name is shown instead of a
					// message.
					errorMessage = string.Format(MsgResources.AnErrorOccuredX, Enum.GetName(typeof(SaveResult), e.Result));
				}
				else
				{
					errorMessage = string.Format(MsgResources.AnErrorOccuredX, $"{e.Message} - {e.DetailedMessage}");
				}

				UIService.ShowErrorMessage(errorMessage);

				return false;
			}
			catch (Exception e)
			{
				LogManager.LogSilentErrorWithoutErrorHandling(e);
				UIService.ShowErrorMessage(MsgResources.AnUnexpectedErrorHasOccuredPleaseCheckTheApplicationLogForMoreInformation);

				return false;
			}

			// Only reached on success. It stores or overwrites the instance under host and email
			// for later reuse.
			HubInstanceRegistry.Set(host, cloudClient.Email, instance);

			return true;
		}

		// Members of the other version of this class (005 RemoteDesktopManager.Linux), joined here.
		/// <summary>
		/// A list of tuples: (hub key, host, username, client)
		/// </summary>
		public static List<(byte[] hubKey, string host, string username, HubClient client)> HubClients { get; set; } = new List<(byte[] hubKey, string host, string username, HubClient client)>();

		/// <summary>
		/// Connects to the host, and creates and registers a HubClient if the authenticated user is able to access this datasource
		/// </summary>
		/// <param name="username">For hub, username is likely to be an email address</param>
		/// <returns>Success, and the actual username of the authenticated user</returns>
		public static (bool success, string username) Connect(HubCredentialWebAuthentication webAuthentication, string host, string username, string privateKeyBase64Url, byte[] privateKeyBytes)
		{
			// Every request from this HttpClient passes through the credential delegate built from
			// webAuthentication.
			var httpClient = new HttpClient(new HubClientCredentialDelegate(webAuthentication));
			var client = new HubClient(host, httpClient);

			var healthz = client.GetHealthz().Version;
			Version version = new Version(healthz);

			// Servers whose reported version has a major number below 2020 are rejected. For
			// example, "2019.4.1" has major 2019 and fails here. This parse sits outside any try,
			// so a version string that Version cannot read throws to the caller.
			if (version.Major < 2020)
			{
				UIManager.ShowMessage(MsgResources.DataSourceNotSupported);
				return (false, null);
			}

			AuthenticationResult authResult;

			try
			{
				authResult = client.PreLogin();
			}
			catch (ApiException e)
			{
				UIManager.ShowErrorMessage("Unknown error: " + e.Message);
				return (false, null);
			}

			// Access is denied when there is no user, no encrypted hub key, or the user is
			// disabled.
			if (authResult?.AuthenticatedUser == null || authResult.EncryptedHubKey == null || !authResult.AuthenticatedUser.IsEnabled)
			{
				UIManager.ShowMessage(MsgResources.AccessDenied);
				return (false, null);
			}

			byte[] hubKey;
			try
			{
				// The RSA private key is first decrypted from the base64url blob using
				// privateKeyBytes. That RSA key then decrypts the base64 hub key. A failure in
				// either step shows the invitation-invalid message.
				var rsaPrivateKeyBytes = Daldevel.Cryptography.Managed.DecryptAsymmetric(Daldevel.Cryptography.Utils.DecodeFromBase64Url(privateKeyBase64Url), privateKeyBytes);
				hubKey = Daldevel.Cryptography.Managed.DecryptAsymmetric(Daldevel.Cryptography.Utils.DecodeFromBase64(authResult.EncryptedHubKey), rsaPrivateKeyBytes);
			}
			catch (Exception)
			{
				UIManager.ShowMessage(MsgResources.InvitationStateInvalidPleaseContactYourAdministratorToRequestAnInvitation);
				return (false, null);
			}

			if (hubKey == null)
			{
				UIManager.ShowMessage(MsgResources.UnknownError);
				return (false, null);
			}

			//Identity is validated by the response from loginResponse 
			var loginResp = client.Login();
			// Only a 200 login registers the client. Connect appends without checking for an
			// existing entry, so a repeated connect adds a duplicate, and lookups return the
			// earliest one.
			if (loginResp.StatusCode == 200)
			{
				HubClients.Add((hubKey, host, username, client));
			}

			// The username returned is the one passed in, paired with whether the login returned
			// 200.
			return (loginResp.StatusCode == 200, username);
		}

		public static Connection GetConnection(string host, string username, Guid repositoryID, Guid connectionID)
		{
			var authInfo = GetHubAuthInformation(host, username);
			// A lookup with no match gives the default tuple, whose client is null.
			if (authInfo.client == null)
			{
				return null;
			}

			return HubClientUtils.GetConnectionFromHubVault(authInfo.client, authInfo.hubKey, repositoryID, connectionID);
		}

		public static List<Connection> GetConnections(string host, string username, Guid repositoryID)
		{
			var authInfo = GetHubAuthInformation(host, username);
			if (authInfo.client == null)
			{
				return null;
			}

			return HubClientUtils.GetConnectionsFromHubVault(authInfo.client, authInfo.hubKey, repositoryID);
		}

		public static (byte[] hubKey, string host, string username, HubClient client) GetHubAuthInformation(string host, string username)
		{
			// Trim "http://" and "https://"
			host = StringUtils.TrimStart(StringUtils.TrimStart(host, "http://"), "https://");

			return HubClients.FirstOrDefault(h => StringUtils.TrimStart(StringUtils.TrimStart(h.host, "http://"), "https://") == host && h.username == username);
		}

		public static HubClient GetHubClient(string host, string username)
		{
			// Trim "http://" and "https://"
			host = StringUtils.TrimStart(StringUtils.TrimStart(host, "http://"), "https://");

			// With no match, FirstOrDefault yields a default tuple, so this returns a null client
			// instead of throwing.
			return HubClients.FirstOrDefault(h => StringUtils.TrimStart(StringUtils.TrimStart(h.host, "http://"), "https://") == host && h.username == username).client;
		}

		public static Vault GetVault(string host, string username, Guid vaultID)
		{
			var client = GetHubClient(host, username);
			if (client == null)
			{
				return null;
			}

			var result = HubClientUtils.GetVault(client, vaultID);
			// On error this logs and shows the message but still returns Item1. GetVaults, by
			// contrast, returns null on error.
			if (result.Item2 != null)
			{
				LogManager.LogSilentErrorWithoutErrorHandling(result.Item2);
				Daldevel.RemoteDesktopManager.Kernel.UIService.ShowErrorMessage(result.Item2.Message);
			}

			return result.Item1;
		}

		public static Vault[] GetVaults(string host, string username)
		{
			var client = GetHubClient(host, username);
			if (client == null)
			{
				return null;
			}

			var result = HubClientUtils.GetVaults(client);
			if (result.Item2 != null)
			{
				LogManager.LogSilentErrorWithoutErrorHandling(result.Item2);
				Daldevel.RemoteDesktopManager.Kernel.UIService.ShowErrorMessage(string.Format(MsgResources.AnErrorOccuredX, result.Item2.Message));
				return null;
			}

			return result.Item1;
		}

		private static void OnHandleException(object sender, Exception e)
		{
			// Logs the exception silently and shows nothing to the user.
			LogManager.LogSilentErrorWithoutErrorHandling(e);
		}
	}
}
