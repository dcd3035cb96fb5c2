/*
 * Maps a password score to a strength level, a display colour and a localized label. The score
 * overloads first catch the special Forbidden and Popular scores of PasswordQualityHelper, and for
 * text also the top score. They then reduce the rest to a PasswordQualityEstimator through
 * GetQuality and defer to the level overloads. Levels outside the five graded ones get the neutral
 * colour and an empty label.
 */
using Daldevel.Drawing;
using Daldevel.Hub.Interoperability.Common;
using Daldevel.RemoteDesktopManager.Properties;
using PasswordQualityHelper = Daldevel.RemoteDesktopManager.Helpers.PasswordQualityHelper;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Strength levels of a password score (0..100, see <see cref="PasswordQualityHelper"/>: 2 forbidden, 1 popular,
    /// up to 10 very weak, 30 weak, 50 good, 70 strong, then very strong, 100 perfect), their names and colours.
    /// </summary>
    public static class PasswordStrengthManager
    {
        /// <summary>
        /// Five graded colours from the weakest to the strongest level, plus colorNone for levels
        /// without a grade; colorBad also marks forbidden and popular passwords.
        /// </summary>
        private static readonly Color colorBad = Color.FromArgb(211, 47, 47);
        private static readonly Color colorWeak = Color.FromArgb(245, 124, 0);
        private static readonly Color colorFair = Color.FromArgb(251, 192, 45);
        private static readonly Color colorStrong = Color.FromArgb(124, 179, 66);
        private static readonly Color colorVeryStrong = Color.FromArgb(56, 142, 60);
        private static readonly Color colorNone = Color.FromArgb(158, 158, 158);

        /// <summary>
        /// Each threshold is an inclusive upper bound: 10 is VeryWeak, 11 Weak, 50 Fair, and 71 and
        /// above VeryStrong. A negative score maps to Always, which has no colour or label of its
        /// own below.
        /// </summary>
        public static PasswordQualityEstimator GetQuality(int score)
        {
            if (score < 0)
            {
                return PasswordQualityEstimator.Always;
            }

            if (score <= 10)
            {
                return PasswordQualityEstimator.VeryWeak;
            }

            if (score <= 30)
            {
                return PasswordQualityEstimator.Weak;
            }

            if (score <= 50)
            {
                return PasswordQualityEstimator.Fair;
            }

            if (score <= 70)
            {
                return PasswordQualityEstimator.Strong;
            }

            return PasswordQualityEstimator.VeryStrong;
        }

        public static Color GetQualityColor(int score)
        {
            // Forbidden and Popular are checked before the mapping; otherwise GetQuality would
            // grade them by their numeric score alone.
            if (score == PasswordQualityHelper.Forbidden || score == PasswordQualityHelper.Popular)
            {
                return colorBad;
            }

            return GetQualityColor(GetQuality(score));
        }

        public static Color GetQualityColor(PasswordQualityEstimator passwordQuality)
        {
            switch (passwordQuality)
            {
                case PasswordQualityEstimator.VeryWeak:
                    return colorBad;
                case PasswordQualityEstimator.Weak:
                    return colorWeak;
                case PasswordQualityEstimator.Fair:
                    return colorFair;
                case PasswordQualityEstimator.Strong:
                    return colorStrong;
                case PasswordQualityEstimator.VeryStrong:
                    return colorVeryStrong;
                // Always and any other level not listed get colorNone.
                default:
                    return colorNone;
            }
        }

        public static string GetQualityText(int score)
        {
            if (score == PasswordQualityHelper.Forbidden)
            {
                return BusinessResources.PasswordQualityEstimator_Forbidden;
            }

            if (score == PasswordQualityHelper.Popular)
            {
                return BusinessResources.PasswordQualityEstimator_PopularPassword;
            }

            // Only the label treats 100 and above as Perfect; GetQualityColor gives such a score
            // the VeryStrong colour.
            if (score >= 100)
            {
                return BusinessResources.PasswordQualityEstimator_Perfect;
            }

            return GetQualityText(GetQuality(score));
        }

        public static string GetQualityText(PasswordQualityEstimator passwordQuality)
        {
            switch (passwordQuality)
            {
                case PasswordQualityEstimator.VeryWeak:
                    return BusinessResources.PasswordQualityEstimator_VeryWeak;
                case PasswordQualityEstimator.Weak:
                    return BusinessResources.PasswordQualityEstimator_Weak;
                case PasswordQualityEstimator.Fair:
                    // The Fair level is shown with the Good label.
                    return BusinessResources.PasswordQualityEstimator_Good;
                case PasswordQualityEstimator.Strong:
                    return BusinessResources.PasswordQualityEstimator_Strong;
                case PasswordQualityEstimator.VeryStrong:
                    return BusinessResources.PasswordQualityEstimator_VeryStrong;
                default:
                    // Always and unknown levels have no label.
                    return string.Empty;
            }
        }
    }
}
