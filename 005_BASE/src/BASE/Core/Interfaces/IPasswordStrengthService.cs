/*
 * Turns a password score into a PasswordQualityEstimator, and turns either the score or the
 * estimator into a display color and text. The paired overloads let callers skip that conversion.
 */
using Daldevel.Drawing;
using Daldevel.Hub.Interoperability.Common;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IPasswordStrengthService : IService
    {
        PasswordQualityEstimator GetQuality(int score);
        Color GetQualityColor(int score);
        Color GetQualityColor(PasswordQualityEstimator passwordQuality);
        string GetQualityText(int score);
        string GetQualityText(PasswordQualityEstimator passwordQuality);
    }
}
