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

			return cloudClient.WebClient?.GetHubs().Data;
		}
		public static HubVault GetVault(HubInstance instance, Guid id)
		{
			var result = instance.GetVault(id);

			if (result.Result != SaveResult.Success)
			{
				return null;
			}

			return result.Data;
		}
		public static HubVault[] GetVaults(HubInstance instance)
		{
			return instance.GetVaults().Data;
		}
		public static bool Login(IRDMOClient cloudClient, string userName = null)
		{
			RDMOLoginEntity entity = null;

			cloudClient.UserCanceled = false;

			if (!cloudClient.IsLogged)
			{
				entity = cloudClient.Login(userName, null, true, UIResources.lblApplication);
			}

			if (cloudClient.IsLogged && entity == null)
			{
				return true;
			}

			RDMOManager.ProcessMessages(entity);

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

			context.OnUpdateLucidTokens += (sender, lucidTokens) => cloudClient.UpdateTokens(tokens);

			try
			{
				instance = !isForceConnect && HubInstanceRegistry.Has(host, cloudClient.Email)
					? HubInstanceRegistry.Get(host, cloudClient.Email)
					: HubManager.Connect(host, masterKey, context);
			}
			catch (InvalidMasterKeyHubException e)
			{
				UIService.ShowErrorMessage(MsgResources.AccessDeniedMakeSureYourHostAndMasterKeyAreValid);
				LogManager.LogDebug(e.DetailedMessage, DebugLevel.Error);

				return false;
			}
			catch (HubException e)
			{
				string errorMessage;
				if (e.Result == SaveResult.InvalidToken)
				{
					errorMessage = MsgResources.AccessDeniedMakeSureYourHostAndMasterKeyAreValid;
				}
				else if (string.IsNullOrEmpty(e.Message) && string.IsNullOrEmpty(e.DetailedMessage))
				{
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

			HubInstanceRegistry.Set(host, cloudClient.Email, instance);

			return true;
		}
	}
}
