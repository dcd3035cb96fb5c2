/*
 * Keeps credentials typed by the user in a static list for the life of the process, looked up and
 * removed by connection ID. SetupInMemoryCredential prompts for the login and stores every new
 * credential under the same fixed ID literal. For that ID, Get returns the earliest stored
 * credential and Clear removes them all.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using System.Collections.Generic;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class InMemoryPasswordManager
    {
        public static void ClearInMemoryCredential(string connectionID)
        {
            InMemoryCredentials?.RemoveAll(c => c.CredentialConnectionID == connectionID);
        }

        public static InMemoryCredential GetInMemoryCredential(string connectionID)
        {
            return InMemoryCredentials?.FirstOrDefault(c => c.CredentialConnectionID == connectionID);
        }

        public static InMemoryCredential SetupInMemoryCredential(string username, string domain)
        {
            var result = UIService.ShowUserLogin(username, domain, string.Empty);

            // A null or cancelled dialog stores nothing.
            if (result == null || result.Cancel)
            {
                return null;
            }

            var newCredential = new InMemoryCredential(result.UserName, result.Domain, result.Password, "9F3C3BCF-068A-4927-B996-CA52154CAE3B");
            InMemoryCredentials.Add(newCredential);
            return newCredential;
        }


        public static List<InMemoryCredential> InMemoryCredentials { get; set; } = new List<InMemoryCredential>();

    }
}
