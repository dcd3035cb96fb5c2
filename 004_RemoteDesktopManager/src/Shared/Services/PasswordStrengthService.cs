using Daldevel.Hub.Interoperability.Common;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Represents a password strength service.
    /// </summary>
    public class PasswordStrengthService : IPasswordStrengthService
    {
        #region  Methods Public

        /// <summary>
        /// Gets the type quality.
        /// </summary>
        /// <param name="score">The score.</param>
        /// <returns>The type quality.</returns>
        public PasswordQualityEstimator GetQuality(int score)
        {
            // This class does no score mapping itself. The valid score range and the bands are the
            // manager's rule.
            return PasswordStrengthManager.GetQuality(score);
        }
        /// <summary>
        /// Gets the color of the quality.
        /// </summary>
        /// <param name="score">The score.</param>
        /// <returns>The color of the quality.</returns>
        public Daldevel.Drawing.Color GetQualityColor(int score)
        {
            // The int overload and the PasswordQualityEstimator overload both go to the manager.
            // Callers holding a score need no conversion first.
            return PasswordStrengthManager.GetQualityColor(score);
        }
        /// <summary>
        /// Gets the color of the quality.
        /// </summary>
        /// <param name="passwordQuality">The password quality.</param>
        /// <returns>The color of the quality.</returns>
        public Daldevel.Drawing.Color GetQualityColor(PasswordQualityEstimator passwordQuality)
        {
            // This overload skips the score step and takes a quality that has already been
            // estimated.
            return PasswordStrengthManager.GetQualityColor(passwordQuality);
        }
        /// <summary>
        /// Gets the quality text.
        /// </summary>
        /// <param name="score">The score.</param>
        /// <returns>The quality text.</returns>
        public string GetQualityText(int score)
        {
            // The text for a score comes from the manager, so wording and range checks live there.
            return PasswordStrengthManager.GetQualityText(score);
        }
        /// <summary>
        /// Gets the quality text.
        /// </summary>
        /// <param name="passwordQuality">The password quality.</param>
        /// <returns>The quality text.</returns>
        public string GetQualityText(PasswordQualityEstimator passwordQuality)
        {
            // This overload matches the score overload but takes a quality that has already been
            // estimated.
            return PasswordStrengthManager.GetQualityText(passwordQuality);
        }
        #endregion

        #region Properties Public

        /// <summary>
        /// Gets the name of the service.
        /// </summary>
        /// <value>The name of the service.</value>
        public string ServiceName
        {
            get
            {
                // This is a constant, so renaming the class leaves it unchanged.
                return "PasswordStrengthService";
            }
        }

        #endregion
    }
}
