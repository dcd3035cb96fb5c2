/*
 * Decides whether and how the application can be locked, and stores, checks and clears the
 * application password. There are two password schemes. With ApplicationPasswordEncrypt set, the
 * password is held in options and an encryption master key is derived. Otherwise an MD5 of the
 * password is written as VersionStamp on the data sources, and the first data source's stamp is
 * the reference for checks. Password-check results are cached in nullable fields that
 * SaveApplicationLogon and ClearApplicationLogon reset. Several getters first call
 * BackwardCompatibilityUpgrade, a one-time move of two-factor keys from the first data source into
 * options.
 */
using System;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
    internal static class LockManager
    {
        /// <summary>
        /// Values mirror the Win32 LOGON32_PROVIDER constants noted beside them.
        /// </summary>
        internal enum LogonProvider
        {
            Default = 0,    // LOGON32_PROVIDER_DEFAULT
            WinNT35 = 1,    // LOGON32_PROVIDER_WINNT35
            WinNT40 = 2,    // LOGON32_PROVIDER_WINNT40
            WinNT50 = 3     // LOGON32_PROVIDER_WINNT50
        }

        /// <summary>
        /// Implicit numbering continues from each explicit value: Network is 3, Batch 4 and Service
        /// 5, then Unlock 7, NetworkClearText 8 and NewCredentials 9.
        /// </summary>
        internal enum LogonType
        {
            Interactive = 2,
            Network,
            Batch,
            Service,
            Unlock = 7,
            NetworkClearText,
            NewCredentials
        }

        /// <summary>
        /// Its MD5, stored as the lock stamp, marks that Windows credentials unlock the
        /// application.
        /// </summary>
        public const string IntegratedValue = "[INTEGRATED]";

        /// <summary>
        /// Null means not yet computed. The getters fill these once, and they stay set until a save
        /// or clear resets them.
        /// </summary>
        private static bool? canLockWithApplicationPassword;
        private static bool? canLockWithWindowsPassword;
        private static bool protectWithFingerprint;

        /// <summary>
        /// Returns the stored stamp from the first data source, which is a hash in the
        /// non-encrypted scheme, or empty when there is none.
        /// </summary>
        public static string ApplicationPassword
        {
            get
            {
                ExtractLockInfo(out string password);

                if (string.IsNullOrEmpty(password))
                    return string.Empty;

                return password;
            }
        }

        /// <summary>
        /// True if any one lock method is configured. Lock refuses to lock when this is false.
        /// </summary>
        public static bool CanLockApplication
        {
            get
            {
                return CanLockWithApplicationPassword || CanLockWithWindowsPassword || CanLockWithDuo || CanLockWithYubikey || CanLockWithGoogleAuthenticator || CanLockWithFingerprint;
            }
        }

        /// <summary>
        /// The encrypted scheme always counts as configured. Otherwise a non-empty stamp on the
        /// first data source does.
        /// </summary>
        public static bool CanLockWithApplicationPassword
        {
            get
            {
                if (!canLockWithApplicationPassword.HasValue)
                {
                    if (OptionManager.Options.ApplicationPasswordEncrypt)
                    {
                        canLockWithApplicationPassword = true;
                    }
                    else
                    {
                        ExtractLockInfo(out string password);
                        canLockWithApplicationPassword = !string.IsNullOrEmpty(password);
                    }
                }

                return canLockWithApplicationPassword.GetValueOrDefault(false);
            }
        }

        public static bool CanLockWithDuo
        {
            get
            {
                BackwardCompatibilityUpgrade();

                return !string.IsNullOrEmpty(OptionManager.Options.TwoFactorDuo);
            }
        }

        /// <summary>
        /// Reads only the first data source, and returns false when there are no data sources.
        /// </summary>
        public static bool CanLockWithFingerprint
        {
            get
            {
                if (OptionManager.Options.DataSources.Length == 0)
                {
                    return false;
                }

                return OptionManager.Options.DataSources[0].ProtectWithFingerprint;
            }
        }

        public static bool CanLockWithGoogleAuthenticator
        {
            get
            {
                BackwardCompatibilityUpgrade();

                return !string.IsNullOrEmpty(OptionManager.Options.TwoFactorGoogleAuthenticator);
            }
        }

        /// <summary>
        /// First requires an application password, then checks whether the stored stamp equals the
        /// MD5 of IntegratedValue.
        /// </summary>
        public static bool CanLockWithWindowsPassword
        {
            get
            {
                if (!CanLockWithApplicationPassword)
                {
                    return false;
                }

                if (!canLockWithWindowsPassword.HasValue)
                {
                    ExtractLockInfo(out string password);
                    canLockWithWindowsPassword = IsIntegratedSecurityPassword(password);
                }

                return canLockWithWindowsPassword.GetValueOrDefault(false);
            }
        }

        public static bool CanLockWithYubikey
        {
            get
            {
                BackwardCompatibilityUpgrade();

                return !string.IsNullOrEmpty(OptionManager.Options.TwoFactorYubiKey);
            }
        }

        public static string DuoKey
        {
            get
            {
                BackwardCompatibilityUpgrade();

                return OptionManager.Options.TwoFactorDuo;
            }
            set
            {
                OptionManager.Options.TwoFactorDuo = value;
            }
        }

        public static string GoogleAuthenticatorKey
        {
            get
            {
                BackwardCompatibilityUpgrade();

                return OptionManager.Options.TwoFactorGoogleAuthenticator;
            }
            set
            {
                OptionManager.Options.TwoFactorGoogleAuthenticator = value;
            }
        }

        public static bool IsLocked { get; set; }

        /// <summary>
        /// The setter copies the value onto every data source, while the getter returns only the
        /// value last set here. CanLockWithFingerprint reads the first data source instead.
        /// </summary>
        public static bool ProtectWithFingerprint
        {
            get
            {
                return protectWithFingerprint;
            }
            set
            {
                protectWithFingerprint = value;

                foreach (BaseConnectionDataSource source in OptionManager.Options.DataSources)
                {
                    source.ProtectWithFingerprint = value;
                }
            }
        }

        public static string VersionStamp { get; set; }

        public static string Yubikey
        {
            get
            {
                BackwardCompatibilityUpgrade();

                return OptionManager.Options.TwoFactorYubiKey;
            }
            set
            {
                OptionManager.Options.TwoFactorYubiKey = value;
            }
        }

        /// <summary>
        /// Lazily computed MD5 of IntegratedValue, reused on every comparison.
        /// </summary>
        private static string integratedFlag;
        
        private static string IntegratedFlag
        {
            get
            {
                if (integratedFlag == null)
                    integratedFlag = EncryptionManager.CalculateMD5(IntegratedValue);

                return integratedFlag;
            }
        }

        /// <summary>
        /// Runs at most once: the flag is set and saved before anything else, so later calls return
        /// immediately even when there were no data sources to copy from.
        /// </summary>
        public static void BackwardCompatibilityUpgrade()
        {
            if (OptionManager.Options.NewTwoFactorUpgrade)
                return;

            OptionManager.Options.NewTwoFactorUpgrade = true;

            if (OptionManager.Options.DataSources.Length != 0)
            {
                VersionStamp = OptionManager.Options.DataSources[0].VersionStamp;

                OptionManager.Options.TwoFactorYubiKey = OptionManager.Options.DataSources[0].Yubikey;                   //as part of another old version to TwoFactorMultiProvider we need to put these data in options instead source 
                OptionManager.Options.TwoFactorGoogleAuthenticator =OptionManager.Options.DataSources[0].GoogleAuthenticator;
                OptionManager.Options.TwoFactorDuo = OptionManager.Options.DataSources[0].Duo;
            }

            OptionManager.SaveOptions(true);
        }

        /// <summary>
        /// Removes the application password under either scheme. Order matters: refresh tokens and
        /// personal files are re-keyed from the master key to none before the key bytes are zeroed
        /// and the reference dropped, because re-keying needs the key.
        /// </summary>
        public static void ClearApplicationLogon()
        {
            VersionStamp = string.Empty;

            foreach (var source in DataSourceManager.DataSources)
            {
                source.VersionStamp = string.Empty;
            }

            if (!string.IsNullOrEmpty(OptionManager.Options.EncryptionInfo))
            {
                // Keeps only the first five bytes of the stored encryption info.
                var cryptInfo = Convert.FromBase64String(OptionManager.Options.EncryptionInfo);
                var buf = new byte[5];
                Buffer.BlockCopy(cryptInfo, 0, buf, 0, buf.Length);
                OptionManager.Options.EncryptionInfo = Convert.ToBase64String(buf);
            }
            OptionManager.Options.ApplicationPassword = null;
            OptionManager.Options.ApplicationPasswordEncrypt = false;
            // Cleared so the next CanLock query recomputes from the updated options.
            canLockWithApplicationPassword = null;
            canLockWithWindowsPassword = null;

            OptionManager.Options.RekeyLucidRefreshTokens(AdvancedEncryptionManager.Masterkey, null);

            OptionManager.SaveOptions(false);

            if (AdvancedEncryptionManager.Masterkey != null)
            {
                TemplateManager.RekeyMyPersonnalFiles(AdvancedEncryptionManager.Masterkey, null);
                for (int i = 0; i < AdvancedEncryptionManager.Masterkey.Length; i++)
                {
                    AdvancedEncryptionManager.Masterkey[i] = 0;
                }
                AdvancedEncryptionManager.Masterkey = null;
            }
        }

        /// <summary>
        /// Acts only when the encrypted scheme is on and no password is held yet, so a second call
        /// does nothing. The password is stored first. Then each encrypted property is assigned
        /// from its plain counterpart and the default data source is reloaded.
        /// </summary>
        public static void DecryptOptions(string password)
        {
            BackwardCompatibilityUpgrade();

            if (OptionManager.Options.ApplicationPasswordEncrypt && OptionManager.Options.ApplicationPassword == null)
            {

                OptionManager.Options.ApplicationPassword = StringUtils.ToSecureString(password);


                OptionManager.Options.EncryptedDataSources = OptionManager.Options.EncryptedDataSourcesPlain;
                OptionManager.Options.EncryptedTwoFactorDuo = OptionManager.Options.EncryptedTwoFactorDuoPlain;
                OptionManager.Options.EncryptedTwoFactorYubiKey = OptionManager.Options.EncryptedTwoFactorYubiKeyPlain;
                OptionManager.Options.EncryptedTwoFactorGoogleAuthenticator = OptionManager.Options.EncryptedTwoFactorGoogleAuthenticatorPlain;
                ConnectionManager.DataSource = DataSourceManager.GetDefaultDataSource();
            }
        }

        /// <summary>
        /// Returns true when already unlocked, otherwise the result of the unlock attempt.
        /// </summary>
        public static bool EnsureDataSourceUnlockedTwoFactor()
        {
            if (!DataSourceManager.DataSource.IsTwoFactorLocked)
                return true;

            if (!ConnectionManager.DataSource.UnlockTwoFactor(false))
                return false;

            return true;
        }

        /// <summary>
        /// Empty passwords never match.
        /// </summary>
        public static bool IsIntegratedSecurityPassword(string password)
        {
            if (string.IsNullOrEmpty(password) || string.IsNullOrEmpty(IntegratedFlag))
            {
                return false;
            }

            return password == IntegratedFlag;
        }

        /// <summary>
        /// Does nothing if already locked. When no lock method is configured, the warning appears
        /// only for a manual lock, not an automatic one.
        /// </summary>
        public static void Lock(bool minimize, bool isAutomatic = false)
        {
            if (IsLocked)
            {
                return;
            }

            if (!CanLockApplication)
            {
                if (!isAutomatic)
                {
                    UIService.ShowMessage(MsgResources.TheApplicationLockMustBeConfigured);
                }

                return;
            }

            IsLocked = true;

            UIService.LockUI();
        }

        /// <summary>
        /// In the encrypted scheme, keeps the password, derives encryption info with nIterations
        /// (1000 by default) and re-keys tokens and personal files from none to the new master key.
        /// Otherwise the MD5 of the password becomes the stamp on every data source. The caches are
        /// reset after saving.
        /// </summary>
        public static void SaveApplicationLogon(string password, int nIterations = 1000)
        {
            if (OptionManager.Options.ApplicationPasswordEncrypt)
            {
                // Save
                OptionManager.Options.ApplicationPassword = StringUtils.ToSecureString(password);

                // Convert
                AdvancedEncryptionManager.GenerateEncryptionInfo(password, nIterations);
                OptionManager.Options.RekeyLucidRefreshTokens(null, AdvancedEncryptionManager.Masterkey);
                TemplateManager.RekeyMyPersonnalFiles(null, AdvancedEncryptionManager.Masterkey);
            }
            else
            {
                VersionStamp = EncryptionManager.CalculateMD5(password);
                foreach (BaseConnectionDataSource source in OptionManager.Options.DataSources)
                {
                    source.VersionStamp = VersionStamp;
                }
            }

            OptionManager.SaveOptions(false);
            canLockWithApplicationPassword = null;
            canLockWithWindowsPassword = null;
        }

        /// <summary>
        /// Validates in one of three ways. Encrypted with encryption info, the key verifier
        /// decides. Encrypted without it, the code either upgrades by trying to decrypt the first
        /// encrypted data source or compares with the password held in memory. Otherwise the MD5 of
        /// the input is compared with the stored stamp, with null treated as empty.
        /// </summary>
        public static bool ValidateApplicationLogon(string password)
        {
            if (OptionManager.Options.ApplicationPasswordEncrypt)
            {
                if (!string.IsNullOrEmpty(OptionManager.Options.EncryptionInfo))
                {
                    return AdvancedEncryptionManager.VerifyApplicationPassword(password);
                }
                else
                {
                    if (OptionManager.Options.ApplicationPassword == null)
                    {
                        // Convert old format to new
                        var data = AdvancedEncryptionManager.LocalDecryptWithPassword(OptionManager.Options.EncryptedDataSourcesPlain[0], password);

                        // Successful decryption proves the password, so encryption info is
                        // generated with 1000 iterations and saved, and later calls take the
                        // verifier path.
                        if (data != null)
                        {
                            AdvancedEncryptionManager.GenerateEncryptionInfo(password, 1000);
                            OptionManager.SaveOptions(true);
                            return true;
                        }

                        return false;
                    }


                    return password == StringUtils.FromSecureString(OptionManager.Options.ApplicationPassword);
                }
            }

            password = EncryptionManager.CalculateMD5(password);
            ExtractLockInfo(out string applicationPassword);
            return string.Equals(password.NullToEmpty(), applicationPassword.NullToEmpty());
        }

        public static bool ValidateIntegratedSecurity(string username, string password)
        {
            return AuthenticationService.AuthenticateUser(username, password);
        }

        /// <summary>
        /// Also copies the first data source's stamp into VersionStamp as a side effect. The output
        /// is empty when there are no data sources or the stamp is empty.
        /// </summary>
        public static void ExtractLockInfo(out string password)
        {
            password = string.Empty;

            if (OptionManager.Options.DataSources.Length == 0)
            {
                return;
            }

            VersionStamp = OptionManager.Options.DataSources[0].VersionStamp;

            if (string.IsNullOrEmpty(VersionStamp))
            {
                return;
            }

            password = VersionStamp;
        }
    }
}
