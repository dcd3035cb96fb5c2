// Stands in for PasswordManagerAccess.OnePassword (detunized/password-manager-access): what the program reads of a
// vault description and of an open session. Partial so the library's client can add the keys it keeps.
namespace PasswordManagerAccess.OnePassword
{
    public partial class VaultInfo
    {
        public string Id { get; set; }

        public string Name { get; set; }
    }

    public partial class Session
    {
        public string Id { get; set; }
    }
}
