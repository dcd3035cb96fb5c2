namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>The dynamic value (e.g. an account of a vault) the user picked for an entry that uses a credential.</summary>
    public class CredentialDynamicParameterBrowseResult
    {
        /// <summary>
        /// Leaves Result false, so a default instance reads as cancelled.
        /// </summary>
        public CredentialDynamicParameterBrowseResult()
        {
        }

        /// <summary>
        /// Value and Description are kept as given, null included.
        /// </summary>
        public CredentialDynamicParameterBrowseResult(bool result, string value, string description)
        {
            this.Result = result;
            this.Value = value;
            this.Description = description;
        }

        public string Description { get; set; }

        /// <summary>True when the user picked a value; false when cancelled.</summary>
        public bool Result { get; set; }

        public string Value { get; set; }
    }
}
