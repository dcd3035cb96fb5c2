/*
 * Holds every setting a data entry can carry, as one flat set of fields covering web logins,
 * accounts, cards, bank and e-mail accounts, passports, software, wallets, Wi-Fi and more, plus a
 * list of the kinds the entry holds. The query methods read that kind list and skip null items in
 * it. They also guard the optional arrays, so callers get an empty result instead of null. The
 * class also serves as an IWebConnection. Each web member reads the Web-prefixed field when any
 * kind in the list is Web, and otherwise reads the generic field. The small classes at the end
 * hold one kind, one alarm, one named custom value and the cryptocurrency key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Business.Connections.Attributes;
using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The settings of a data entry (and of credential entries that hold data): the kinds it holds
    /// (<see cref="ConnectionTypes"/>) and the fields of every kind (web, account, card, bank, email, passport, ...).
    /// </summary>
    public class DataEntryConnection : IWebConnection
    {
        /// <summary>
        /// Starts as an empty list, and neither setter ever stores null here. Items added through
        /// ConnectionTypes can still be null, which is why every query below checks each item.
        /// </summary>
        private List<DataEntryConnectionTypeInfo> connectionTypes = new List<DataEntryConnectionTypeInfo>();

        /// <summary>The kinds of data this entry holds (the first one is the main kind).</summary>
        public List<DataEntryConnectionTypeInfo> ConnectionTypes
        {
            get => connectionTypes;
            // A null assignment becomes an empty list. Unlike ConnectionTypeInfos, this setter
            // keeps null items and keeps the caller's list instance, so later changes to that list
            // show up in the entry.
            set => connectionTypes = value ?? new List<DataEntryConnectionTypeInfo>();
        }

        /// <summary>
        /// Excluded from both XmlSerializer and Json.NET, so the kinds are written once, through
        /// ConnectionTypes.
        /// </summary>
        [XmlIgnore, JsonIgnore]
        public DataEntryConnectionTypeInfo[] ConnectionTypeInfos
        {
            // Each read builds a new array. Replacing a slot in it leaves the entry unchanged, so
            // write the whole array back through the setter.
            get => connectionTypes.ToArray();
            // Null items are dropped and a null array gives an empty list. For example, assigning
            // [Web, null, Bank] stores a list of two items.
            set => connectionTypes = value == null ? new List<DataEntryConnectionTypeInfo>() : value.Where(v => v != null).ToList();
        }

        /// <summary>
        /// Starts non-null, but the setter accepts null, so readers of PrivateKey should not assume
        /// an instance.
        /// </summary>
        public CryptocurrencyStorage CryptocurrencyStorage { get; set; } = new CryptocurrencyStorage();

        public WebBrowserAuthenticationMode AuthenticationMode { get; set; }

        public bool AutoFillLogin { get; set; } = true;

        public bool AutomaticRefresh { get; set; }

        public int AutomaticRefreshTime { get; set; }

        public int DelayedRefreshTime { get; set; }

        public bool UrlEncodeBasicAuthentication { get; set; }

        /// <summary>
        /// The setter accepts null. GetDataEntryAlarmValues is the null-safe way to read it.
        /// </summary>
        public DataEntryAlarmValue[] Alarms { get; set; } = new DataEntryAlarmValue[0];

        public string ApplicationSendKeyPassword { get; set; } = string.Empty;

        public string ApplicationSendKeyUsername { get; set; } = string.Empty;

        public string BankAccountAddress { get; set; } = string.Empty;

        [SensitiveProperty(SensitivePropertyType.Sensitive)]
        public string BankAccountNumber { get; set; } = string.Empty;

        public string BankAccountOwner { get; set; } = string.Empty;

        public string BankAccountType { get; set; } = string.Empty;

        public string BankBranch { get; set; } = string.Empty;

        public string BankContact { get; set; } = string.Empty;

        public string BankName { get; set; } = string.Empty;

        public string BankPhone { get; set; } = string.Empty;

        [SensitiveProperty(SensitivePropertyType.Sensitive)]
        public string BankPin { get; set; } = string.Empty;

        public string BankRoutingNumber { get; set; } = string.Empty;

        public string BankSWIFT { get; set; } = string.Empty;

        public WebBrowserApplication BrowserApplication { get; set; }

        public BrowserExtensionLinkerCompareType BrowserExtensionLinkerCompareTypeAccount { get; set; }

        public BrowserExtensionLinkerCompareType BrowserExtensionLinkerCompareTypeWeb { get; set; }

        public string CredentialConnectionGroup { get; set; } = string.Empty;

        public string CredentialConnectionID { get; set; } = string.Empty;

        public string CredentialDynamicDescription { get; set; } = string.Empty;

        public string CredentialDynamicValue { get; set; } = string.Empty;

        public string CreditCardCustomerServicePhone { get; set; } = string.Empty;

        public DateTime? CreditCardExpirationDate { get; set; }

        public string CreditCardExpirationMonth { get; set; } = string.Empty;

        public string CreditCardExpirationYear { get; set; } = string.Empty;

        public bool CreditCardHideSensitive { get; set; }

        public string CreditCardInternationalServicePhone { get; set; } = string.Empty;

        public string CreditCardIssuingBank { get; set; } = string.Empty;

        [SensitiveProperty(SensitivePropertyType.Sensitive)]
        public string CreditCardNumber { get; set; } = string.Empty;

        public string CreditCardOwner { get; set; } = string.Empty;

        public string CreditCardPassword { get; set; } = string.Empty;

        [SensitiveProperty(SensitivePropertyType.Sensitive)]
        public string CreditCardPin { get; set; } = string.Empty;

        [SensitiveProperty(SensitivePropertyType.Sensitive)]
        public string CreditCardSecureCode { get; set; } = string.Empty;

        [SensitiveProperty(SensitivePropertyType.Sensitive)]
        public string CreditCardSecurity { get; set; } = string.Empty;

        public string CreditCardType { get; set; } = string.Empty;

        public DateTime? CreditCardValidFromDate { get; set; }

        public string CreditCardValidFromMonth { get; set; } = string.Empty;

        public string CreditCardValidFromYear { get; set; } = string.Empty;

        public string CreditCardVerifiedBy { get; set; } = string.Empty;

        public WebCustomAutoFillHtmlItem[] CustomAutoFillHtmlItems { get; set; } = new WebCustomAutoFillHtmlItem[0];

        public string CustomJavaScript { get; set; } = string.Empty;

        public string Domain { get; set; } = string.Empty;

        public string DomainHtmlElementName { get; set; } = string.Empty;

        public string DownloadUrl { get; set; } = string.Empty;

        public string Email { get; set; } = string.Empty;

        public EmailAuthenticationType EmailIMAPAuthentication { get; set; }

        public string EmailIMAPHostName { get; set; } = string.Empty;

        public string EmailIMAPPassword { get; set; } = string.Empty;

        /// <summary>
        /// 143 is the standard IMAP port without implicit TLS; EmailIMAPSSL is kept separately and
        /// does not change this default.
        /// </summary>
        public int EmailIMAPPort { get; set; } = 143;

        public bool EmailIMAPSSL { get; set; }

        public string EmailIMAPUserName { get; set; } = string.Empty;

        public EmailAuthenticationType EmailPOP3Authentication { get; set; }

        public string EmailPOP3HostName { get; set; } = string.Empty;

        public string EmailPOP3Password { get; set; } = string.Empty;

        /// <summary>
        /// 110 is the standard POP3 port without implicit TLS.
        /// </summary>
        public int EmailPOP3Port { get; set; } = 110;

        public bool EmailPOP3SSL { get; set; }

        public string EmailPOP3UserName { get; set; } = string.Empty;

        public bool EmailSMIME { get; set; }

        public EmailAuthenticationType EmailSMTPAuthentication { get; set; }

        public string EmailSMTPHostName { get; set; } = string.Empty;

        public string EmailSMTPPassword { get; set; } = string.Empty;

        /// <summary>
        /// 25 is the standard SMTP port.
        /// </summary>
        public int EmailSMTPPort { get; set; } = 25;

        public bool EmailSMTPRequiresAuthentication { get; set; }

        public bool EmailSMTPSSL { get; set; }

        public bool EmailSMTPUseSamesAsIncoming { get; set; }

        public string EmailSMTPUserName { get; set; } = string.Empty;

        public string EmailYourName { get; set; } = string.Empty;

        public bool EnableWebBrowserExtension { get; set; }

        public EquivalentUrlItem[] EquivalentUrlItems { get; set; } = new EquivalentUrlItem[0];

        public DataEntryOtherValue[] Others { get; set; } = new DataEntryOtherValue[0];

        public string PassportCountryCode { get; set; } = string.Empty;

        /// <summary>
        /// Not nullable, unlike the other dates here, so an unset value reads as DateTime.MinValue
        /// rather than null.
        /// </summary>
        public DateTime PassportExpiration { get; set; }

        public string PassportFirstName { get; set; } = string.Empty;

        public Gender PassportGender { get; set; }

        public string PassportLastName { get; set; } = string.Empty;

        public string PassportMiddleName { get; set; } = string.Empty;

        public string PassportNumber { get; set; } = string.Empty;

        public string Password { get; set; } = string.Empty;

        public bool PasswordForAdministrator { get; set; }

        public string PasswordHtmlElementName { get; set; } = string.Empty;

        public string PersonalConnectionID { get; set; } = string.Empty;

        public string PrivateVaultSearchString { get; set; } = string.Empty;

        public string RegularExpression { get; set; } = string.Empty;

        public string SafeDepositAddress { get; set; } = string.Empty;

        public string SafeDepositBoxNumber { get; set; } = string.Empty;

        public string SafeDepositCustomerServiceNumber { get; set; } = string.Empty;

        public string SafeDepositInstitution { get; set; } = string.Empty;

        public string SafeDepositPasscode { get; set; } = string.Empty;

        public bool SecureNoteIsProtected { get; set; }

        public string SecureNoteRtf { get; set; } = string.Empty;

        public SecureNoteType SecureNoteType { get; set; }

        [SensitiveProperty(SensitivePropertyType.Sensitive)]
        public string SecurityAnswer1 { get; set; } = string.Empty;

        [SensitiveProperty(SensitivePropertyType.Sensitive)]
        public string SecurityAnswer2 { get; set; } = string.Empty;

        [SensitiveProperty(SensitivePropertyType.Sensitive)]
        public string SecurityAnswer3 { get; set; } = string.Empty;

        [SensitiveProperty(SensitivePropertyType.Sensitive)]
        public string SecurityAnswer4 { get; set; } = string.Empty;

        [SensitiveProperty(SensitivePropertyType.Sensitive)]
        public string SecurityAnswer5 { get; set; } = string.Empty;

        public string SecurityQuestion1 { get; set; } = string.Empty;

        public string SecurityQuestion2 { get; set; } = string.Empty;

        public string SecurityQuestion3 { get; set; } = string.Empty;

        public string SecurityQuestion4 { get; set; } = string.Empty;

        public string SecurityQuestion5 { get; set; } = string.Empty;

        public string SendKeyCredentialConnectionID { get; set; } = string.Empty;

        public string Software { get; set; } = string.Empty;

        public string SoftwareBuild { get; set; } = string.Empty;

        public string SoftwareEmail { get; set; } = string.Empty;

        public DateTime? SoftwareExpiration { get; set; }

        public DefaultBoolean SoftwareHidden { get; set; }

        public bool SoftwareIsAutomaticRenewal { get; set; }

        public bool SoftwareIsSubscription { get; set; }

        public string SoftwareLanguage { get; set; } = string.Empty;

        public long SoftwareLicenseCount { get; set; }

        public string SoftwareManufacturer { get; set; } = string.Empty;

        public DateTime? SoftwarePurchase { get; set; }

        [SensitiveProperty(SensitivePropertyType.Sensitive)]
        public string SoftwareSerials { get; set; } = string.Empty;

        public string SoftwareSupplier { get; set; } = string.Empty;

        public string SoftwareUserName { get; set; } = string.Empty;

        public string SoftwareVersion { get; set; } = string.Empty;

        public string SubmitHtmlElementName { get; set; } = string.Empty;

        public string Url { get; set; } = string.Empty;

        public string UserName { get; set; } = string.Empty;

        public string UsernameHtmlElementName { get; set; } = string.Empty;

        [SensitiveProperty(SensitivePropertyType.Sensitive)]
        public string WalletDriverLicense { get; set; } = string.Empty;

        public string WalletMembership { get; set; } = string.Empty;

        [SensitiveProperty(SensitivePropertyType.Sensitive)]
        public string WalletSocialSecurityNumber { get; set; } = string.Empty;

        public DataEntryWalletType WalletType { get; set; }

        public WebBrowserApplication WebBrowserApplication { get; set; }

        public string WebDomain { get; set; } = string.Empty;

        public string WebDomainHtmlElementName { get; set; } = string.Empty;

        public bool WebEnableWebBrowserExtension { get; set; }

        public string WebFormIdHtmlElementName { get; set; } = string.Empty;

        /// <summary>
        /// This default is passed unchanged through IWebConnection.OTPCodeSize.
        /// </summary>
        public OTPCodeSize WebOTPCodeSize { get; set; } = (OTPCodeSize)6;

        public OTPHashAlgorithm WebOTPHashAlgorithm { get; set; }

        public string WebOTPHtmlElementName { get; set; } = string.Empty;

        [SensitiveProperty(SensitivePropertyType.Sensitive)]
        public string WebOTPKey { get; set; } = string.Empty;

        /// <summary>
        /// This default is passed unchanged through IWebConnection.OTPTimeStep.
        /// </summary>
        public int WebOTPTimeStep { get; set; } = 30;

        public string WebPassword { get; set; } = string.Empty;

        public string WebPasswordHtmlElementName { get; set; } = string.Empty;

        public string WebRegularExpression { get; set; } = string.Empty;

        public string WebSubmitHtmlElementName { get; set; } = string.Empty;

        public string WebUserName { get; set; } = string.Empty;

        public string WebUsernameHtmlElementName { get; set; } = string.Empty;

        public string WifiAirPortId { get; set; } = string.Empty;

        public string WifiAttachedStoragePassword { get; set; } = string.Empty;

        public string WifiBaseStationName { get; set; } = string.Empty;

        public string WifiBaseStationPassword { get; set; } = string.Empty;

        public string WifiNetworkName { get; set; } = string.Empty;

        public string WifiServerIpAddress { get; set; } = string.Empty;

        public string WifiSupportPhoneNumber { get; set; } = string.Empty;

        public string WifiWirelessNetworkPassword { get; set; } = string.Empty;

        public WifiSecurity WifiWirelessSecurity { get; set; }

        /// <summary>
        /// Scans the whole list, not only the main kind, and ignores null items. An empty list
        /// gives false.
        /// </summary>
        public bool HasType(DataEntryConnectionType type)
        {
            return connectionTypes.Any(info => info != null && info.DataEntryConnectionType == type);
        }

        /// <summary>
        /// Returns the first item whose kind matches. A null or empty subType matches any subtype;
        /// otherwise subtypes compare case-insensitively. For example, with [Web "a", Web "Login"],
        /// Find(Web, "login") returns the second item and Find(Web, null) returns the first.
        /// Returns null when nothing matches.
        /// </summary>
        public DataEntryConnectionTypeInfo Find(DataEntryConnectionType type, string subType)
        {
            return connectionTypes.FirstOrDefault(info => info != null && info.DataEntryConnectionType == type
                                                           && (string.IsNullOrEmpty(subType) || string.Equals(info.SubConnectionType, subType, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>The main kind of the entry (its first kind).</summary>
        public DataEntryConnectionType CommonConnectionType()
        {
            // Leading null items are skipped. With no non-null item, the result is the enum's
            // default value, which cannot be told apart from a real kind with that value.
            DataEntryConnectionTypeInfo first = connectionTypes.FirstOrDefault(info => info != null);
            return first == null ? default(DataEntryConnectionType) : first.DataEntryConnectionType;
        }

        public string CommonConnectionSubType()
        {
            // Gives an empty string both when there is no non-null item and when the first item's
            // SubConnectionType was set to null.
            return connectionTypes.FirstOrDefault(info => info != null)?.SubConnectionType ?? string.Empty;
        }

        public DataEntryAlarmValue[] GetDataEntryAlarmValues()
        {
            // A non-null Alarms is returned as the same array instance, so edits to its items
            // reach the entry. Null gives a new empty array.
            return Alarms ?? new DataEntryAlarmValue[0];
        }

        /// <summary>The custom values of the entry, all of them or those with the given name.</summary>
        public DataEntryOtherValue[] GetDataEntryOtherValues(string name)
        {
            // Guards against Others having been set to null.
            DataEntryOtherValue[] values = Others ?? new DataEntryOtherValue[0];
            // Without a name, the whole array comes back as is, null items included. With a name,
            // null items are skipped and matching is case-insensitive, and names need not be
            // unique. For example, Others [Pin, pin, Note] with name "PIN" gives two values.
            return string.IsNullOrEmpty(name) ? values : values.Where(v => v != null && string.Equals(v.Name, name, StringComparison.OrdinalIgnoreCase)).ToArray();
        }

        /// <summary>
        /// Re-evaluated on every access. It is true when Web appears anywhere in the list, even if
        /// the main kind is something else.
        /// </summary>
        private bool IsWebKind => HasType(DataEntryConnectionType.Web);

        /// <summary>
        /// The members below are explicit interface implementations, reachable only through an
        /// IWebConnection reference. The URL is shared by every kind, so it does not depend on
        /// IsWebKind.
        /// </summary>
        string IWebConnection.WebBrowserUrl => Url;

        /// <summary>
        /// For example, an entry with kinds [Account, Web] answers with WebUserName, even though
        /// its main kind is Account.
        /// </summary>
        string IWebConnection.WebBrowserUserName => IsWebKind ? WebUserName : UserName;

        string IWebConnection.WebBrowserPassword => IsWebKind ? WebPassword : Password;

        string IWebConnection.WebBrowserDomain => IsWebKind ? WebDomain : Domain;

        /// <summary>
        /// The generic fields have no form-id counterpart, so this is read the same way whatever
        /// the kind.
        /// </summary>
        string IWebConnection.FormId => WebFormIdHtmlElementName;

        string IWebConnection.UserNameControlId => IsWebKind ? WebUsernameHtmlElementName : UsernameHtmlElementName;

        string IWebConnection.DomainControlId => IsWebKind ? WebDomainHtmlElementName : DomainHtmlElementName;

        string IWebConnection.PasswordControlId => IsWebKind ? WebPasswordHtmlElementName : PasswordHtmlElementName;

        /// <summary>
        /// The generic fields have no OTP control name, so entries without the Web kind report an
        /// empty string.
        /// </summary>
        string IWebConnection.OTPControlId => IsWebKind ? WebOTPHtmlElementName : string.Empty;

        string IWebConnection.SubmitControlId => IsWebKind ? WebSubmitHtmlElementName : SubmitHtmlElementName;

        /// <summary>
        /// The OTP key and the three OTP settings below always come from the Web fields, whether or
        /// not IsWebKind holds.
        /// </summary>
        string IWebConnection.OTPKey => WebOTPKey;

        int IWebConnection.OTPTimeStep => WebOTPTimeStep;

        OTPHashAlgorithm IWebConnection.OTPHashAlgorithm => WebOTPHashAlgorithm;

        OTPCodeSize IWebConnection.OTPCodeSize => WebOTPCodeSize;
    }

    /// <summary>One kind of data held by a data entry.</summary>
    public class DataEntryConnectionTypeInfo
    {
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create instances when reading.
        /// </summary>
        public DataEntryConnectionTypeInfo()
        {
        }

        public DataEntryConnectionTypeInfo(DataEntryConnectionType dataEntryConnectionType, string subConnectionType = "")
        {
            DataEntryConnectionType = dataEntryConnectionType;
            // Normalizes a null subtype to an empty string, so a new item built here never carries
            // null.
            SubConnectionType = subConnectionType ?? string.Empty;
        }

        public DataEntryConnectionType DataEntryConnectionType { get; set; }

        /// <summary>
        /// The setter does not normalize. A serializer or caller can therefore store null, which
        /// Find and CommonConnectionSubType both tolerate.
        /// </summary>
        public string SubConnectionType { get; set; } = string.Empty;
    }

    /// <summary>
    /// One alarm record kept in DataEntryConnection.Alarms. Only AlarmCode is tagged as a sensitive
    /// property.
    /// </summary>
    public class DataEntryAlarmValue
    {
        public string Employee { get; set; } = string.Empty;

        public string EmployeeCode { get; set; } = string.Empty;

        [SensitiveProperty(SensitivePropertyType.Sensitive)]
        public string AlarmCode { get; set; } = string.Empty;

        public bool IsProtected { get; set; }

        public string Note { get; set; } = string.Empty;
    }

    /// <summary>
    /// A named custom value. Names are matched case-insensitively by GetDataEntryOtherValues and
    /// may repeat.
    /// </summary>
    public class DataEntryOtherValue
    {
        public string Name { get; set; } = string.Empty;

        public string Value { get; set; } = string.Empty;

        public bool IsProtected { get; set; }
    }

    /// <summary>
    /// Wraps the private key in its own object. DataEntryConnection creates one for each new entry.
    /// </summary>
    public class CryptocurrencyStorage
    {
        [SensitiveProperty(SensitivePropertyType.Sensitive)]
        public string PrivateKey { get; set; } = string.Empty;
    }
}
