namespace RemoteDesktopManager.AddOn
{
    // Resolved credentials of an entry, as handed to sessions and add-ons.
    public class CredentialInfo
    {
        public string UserName { get; set; } = string.Empty;

        public string Domain { get; set; } = string.Empty;

        public string Password { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        public string AssociatedEmail { get; set; } = string.Empty;

        public string UPN { get; set; } = string.Empty;

        public string PrivateKeyConnectionID { get; set; } = string.Empty;

        public string PrivateKeyFileName { get; set; } = string.Empty;

        public string PrivateKeyData { get; set; } = string.Empty;

        public string PrivateKeyPassPhrase { get; set; } = string.Empty;

        public bool PrivateKeyPromptForPassPhrase { get; set; }

        public string PrivateKeyOverrideUsername { get; set; } = string.Empty;

        public string PrivateKeyOverridePassword { get; set; } = string.Empty;

        // Numeric value of the PrivateKeyType.
        public int PrivateKeyType { get; set; }

        // Rights of the user on the credential; all granted unless the resolver says otherwise.
        public bool CanUsePassword { get; set; } = true;

        public bool CanViewPassword { get; set; } = true;

        public bool CanUseInsecure { get; set; } = true;
    }
}
