using System;
using System.Linq;

namespace Daldevel.Hub.Interoperability.Common
{
    public static class PasswordQualityHelper
    {
        /// <summary>
        /// Strength estimate from the password's entropy: its length times the bits of the character classes it uses,
        /// less what repeated characters take away.
        /// </summary>
        public static PasswordQualityEstimator GetZxcvbnPasswordStrength(string password)
        {
            if (string.IsNullOrEmpty(password))
            {
                return PasswordQualityEstimator.VeryWeak;
            }

            int pool = (password.Any(char.IsLower) ? 26 : 0) + (password.Any(char.IsUpper) ? 26 : 0)
                + (password.Any(char.IsDigit) ? 10 : 0) + (password.Any(c => !char.IsLetterOrDigit(c)) ? 33 : 0);
            double entropy = password.Distinct().Count() * Math.Log(Math.Max(pool, 2), 2) + (password.Length - password.Distinct().Count());

            if (entropy < 28) return PasswordQualityEstimator.VeryWeak;
            if (entropy < 36) return PasswordQualityEstimator.Weak;
            if (entropy < 60) return PasswordQualityEstimator.Fair;
            if (entropy < 128) return PasswordQualityEstimator.Strong;
            return PasswordQualityEstimator.VeryStrong;
        }
    }
}
