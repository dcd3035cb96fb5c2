/*
 * Reads fields of stored secrets by secret ID, lists all entries, resolves an ID from a name and
 * checks whether an ID exists; as an IDisposable it should be disposed when finished.
 */
using System;

namespace Daldevel.RemoteDesktopManager.Business.SecretServer
{
    public interface ISecretServerAdapter : IDisposable
    {
		bool IsConnected { get; }

		string GetDomain(string secretId);
		SecretServerEntry[] GetEntries();
		string GetIDByName(string secretName);
		string GetName(string secretId);
		string GetPassword(string secretId);
		string GetTemplate(string secretId);
		string GetUserName(string secretId);

        SecretServerGetCredentialsResult GetCredentials(string secretId);

        bool IsSecretIdExists(string secretId);
	}
}
