/*
 * Option enums for the credential settings: the double-click action, how a host is resolved, list
 * sort order and the modes of several external vaults. Every member carries an explicit number, so
 * adding or reordering members leaves existing values unchanged. The member with value 0 is what
 * an unset property of these types holds; in CredentialsConnection, for example, DefaultAction
 * starts as OptionInherit and CyberArkApiVersion as V10.
 */
namespace Daldevel.RemoteDesktopManager
{
    /// <summary>What double-clicking a credential entry does.</summary>
    public enum CredentialEntryAction
    {
        OptionInherit = 0,
        Manage = 1,
        OpenConnection = 2,
        WebBrowser = 3,
        DataEntry = 4,
        ApplicationSendKey = 5,
    }

    /// <summary>Where the host of a resolved credential comes from.</summary>
    public enum CredentialHostResolvingSource
    {
        Default = 0,
        TokenOnly = 1,
    }

    public enum LastPassModeType
    {
        Default = 0,
        WebFiller = 1,
    }

    public enum PasswordListSortPriority
    {
        Description = 0,
        Host = 1,
        User = 2,
        UserHostDescriptionExpired = 3,
        ExpiredUserHostDescription = 4,
    }

    public enum AuthAnvilPasswordServerListMode
    {
        Public = 0,
        Private = 1,
    }

    public enum CyberArkApiVersion
    {
        /// <summary>
        /// V10 is 0 and V9 is 1, so the numbers do not follow the version order. Compare members by
        /// name, not with &lt; or &gt;.
        /// </summary>
        V10 = 0,
        V9 = 1,
    }

    public enum CyberArkAuthenticationMode
    {
        CyberArk = 0,
        Windows = 1,
        LDAP = 2,
        Radius = 3,
    }

    public enum CyberArkDomainField
    {
        /// <summary>
        /// Same names and numbers as CyberArkDomainSearchMethod, but the two are separate types and
        /// need an explicit cast to convert.
        /// </summary>
        Address = 0,
        CustomAttribute = 1,
    }

    public enum CyberArkDomainSearchMethod
    {
        Address = 0,
        CustomAttribute = 1,
    }

    public enum CyberArkAimCertificateMode
    {
        None = 0,
        Thumbprint = 1,
    }

    public enum OnePasswordModeType
    {
        NotSet = 0,
        Web = 1,
        IntegratedApplication = 2,
    }

    public enum OnePasswordWebHostMode
    {
        My1PasswordAccount = 0,
        SelfHostedServer = 1,
    }

    public enum OnePasswordWebEndpoint
    {
        OnePasswordCom = 0,
        OnePasswordCa = 1,
        OnePasswordEu = 2,
    }

    public enum PassPortalHostMode
    {
        TeamxConnectAddress = 0,
        Custom = 1,
    }

    public enum PasswordStateApiMode
    {
        ApiKey = 0,
        WindowsIntegrated = 1,
        Modern = 2,
    }

    public enum SecretServerCredentialMode
    {
        Default = 0,
        PrivateKey = 1,
        ActiveMessage = 2,
    }
}
