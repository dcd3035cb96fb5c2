/*
 * Holds the ID, name, user name and password of one imported credential, all as strings.
 */
namespace Daldevel.RemoteDesktopManager.Business.Importers.RoyalTSV3
{
    public interface ICredential
    {
        string CredentialId { get; set; }
        string CredentialName  { get; set; }
        string CredentialPassword { get; set; }
        string CredentialUsername  { get; set; }
    }
}
