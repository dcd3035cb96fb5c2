using System;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>The application lock (see <see cref="LockManager"/>): locking, the application password and the factors.</summary>
    public class LockService : ILockService
    {
        public string ServiceName => nameof(LockService);

        public bool CanLockApplication => LockManager.CanLockApplication;

        public bool CanLockWithApplicationPassword => LockManager.CanLockWithApplicationPassword;

        public bool CanLockWithGoogleAuthenticator => LockManager.CanLockWithGoogleAuthenticator;

        public bool CanLockWithWindowsPassword => LockManager.CanLockWithWindowsPassword;

        public bool CanLockWithYubikey => LockManager.CanLockWithYubikey;

        public string GoogleAuthenticatorKey
        {
            get => LockManager.GoogleAuthenticatorKey;
            set => LockManager.GoogleAuthenticatorKey = value;
        }

        public string IntegratedValue => LockManager.IntegratedValue;

        public bool IsLocked => LockManager.IsLocked;

        public bool ProtectWithFingerprint
        {
            get => LockManager.ProtectWithFingerprint;
            set => LockManager.ProtectWithFingerprint = value;
        }

        public string Yubikey
        {
            get => LockManager.Yubikey;
            set => LockManager.Yubikey = value;
        }

        public void ClearApplicationLogon()
        {
            LockManager.ClearApplicationLogon();
        }

        /// <summary>
        /// Unlocks the application with the application password (or the password of the system account when the lock
        /// uses it); the options protected by the password are decrypted with it. False when the password is wrong.
        /// </summary>
        public bool EnsureApplicationUnlocked(string password)
        {
            bool valid = (this.CanLockWithApplicationPassword && LockManager.ValidateApplicationLogon(password))
                         || (this.CanLockWithWindowsPassword && LockManager.ValidateIntegratedSecurity(Environment.UserName, password));
            if (!valid && this.CanLockApplication)
            {
                return false;
            }

            LockManager.DecryptOptions(password);
            LockManager.IsLocked = false;
            return true;
        }

        /// <summary>Locks at start when the options are protected by the application password and it was not given yet.</summary>
        public void EnsureLockedIfNeeded()
        {
            var options = OptionManager.Options;
            if (options != null && options.ApplicationPasswordEncrypt && options.ApplicationPassword == null && this.CanLockApplication)
            {
                LockManager.Lock(false, true);
            }
        }

        public void Lock(bool minimize, bool isAutomatic = false)
        {
            LockManager.Lock(minimize, isAutomatic);
        }

        public void SaveApplicationLogon(string password, int nIterations = 1000)
        {
            LockManager.SaveApplicationLogon(password, nIterations);
        }
    }
}
