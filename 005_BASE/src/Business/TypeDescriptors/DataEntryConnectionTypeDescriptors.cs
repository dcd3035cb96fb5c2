// The kinds of data entries; found by TypeDescriptorRegistry, edited by the views marked EditorForTypeDescriptor.
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>Data entry of kind "Alarm".</summary>
    public class DataEntryAlarmConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
    {
        /// <summary>
        /// SubType stays empty, so the base TypeID is just the enum name, and the data-entry prefix
        /// makes it "DataEntryAlarm". NameIDManager builds the same string for NameID.
        /// </summary>
        public DataEntryAlarmConnectionTypeDescriptor()
            : base(BusinessResources.DataEntryConnectionType_Alarm, DataEntryConnectionType.Alarm, SvgNames.DataEntryAlarm)
        {
        }
    }

    /// <summary>Data entry of kind "Bank account".</summary>
    public class DataEntryBankConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
    {
        /// <summary>
        /// The resource and icon say Bank but the enum value is BankAccount, and ids come from the
        /// enum name, so TypeID and NameID are "DataEntryBankAccount", not "DataEntryBank".
        /// </summary>
        public DataEntryBankConnectionTypeDescriptor()
            : base(BusinessResources.DataEntryConnectionType_Bank, DataEntryConnectionType.BankAccount, SvgNames.DataEntryBank)
        {
        }
    }

    /// <summary>Data entry of kind "Credential".</summary>
    public class DataEntryCredentialConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
    {
        /// <summary>
        /// Pairs the localized credential name with DataEntryConnectionType.Credential, so TypeID
        /// and NameID are "DataEntryCredential".
        /// </summary>
        public DataEntryCredentialConnectionTypeDescriptor()
            : base(BusinessResources.DataEntryConnectionType_Credential, DataEntryConnectionType.Credential, SvgNames.DataEntryCredential)
        {
        }

        /// <summary>
        /// Overrides the base default of false. In this file only the Credential, Email account,
        /// Software, Web and Wi-Fi kinds turn SupportCredentials on.
        /// </summary>
        public override bool SupportCredentials => true;
    }

    /// <summary>Data entry of kind "Driver's license".</summary>
    public class DataEntryDriverLicenseConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
    {
        /// <summary>
        /// The enum value DriverLicense gives TypeID and NameID "DataEntryDriverLicense". IsOfType
        /// matches only that value with a null or empty sub-type.
        /// </summary>
        public DataEntryDriverLicenseConnectionTypeDescriptor()
            : base(BusinessResources.DataEntryConnectionType_DriverLicense, DataEntryConnectionType.DriverLicense, SvgNames.DataEntryDriverLicense)
        {
        }
    }

    /// <summary>Data entry of kind "Email account".</summary>
    public class DataEntryEmailAccountConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
    {
        /// <summary>
        /// The resource and icon say EmailAccount while the enum value is Email, so the ids built
        /// from it are "DataEntryEmail".
        /// </summary>
        public DataEntryEmailAccountConnectionTypeDescriptor()
            : base(BusinessResources.DataEntryConnectionType_EmailAccount, DataEntryConnectionType.Email, SvgNames.DataEntryEmailAccount)
        {
        }

        /// <summary>
        /// Email account entries report SupportCredentials as true, like the Credential kind.
        /// </summary>
        public override bool SupportCredentials => true;
    }

    /// <summary>Data entry of kind "Membership".</summary>
    public class DataEntryMembershipConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
    {
        /// <summary>
        /// Membership sets no flags, so SupportCredentials and SupportExternal keep their false
        /// defaults.
        /// </summary>
        public DataEntryMembershipConnectionTypeDescriptor()
            : base(BusinessResources.DataEntryConnectionType_Membership, DataEntryConnectionType.Membership, SvgNames.DataEntryMembership)
        {
        }
    }

    /// <summary>Data entry of kind "Other".</summary>
    public class DataEntryOtherConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
    {
        /// <summary>
        /// The catch-all Other kind gets no extra flags; its ids are "DataEntryOther".
        /// </summary>
        public DataEntryOtherConnectionTypeDescriptor()
            : base(BusinessResources.DataEntryConnectionType_Other, DataEntryConnectionType.Other, SvgNames.DataEntryOther)
        {
        }
    }

    /// <summary>Data entry of kind "Passport".</summary>
    public class DataEntryPassportConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
    {
        /// <summary>
        /// Passport sets no flags, and its ids are "DataEntryPassport".
        /// </summary>
        public DataEntryPassportConnectionTypeDescriptor()
            : base(BusinessResources.DataEntryConnectionType_Passport, DataEntryConnectionType.Passport, SvgNames.DataEntryPassport)
        {
        }
    }

    /// <summary>Data entry of kind "Safety deposit box".</summary>
    public class DataEntrySafeDepositConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
    {
        /// <summary>
        /// The resource says SafeDeposit but the enum value is SafetyDeposit, so TypeID and NameID
        /// are "DataEntrySafetyDeposit".
        /// </summary>
        public DataEntrySafeDepositConnectionTypeDescriptor()
            : base(BusinessResources.DataEntryConnectionType_SafeDeposit, DataEntryConnectionType.SafetyDeposit, SvgNames.DataEntrySafeDeposit)
        {
        }
    }

    /// <summary>Data entry of kind "Secure note".</summary>
    public class DataEntrySecureNoteConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
    {
        /// <summary>
        /// Secure notes keep SupportCredentials false, unlike the Credential and Web kinds.
        /// </summary>
        public DataEntrySecureNoteConnectionTypeDescriptor()
            : base(BusinessResources.DataEntryConnectionType_SecureNote, DataEntryConnectionType.SecureNote, SvgNames.DataEntrySecureNote)
        {
        }
    }

    /// <summary>Data entry of kind "Social security number".</summary>
    public class DataEntrySocialSecurityNumberConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
    {
        /// <summary>
        /// The enum name SocialSecurityNumber becomes both ids, "DataEntrySocialSecurityNumber".
        /// </summary>
        public DataEntrySocialSecurityNumberConnectionTypeDescriptor()
            : base(BusinessResources.DataEntryConnectionType_SocialSecurityNumber, DataEntryConnectionType.SocialSecurityNumber, SvgNames.DataEntrySocialSecurityNumber)
        {
        }
    }

    /// <summary>Data entry of kind "Software".</summary>
    public class DataEntrySoftwareConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
    {
        /// <summary>
        /// The Software kind uses the enum value Software, so its ids are "DataEntrySoftware".
        /// </summary>
        public DataEntrySoftwareConnectionTypeDescriptor()
            : base(BusinessResources.DataEntryConnectionType_Software, DataEntryConnectionType.Software, SvgNames.DataEntrySoftware)
        {
        }

        /// <summary>
        /// Software entries report SupportCredentials as true.
        /// </summary>
        public override bool SupportCredentials => true;
    }

    /// <summary>Data entry of kind "Web".</summary>
    public class DataEntryWebConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
    {
        /// <summary>
        /// Besides name, type value and icon, this constructor also sets a flag.
        /// </summary>
        public DataEntryWebConnectionTypeDescriptor()
            : base(BusinessResources.DataEntryConnectionType_Web, DataEntryConnectionType.Web, SvgNames.DataEntryWeb)
        {
            // Web is the only kind in this file that sets SupportExternal; all others keep it
            // false.
            this.SupportExternal = true;
        }

        /// <summary>
        /// Web entries report SupportCredentials as true.
        /// </summary>
        public override bool SupportCredentials => true;
    }

    /// <summary>Data entry of kind "Wi-Fi".</summary>
    public class DataEntryWifiConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
    {
        /// <summary>
        /// The resource and icon say Wifi while the enum value is WiFi, so the ids are
        /// "DataEntryWiFi", with that casing.
        /// </summary>
        public DataEntryWifiConnectionTypeDescriptor()
            : base(BusinessResources.DataEntryConnectionType_Wifi, DataEntryConnectionType.WiFi, SvgNames.DataEntryWifi)
        {
        }

        /// <summary>
        /// Wi-Fi entries report SupportCredentials as true.
        /// </summary>
        public override bool SupportCredentials => true;
    }
}
