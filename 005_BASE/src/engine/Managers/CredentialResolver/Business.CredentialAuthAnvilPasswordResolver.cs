/*
 * Gets domain, username and password from the credential service's ResolveAuthAnvil lookup. A
 * connection's dynamic value can preselect the server password GUID so that resolving needs no
 * prompt.
 */
using Daldevel.RemoteDesktopManager.Business.Interfaces;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class CredentialAuthAnvilPasswordResolver : CredentialResolver
    {
        public CredentialAuthAnvilPasswordResolver(CredentialsConnection credentialsConnection) : base(credentialsConnection, CredentialResolveMode.AlwaysNew)
        {

        }
        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            // The lookup uses the credentials this resolver was built with, not credConnection.
            // The three values are copied only when Result is true, so a failure assigns nothing.
            var resolvePasswordResult = Kernel.CredentialService.ResolveAuthAnvil(this.credentialsConnection);
            if (resolvePasswordResult.Result)
            {
                this.Domain = resolvePasswordResult.Domain;
                this.UserName = resolvePasswordResult.UserName;
                this.Password = resolvePasswordResult.Password;
            }

            return resolvePasswordResult.Result;
        }
        public override void InjectDynamicValue(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            var dynamicValue = GetCredentialDynamicValue(owner, destination);
            // Nothing is injected for a null owner, a null credential or an empty dynamic value.
            // Otherwise the owner's CredentialDynamicValue becomes the password GUID, and
            // prompting is turned off so the stored choice is used directly.
            if (owner == null || credentialConnection == null || string.IsNullOrEmpty(dynamicValue))
            {
                return;
            }

            credentialConnection.AuthAnvilPasswordServerPasswordGuid = owner.CredentialDynamicValue;
            credentialConnection.PromptForCredential = false;
        }
    }
}
