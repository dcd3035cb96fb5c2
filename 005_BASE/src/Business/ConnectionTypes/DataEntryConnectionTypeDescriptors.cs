using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>User name and password of an account (web site, application).</summary>
    public class DataEntryCredentialConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
    {
        public DataEntryCredentialConnectionTypeDescriptor()
            : base(BusinessResources.DataEntryType_Credential, DataEntryConnectionType.Credential, SvgNames.DataEntryCredential)
        {
            this.IsGeneral = true;
        }

        public override bool SupportCredentials => true;
    }

    /// <summary>Web site login, filled in by the browser extension.</summary>
    public class DataEntryWebConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
    {
        public DataEntryWebConnectionTypeDescriptor()
            : base(BusinessResources.DataEntryType_Web, DataEntryConnectionType.Web, SvgNames.DataEntryWeb)
        {
            this.IsGeneral = true;
            this.SupportExternal = true;
        }

        public override bool SupportCredentials => true;
    }

    /// <summary>Alarm system code.</summary>
    public class DataEntryAlarmConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
    {
        public DataEntryAlarmConnectionTypeDescriptor()
            : base(BusinessResources.DataEntryType_Alarm, DataEntryConnectionType.Alarm, SvgNames.DataEntryAlarm)
        {
        }
    }

    /// <summary>Bank account numbers and access.</summary>
    public class DataEntryBankConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
    {
        public DataEntryBankConnectionTypeDescriptor()
            : base(BusinessResources.DataEntryType_BankAccount, DataEntryConnectionType.BankAccount, SvgNames.DataEntryBankAccount)
        {
        }
    }

    /// <summary>Credit card number, expiry and code.</summary>
    public class DataEntryCreditCardConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
    {
        public DataEntryCreditCardConnectionTypeDescriptor()
            : base(BusinessResources.DataEntryType_CreditCard, DataEntryConnectionType.CreditCard, SvgNames.DataEntryCreditCard)
        {
        }
    }

    /// <summary>E-mail account and its servers.</summary>
    public class DataEntryEmailAccountConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
    {
        public DataEntryEmailAccountConnectionTypeDescriptor()
            : base(BusinessResources.DataEntryType_Email, DataEntryConnectionType.Email, SvgNames.DataEntryEmail)
        {
        }

        public override bool SupportCredentials => true;
    }

    /// <summary>Passport details.</summary>
    public class DataEntryPassportConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
    {
        public DataEntryPassportConnectionTypeDescriptor()
            : base(BusinessResources.DataEntryType_Passport, DataEntryConnectionType.Passport, SvgNames.DataEntryPassport)
        {
        }
    }

    /// <summary>Safety deposit box details.</summary>
    public class DataEntrySafeDepositConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
    {
        public DataEntrySafeDepositConnectionTypeDescriptor()
            : base(BusinessResources.DataEntryType_SafetyDeposit, DataEntryConnectionType.SafetyDeposit, SvgNames.DataEntrySafetyDeposit)
        {
        }
    }

    /// <summary>Text kept encrypted.</summary>
    public class DataEntrySecureNoteConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
    {
        public DataEntrySecureNoteConnectionTypeDescriptor()
            : base(BusinessResources.DataEntryType_SecureNote, DataEntryConnectionType.SecureNote, SvgNames.DataEntrySecureNote)
        {
        }
    }

    /// <summary>Software license key and renewal.</summary>
    public class DataEntrySoftwareConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
    {
        public DataEntrySoftwareConnectionTypeDescriptor()
            : base(BusinessResources.DataEntryType_Software, DataEntryConnectionType.Software, SvgNames.DataEntrySoftware)
        {
        }
    }

    /// <summary>Wireless network name and key.</summary>
    public class DataEntryWifiConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
    {
        public DataEntryWifiConnectionTypeDescriptor()
            : base(BusinessResources.DataEntryType_WiFi, DataEntryConnectionType.WiFi, SvgNames.DataEntryWiFi)
        {
        }
    }

    /// <summary>Free-form information.</summary>
    public class DataEntryOtherConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
    {
        public DataEntryOtherConnectionTypeDescriptor()
            : base(BusinessResources.DataEntryType_Other, DataEntryConnectionType.Other, SvgNames.DataEntryOther)
        {
        }
    }

    /// <summary>Driver's license details.</summary>
    public class DataEntryDriverLicenseConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
    {
        public DataEntryDriverLicenseConnectionTypeDescriptor()
            : base(BusinessResources.DataEntryType_DriverLicense, DataEntryConnectionType.DriverLicense, SvgNames.DataEntryDriverLicense)
        {
        }
    }

    /// <summary>Membership or loyalty card.</summary>
    public class DataEntryMembershipConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
    {
        public DataEntryMembershipConnectionTypeDescriptor()
            : base(BusinessResources.DataEntryType_Membership, DataEntryConnectionType.Membership, SvgNames.DataEntryMembership)
        {
        }
    }

    /// <summary>Social security number.</summary>
    public class DataEntrySocialSecurityNumberConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
    {
        public DataEntrySocialSecurityNumberConnectionTypeDescriptor()
            : base(BusinessResources.DataEntryType_SocialSecurityNumber, DataEntryConnectionType.SocialSecurityNumber, SvgNames.DataEntrySocialSecurityNumber)
        {
        }
    }

    /// <summary>Cryptocurrency wallet kept offline (seed, keys).</summary>
    public class DataEntryCryptoColdStorageConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
    {
        public DataEntryCryptoColdStorageConnectionTypeDescriptor()
            : base(BusinessResources.DataEntryType_CryptoColdStorage, DataEntryConnectionType.CryptoColdStorage, SvgNames.DataEntryCryptoColdStorage)
        {
        }
    }

    /// <summary>Contents of a wallet.</summary>
    public class DataEntryWalletConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
    {
        public DataEntryWalletConnectionTypeDescriptor()
            : base(BusinessResources.DataEntryType_Wallet, DataEntryConnectionType.Wallet, SvgNames.DataEntryWallet)
        {
        }
    }
}
