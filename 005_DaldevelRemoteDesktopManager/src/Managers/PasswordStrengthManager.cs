namespace Daldevel.RemoteDesktopManager.Managers
{
    using Daldevel.RemoteDesktopManager.Properties;

    /// <summary>
    /// The words for a password strength value (the scale of Business.Passwords.PasswordStrengthCalculator:
    /// 1 popular, 2 forbidden, then up to 10 very weak, 30 weak, 50 good, 70 strong, below 100 very
    /// strong and 100 perfect). -1 (not rated) gives an empty text.
    /// </summary>
    public static class PasswordStrengthManager
    {
        public static string GetQualityText(int value)
        {
            if (value < 0)
            {
                return string.Empty;
            }

            if (value == 1)
            {
                return BusinessResources.PasswordQualityEstimator_PopularPassword;
            }

            if (value == 2)
            {
                return BusinessResources.PasswordQualityEstimator_Forbidden;
            }

            if (value <= 10)
            {
                return BusinessResources.PasswordQualityEstimator_VeryWeak;
            }

            if (value <= 30)
            {
                return BusinessResources.PasswordQualityEstimator_Weak;
            }

            if (value <= 50)
            {
                return BusinessResources.PasswordQualityEstimator_Good;
            }

            if (value <= 70)
            {
                return BusinessResources.PasswordQualityEstimator_Strong;
            }

            if (value < 100)
            {
                return BusinessResources.PasswordQualityEstimator_VeryStrong;
            }

            // 100 reads PasswordQualityEstimator_Perfect, looked up by its key as the views do.
            return LocalizationManager.Source?.GetTranslationWithNull("PasswordQualityEstimator_Perfect", LocalizationManager.UICulture)
                ?? BusinessResources.PasswordQualityEstimator_VeryStrong;
        }
    }
}
