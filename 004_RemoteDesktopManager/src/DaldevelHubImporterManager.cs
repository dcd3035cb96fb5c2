/*
 * Turns local connection records into Hub entries and adds them to a Hub vault, once a shared
 * login and Hub instance are in place. Connect must succeed first: it logs the shared importer
 * client in once, builds a token context whose refreshes flow back into that client, and stores
 * the resolved instance in a static field that ImportEntry writes to. FillDataEntryHub maps a data
 * entry connection to a typed Hub entry by its connection type.
 * FinalizeHubEntrySetupAndImportToHub copies name, ID, credentials, description and tags onto such
 * an entry and imports it. Import failures are logged silently, while connection and vault errors
 * are shown in the UI.
 */
using Devolution.RemoteDesktopManager.Managers;
using Daldevel.Cloud.ApiWrapper.Models;
using Daldevel.Hub.Interoperability.Entities;
using Daldevel.Hub.Interoperability.Entities.Entries;
using Daldevel.Hub.Interoperability.Entities.Instances;
using Daldevel.Hub.Interoperability.Manager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.RDMOProxy;
using Daldevel.Utils;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class DaldevelHubImporterManager
    {
        /// <summary>
        /// Backing field for HubClientImporter, shared by every caller in the process.
        /// </summary>
        private static RDMOWebApiClient hubClientImporter;

        /// <summary>
        /// Creates the client on first access and reuses it afterwards, so the login, bearer token
        /// and refresh token held on it carry over between Connect calls.
        /// </summary>
        public static RDMOWebApiClient HubClientImporter => hubClientImporter ?? (hubClientImporter = new RDMOWebApiClient(new RDMOManager.CloudManagerWrapper()));
        /// <summary>
        /// Set after a successful login in Connect and writable from outside, since the Hub service
        /// exposes it, so clearing it makes the next Connect log in again.
        /// </summary>
        public static bool IsLogged { get; set; }
        /// <summary>
        /// Instance resolved by the last successful Connect; ImportEntry sends every entry to it,
        /// so Connect has to succeed before any import.
        /// </summary>
        private static HubInstance hubInstance;

        /// <summary>
        /// Returns true once the client is logged in and an instance for the host is held; returns
        /// false after a failed login or a Hub error, and in that case the previously stored
        /// instance is left unchanged.
        /// </summary>
        public static bool Connect(string host, string masterKey)
        {
            if (!host.ToLowerInvariant().StartsWith("http"))
            {
                host = $"https://{host}";
            }

            // Login runs only while IsLogged is false, so later calls reuse the tokens already on
            // the client.
            if (!IsLogged)
            {
                // On a failed login, Connect returns false and leaves IsLogged false, so the next
                // call tries again.
                bool loggin = DaldevelHubCredentialManager.Login(HubClientImporter);
                if (!loggin)
                {
                    return false;
                }
                else
                {
                    IsLogged = true;
                }

            }

            // Wraps the client's current access and refresh tokens with the client ID and
            // authority from the login parameters, so the Hub library can authenticate with them.
            var tokens = new Hub.Interoperability.Entities.Authentication.LucidTokens() { AccessToken = HubClientImporter.BearerToken, RefreshToken = HubClientImporter.RefreshToken };
            var loginParameters = CloudManager.GetLoginParameters();
            var lucidContext = new Hub.Interoperability.Entities.Authentication.LucidContext(loginParameters.ClientID, tokens, loginParameters.Authority);
            // When the Hub library renews tokens, they are written back into the shared client, so
            // its later calls and the next Connect use the fresh pair.
            lucidContext.OnUpdateLucidTokens += (sender, lucidTokens) =>
            {
                HubClientImporter.UpdateTokens(lucidTokens);
            };
            try
            {
                // A registry match on host plus the client's email reuses the cached instance and
                // ignores both the master key and the context built above. Only a new host and
                // user pair calls HubManager.Connect with them.
                hubInstance = HubInstanceRegistry.Has(host, HubClientImporter.Email) ? HubInstanceRegistry.Get(host, HubClientImporter.Email) : HubManager.Connect(host, masterKey, lucidContext);
            }
            catch (Hub.Interoperability.Exceptions.InvalidMasterKeyHubException e)
            {
                // A rejected master key shows an access-denied message, and its details are logged
                // only at debug level.
                UIService.ShowErrorMessage(MsgResources.AccessDeniedMakeSureYourHostAndMasterKeyAreValid);
                LogManager.LogDebug(e.DetailedMessage);
                return false;
            }
            catch (Hub.Interoperability.Exceptions.HubException e)
            {
                // Any other Hub error shows both its message and its detailed message to the user.
                UIService.ShowErrorMessage(string.Format(MsgResources.AnErrorOccuredX, $"{e.Message} - {e.DetailedMessage}"));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Lists the hubs for the importer's account. Returns null when the client's web client is
        /// null, but throws if GetHubs itself returns null.
        /// </summary>
        public static UserService[] GetPasswordHubUrls()
        {
            return HubClientImporter?.WebClient?.GetHubs().Data;
        }

        /// <summary>
        /// The parameter hides the static field, so this lists vaults of whatever instance is
        /// passed, not the one stored by Connect. On failure it shows the detailed message and
        /// returns null, so callers must check for null.
        /// </summary>
        public static HubVault[] GetVaults(HubInstance hubInstance)
        {
            var result = hubInstance.GetVaults();
            if (result.Success)
            {
                return result.Data;
            }
            else
            {
                UIService.ShowErrorMessage(string.Format(MsgResources.AnErrorOccuredX, result.DetailedMessage));
            }

            return null;
        }

        /// <summary>
        /// Adds one entry to the instance stored by Connect. A failure is logged silently with the
        /// detailed message, or with the plain message when the detailed one is null or empty, and
        /// the caller only sees false.
        /// </summary>
        public static bool ImportEntry(HubEntry hubEntry)
        {
            var result = Hub.Interoperability.Handler.Importer.AddEntry(hubInstance, hubEntry);
            if (result.Success)
            {
                return true;
            }
            else
            {
                LogManager.LogSilentError(string.IsNullOrEmpty(result.DetailedMessage) ? result.Message : result.DetailedMessage, logInApp: true);
                return false;
            }
        }

        /// <summary>
        /// Builds a typed Hub entry from a data entry connection according to its connection type
        /// and hands it back through hubEntry. Unmatched types, and wallet types other than the
        /// three handled, leave hubEntry as it was. Only the alarm branch imports entries itself
        /// and uses addFolderAsTag and failedImportConnections; every other branch returns false
        /// with the built entry still in hubEntry.
        /// </summary>
        private static bool FillDataEntryHub(System.Guid vaultID, bool addFolderAsTag, DataEntryConnectionTypeInfo dataEntryConnectionTypeInfo, Connection connection, List<Connection> failedImportConnections, ref HubEntry hubEntry)
        {
            // One connection can hold several alarm values, and each becomes its own entry that is
            // named, tagged and imported right here.
            if (dataEntryConnectionTypeInfo.DataEntryConnectionType == DataEntryConnectionType.Alarm2)
            {
                var alarmValues = connection.DataEntry.GetDataEntryAlarmValues();
                if (alarmValues != null)
                {
                    for (int i = 0; i < alarmValues.Length; i++)
                    {
                        // A new AlarmEntry is created per value, so hubEntry only ever holds the
                        // entry for the current index.
                        hubEntry = new AlarmEntry()
                        {
                            AlarmCode = alarmValues[i].AlarmCode,
                            EmpCode = alarmValues[i].EmployeeCode,
                            EmpName = alarmValues[i].Employee
                        };

                        // Keeps names apart within one connection: three alarm values on a
                        // connection named Door become entries named Door, Door (1) and Door (2).
                        if (i == 0)
                        {
                            hubEntry.Name = connection.Name;
                        }
                        else
                        {
                            hubEntry.Name = $"{connection.Name} ({i})";
                        }

                        // Alarm entries get the connection description in Description, whereas
                        // FinalizeHubEntrySetupAndImportToHub writes it to Documentation.
                        hubEntry.Description = connection.Description;
                        hubEntry.VaultID = vaultID;

                        // Tags are the connection's keyword values followed, when addFolderAsTag
                        // is set, by each non-empty group of the connection.
                        var keywords = KeywordsManager.GetKeywords(connection.MetaInformation.Keywords, connection.ToSingleArray());
                        var tags = new List<string>();
                        foreach (var keyword in keywords)
                        {
                            tags.Add(keyword.Value);
                        }

                        if (addFolderAsTag && connection.Groups.Length > 0)
                        {
                            foreach (var group in connection.Groups)
                            {
                                if (!string.IsNullOrEmpty(group))
                                {
                                    tags.Add(group);
                                }
                            }
                        }

                        hubEntry.Tags = tags.ToArray();

                        // A connection is added to failedImportConnections once per failed alarm
                        // entry, so with two failures it appears there twice.
                        if (!ImportEntry(hubEntry))
                        {
                            failedImportConnections.Add(connection);
                        }

                        // Clearing hubEntry after each import means the caller receives null from
                        // this branch. FinalizeHubEntrySetupAndImportToHub treats a null entry as
                        // nothing left to do and reports success.
                        hubEntry = null;
                    }
                }
                // Returns true even when alarmValues is null and nothing was imported.
                return true;
            }
            else if (dataEntryConnectionTypeInfo.DataEntryConnectionType == DataEntryConnectionType.BankAccount2)
            {
                hubEntry = new BankAccountEntry()
                {
                    AccountOwner = connection.DataEntry.BankAccountOwner,
                    AccountType = connection.DataEntry.BankAccountType,
                    Address = connection.DataEntry.BankAccountAddress,
                    BankBranch = connection.DataEntry.BankBranch,
                    BankName = connection.DataEntry.BankName,
                    Contact = connection.DataEntry.BankContact,
                    PIN = connection.DataEntry.BankPin,
                    Phone = connection.DataEntry.BankPhone,
                    RoutingNumber = connection.DataEntry.BankRoutingNumber,
                    SWIFT = connection.DataEntry.BankSWIFT,
                };
            }
            else if (dataEntryConnectionTypeInfo.DataEntryConnectionType == DataEntryConnectionType.Credential)
            {
                // A credential with a URL becomes a website entry, and one without a URL becomes a
                // plain credential entry.
                if (string.IsNullOrEmpty(connection.DataEntry.Url))
                {
                    hubEntry = new CredentialEntry();
                }
                else
                {
                    // URL match detection is chosen when the account comparison type is either
                    // starts-with or equals the entry URL; any other comparison type maps to
                    // Domain.
                    hubEntry = new WebsiteEntry()
                    {
                        ExtEnabled = connection.DataEntry.EnableWebBrowserExtension,
                        MatchDetectionType = (connection.DataEntry.BrowserExtensionLinkerCompareTypeAccount == BrowserExtensionLinkerCompareType.WebURLNameStartsWithEntryUrl || connection.DataEntry.BrowserExtensionLinkerCompareTypeAccount == BrowserExtensionLinkerCompareType.WebURLNameEqualsEntryUrl) ? Hub.Interoperability.Common.MatchDetectionType.Url : Hub.Interoperability.Common.MatchDetectionType.Domain,
                        Url = connection.DataEntry.Url,
                    };
                }
            }
            else if (dataEntryConnectionTypeInfo.DataEntryConnectionType == DataEntryConnectionType.CreditCard)
            {
                // Built in a local first so the optional dates can be set before it is assigned to
                // hubEntry.
                var creditCardEntry = new CreditCardEntry()
                {
                    CardNumber = connection.DataEntry.CreditCardNumber,
                    CardOwner = connection.DataEntry.CreditCardOwner,
                    CardType = connection.DataEntry.CreditCardType,
                    CustomerPhone = connection.DataEntry.CreditCardCustomerServicePhone,
                    InternationalPhone = connection.DataEntry.CreditCardInternationalServicePhone,
                    IssuingBank = connection.DataEntry.CreditCardIssuingBank,
                    PIN = connection.DataEntry.CreditCardPin,
                    Password = connection.DataEntry.CreditCardPassword,
                    SecureCode = connection.DataEntry.CreditCardSecureCode,
                    ValidationCode = connection.DataEntry.CreditCardSecurity,
                    VerifiedBy = connection.DataEntry.CreditCardVerifiedBy,
                };

                // Optional card dates are copied only when present, and only their date part,
                // dropping the time of day.
                if (connection.DataEntry.CreditCardValidFromDate.HasValue)
                {
                    creditCardEntry.ValidFrom = connection.DataEntry.CreditCardValidFromDate.Value.Date;
                }

                if (connection.DataEntry.CreditCardExpirationDate.HasValue)
                {
                    creditCardEntry.ValidUntil = connection.DataEntry.CreditCardExpirationDate.Value.Date;
                }

                hubEntry = creditCardEntry;
            }
            else if (dataEntryConnectionTypeInfo.DataEntryConnectionType == DataEntryConnectionType.Wallet)
            {
                // Wallet types other than driver license, social security insurance and membership
                // fall through the switch and leave hubEntry unchanged.
                switch (connection.DataEntry.WalletType)
                {
                    case DataEntryWalletType.DriverLicense:
                        hubEntry = new DriverLicenseEntry()
                        {
                            LicenseNumber = connection.DataEntry.WalletDriverLicense
                        };
                        break;

                    case DataEntryWalletType.SocialSecurityInsurance:
                        hubEntry = new SINEntry()
                        {
                            SIN = connection.DataEntry.WalletSocialSecurityNumber
                        };
                        break;

                    case DataEntryWalletType.Membership:
                        hubEntry = new MembershipEntry()
                        {
                            Membership = connection.DataEntry.WalletMembership
                        };
                        break;
                }
            }
            else if (dataEntryConnectionTypeInfo.DataEntryConnectionType == DataEntryConnectionType.Email)
            {
                // The three authentication settings are cast to long for the entry's numeric
                // fields. Host name, port, SSL flag, user name and password are copied separately
                // for POP3, IMAP and SMTP.
                hubEntry = new EmailAccountEntry()
                {
                    AccountName = connection.DataEntry.EmailYourName,
                    EmailAddress = connection.DataEntry.Email,
                    SMIME = connection.DataEntry.EmailSMIME,
                    POP3Auth = (long)connection.DataEntry.EmailPOP3Authentication,
                    POP3HostName = connection.DataEntry.EmailPOP3HostName,
                    POP3Password = connection.DataEntry.EmailPOP3Password,
                    POP3Port = connection.DataEntry.EmailPOP3Port,
                    POP3SSL3 = connection.DataEntry.EmailPOP3SSL,
                    POP3Username = connection.DataEntry.EmailPOP3UserName,
                    IMAPAuth = (long)connection.DataEntry.EmailIMAPAuthentication,
                    IMAPHostName = connection.DataEntry.EmailIMAPHostName,
                    IMAPPassword = connection.DataEntry.EmailIMAPPassword,
                    IMAPPort = connection.DataEntry.EmailIMAPPort,
                    IMAPSSL3 = connection.DataEntry.EmailIMAPSSL,
                    IMAPUsername = connection.DataEntry.EmailIMAPUserName,
                    SMTPAuth = (long)connection.DataEntry.EmailSMTPAuthentication,
                    SMTPHostName = connection.DataEntry.EmailSMTPHostName,
                    SMTPPassword = connection.DataEntry.EmailSMTPPassword,
                    SMTPPPort = connection.DataEntry.EmailSMTPPort,
                    SMTPSSL3 = connection.DataEntry.EmailSMTPSSL,
                    SMTPUsername = connection.DataEntry.EmailSMTPUserName,
                    SMTPReqAuth = connection.DataEntry.EmailSMTPRequiresAuthentication,
                    SMTPSameSetting = connection.DataEntry.EmailSMTPUseSamesAsIncoming
                };
            }
            else if (dataEntryConnectionTypeInfo.DataEntryConnectionType == DataEntryConnectionType.SecureNote)
            {
                // The note is taken in its RTF form, and the protected flag is carried over as
                // StartHidden.
                hubEntry = new SecureNoteEntry()
                {
                    Note = connection.DataEntry.SecureNoteRtf,
                    StartHidden = connection.DataEntry.SecureNoteIsProtected
                };
            }
            else if (dataEntryConnectionTypeInfo.DataEntryConnectionType == DataEntryConnectionType.Passport)
            {
                // The passport expiration is read as a non-nullable date and cut to its date part,
                // unlike the nullable card and software dates.
                hubEntry = new PassportEntry()
                {
                    Country = connection.DataEntry.PassportCountryCode,
                    ExpirationDate = connection.DataEntry.PassportExpiration.Date,
                    FirstName = connection.DataEntry.PassportFirstName,
                    Gender = (long)connection.DataEntry.PassportGender,
                    LastName = connection.DataEntry.PassportLastName,
                    MiddleName = connection.DataEntry.PassportMiddleName,
                    PassportNumber = connection.DataEntry.PassportNumber
                };
            }
            else if (dataEntryConnectionTypeInfo.DataEntryConnectionType == DataEntryConnectionType.SafetyDeposit)
            {
                hubEntry = new SafetyDepositEntry()
                {
                    Address = connection.DataEntry.SafeDepositAddress,
                    BoxNumber = connection.DataEntry.SafeDepositBoxNumber,
                    Institution = connection.DataEntry.SafeDepositInstitution,
                    Passcode = connection.DataEntry.SafeDepositPasscode,
                    Phone = connection.DataEntry.SafeDepositCustomerServiceNumber
                };
            }
            else if (dataEntryConnectionTypeInfo.DataEntryConnectionType == DataEntryConnectionType.Web)
            {
                // Same URL-or-Domain rule as the credential branch, but it reads the web-specific
                // extension flag and comparison type.
                hubEntry = new WebsiteEntry()
                {
                    ExtEnabled = connection.DataEntry.WebEnableWebBrowserExtension,
                    MatchDetectionType = (connection.DataEntry.BrowserExtensionLinkerCompareTypeWeb == BrowserExtensionLinkerCompareType.WebURLNameStartsWithEntryUrl || connection.DataEntry.BrowserExtensionLinkerCompareTypeWeb == BrowserExtensionLinkerCompareType.WebURLNameEqualsEntryUrl) ? Hub.Interoperability.Common.MatchDetectionType.Url : Hub.Interoperability.Common.MatchDetectionType.Domain,
                    Url = connection.DataEntry.Url,
                };
            }
            else if (dataEntryConnectionTypeInfo.DataEntryConnectionType == DataEntryConnectionType.WiFi)
            {
                hubEntry = new WifiEntry()
                {
                    AirportID = connection.DataEntry.WifiAirPortId,
                    AttachStoragePassword = connection.DataEntry.WifiAttachedStoragePassword,
                    IPAddress = connection.DataEntry.WifiServerIpAddress,
                    NetworkName = connection.DataEntry.WifiNetworkName,
                    StationName = connection.DataEntry.WifiBaseStationName,
                    StationPassword = connection.DataEntry.WifiBaseStationPassword,
                    SupportPhone = connection.DataEntry.WifiSupportPhoneNumber,
                    WirelessNetworkPassword = connection.DataEntry.WifiWirelessNetworkPassword,
                    WirelessSecurity = (long)connection.DataEntry.WifiWirelessSecurity
                };
            }
            else if (dataEntryConnectionTypeInfo.DataEntryConnectionType == DataEntryConnectionType.SoftwareLicense)
            {
                var softwareLicenseEntry = new SoftwareLicenseEntry()
                {
                    AssociatedEmail = connection.DataEntry.SoftwareEmail,
                    AutoRenewal = connection.DataEntry.SoftwareIsAutomaticRenewal,
                    Build = connection.DataEntry.SoftwareBuild,
                    DownloadUrl = connection.DataEntry.DownloadUrl,
                    Language = connection.DataEntry.SoftwareLanguage,
                    LicenseCount = connection.DataEntry.SoftwareLicenseCount,
                    LicensedTo = connection.DataEntry.SoftwareUserName,
                    Licenses = connection.DataEntry.SoftwareSerials,
                    Manufacturer = connection.DataEntry.SoftwareManufacturer,
                    Software = connection.DataEntry.Software,
                    Subscription = connection.DataEntry.SoftwareIsSubscription,
                    Supplier = connection.DataEntry.SoftwareSupplier,
                    Version = connection.DataEntry.SoftwareVersion,
                };

                // Purchase and expiration dates are copied with their time of day kept, and the
                // expiration fills RenewalDate.
                if (connection.DataEntry.SoftwarePurchase.HasValue)
                {
                    softwareLicenseEntry.PurchaseDate = connection.DataEntry.SoftwarePurchase.Value;
                }

                if (connection.DataEntry.SoftwareExpiration.HasValue)
                {
                    softwareLicenseEntry.RenewalDate = connection.DataEntry.SoftwareExpiration.Value;
                }

                hubEntry = softwareLicenseEntry;
            }

            // Every branch except the alarm one ends here, so false from this method does not by
            // itself mean an import failed.
            return false;
        }

        /// <summary>
        /// Completes an entry built elsewhere and imports it, returning ImportEntry's result. A
        /// null entry, such as the one left by the alarm branch, counts as success with no import.
        /// With changeID set, the entry gets a fresh GUID instead of the connection's ID.
        /// </summary>
        private static bool FinalizeHubEntrySetupAndImportToHub(Connection connection, HubEntry hubEntry, System.Guid vaultID, Connection[] selectedConnections, bool addFolderAsTag, bool changeID = false)
        {
            if (hubEntry == null)
            {
                return true;
            }

            // The name always comes from the connection, replacing any name set when the entry was
            // built.
            hubEntry.Name = connection.Name;
            if (changeID)
            {
                hubEntry.ID = System.Guid.NewGuid();
            }
            else
            {
                hubEntry.ID = connection.ID;
            }

            // When the connection's linked credential or personal connection is among the selected
            // connections, the entry refers to it by ID instead of carrying the secrets itself. If
            // CredentialConnectionID equals the fixed ID string below, the personal connection ID
            // is used as the source. Otherwise the host password, user name and domain are copied
            // in directly. Guid.ToString gives lowercase text, so the case-insensitive match still
            // finds an ID stored in uppercase.
            if (selectedConnections.FirstOrDefault(c => c.ID.ToString().Equals(connection.CredentialConnectionID, System.StringComparison.CurrentCultureIgnoreCase)
            || c.ID.ToString().Equals(connection.PersonalConnectionID, System.StringComparison.CurrentCultureIgnoreCase)) != null)
            {
                hubEntry.Credential.SourceCredentialID = connection.CredentialConnectionID == "245A4245-48E7-4DF5-9C4C-11861D8E1F81" ? connection.PersonalConnectionID.ToGuid() : connection.CredentialConnectionID.ToGuid();
            }
            else
            {
                hubEntry.Credential.Password = ConnectionTypeManager.GetHostPassword(connection);
                hubEntry.Credential.Username = ConnectionTypeManager.GetHostUserName(connection);
                hubEntry.Credential.Domain = ConnectionTypeManager.GetHostDomain(connection);
            }

            hubEntry.Documentation = connection.Description;
            hubEntry.VaultID = vaultID;

            // Tags follow the same rule as the alarm branch: keyword values first, then non-empty
            // groups when addFolderAsTag is set.
            var keywords = KeywordsManager.GetKeywords(connection.MetaInformation.Keywords, connection.ToSingleArray());
            var tags = new List<string>();
            foreach (var keyword in keywords)
            {
                tags.Add(keyword.Value);
            }

            if (addFolderAsTag && connection.Groups.Length > 0)
            {
                foreach (var group in connection.Groups)
                {
                    if (!string.IsNullOrEmpty(group))
                    {
                        tags.Add(group);
                    }
                }                
            }

            hubEntry.Tags = tags.ToArray();

            return ImportEntry(hubEntry);
        }
    }
}
