/*
 * Scores passwords, checks them against forbidden lists and counts how often a password is reused
 * across stored connections. Every estimate or forbidden check rebuilds its options from scratch.
 * It reads the forbidden-password file from disk, appends the list from the data source settings,
 * then adds the case-sensitivity and verification-mode settings before calling
 * PasswordStrengthCalculator.
 */
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using static Daldevel.RemoteDesktopManager.Extensions;
using System.IO;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Business
{
	public static class PasswordQualityHelper
	{
		public static int EstimatePasswordWithGoogleMethod(string password)
		{
			return Business.Passwords.PasswordStrengthCalculator.GetPasswordStrengthScoreBasedOnGoogle(password, GetForbiddenPasswordOptions());
		}

		public static int EstimatePasswordWithZxcvbnMethod(string password)
		{
			return Business.Passwords.PasswordStrengthCalculator.GetPasswordStrengthScoreBasedOnZxcvbn(password, GetForbiddenPasswordOptions());
		}

		/// <summary>
		/// Counts connections whose host password, fetched with the false flag, equals the given
		/// one by exact ordinal comparison. Null or empty input returns 0 without looping.
		/// </summary>
		public static int GetAppearanceCount(string password)
		{
			if (string.IsNullOrEmpty(password))
			{
				return 0;
			}

			int count = 0;
			foreach (Connection connection in ConnectionService.Connections)
			{
				if (password == ConnectionTypeService.GetHostPassword(connection, false))
				{
					count++;
				}
			}
			return count;
		}

		/// <summary>
		/// Returns one entry per file line, empty lines included, or an empty list when the file is
		/// absent. A new list is built on each call, so GetForbiddenPasswordOptions can append to
		/// it safely.
		/// </summary>
		public static List<string> GetForbiddenPasswords()
		{
			if (File.Exists(FileService.ForbiddenPasswordFileName))
			{
				return File.ReadAllLines(FileService.ForbiddenPasswordFileName).ToList();
			}
			return new List<string>();
		}

		/// <summary>
		/// Maps a localized quality label back to a number: popular gives 1, forbidden 2, very weak
		/// 10, weak 30, good 50, strong 70 and very strong 90. Null or empty input gives -1, and
		/// any other text gives 100.
		/// </summary>
		public static int GetPasswordQualityScore(string qualityString)
		{
			if (string.IsNullOrEmpty(qualityString))
			{
				return -1;
			}

			if (qualityString == BusinessResources.PasswordQualityEstimator_PopularPassword)
			{
				return 1;
			}
			else if (qualityString == BusinessResources.PasswordQualityEstimator_Forbidden)
			{
				return 2;
			}
			else if (qualityString == BusinessResources.PasswordQualityEstimator_VeryWeak)
			{
				return 10;
			}
			else if (qualityString == BusinessResources.PasswordQualityEstimator_Weak)
			{
				return 30;
			}
			else if (qualityString == BusinessResources.PasswordQualityEstimator_Good)
			{
				return 50;
			}
			else if (qualityString == BusinessResources.PasswordQualityEstimator_Strong)
			{
				return 70;
			}
			else if (qualityString == BusinessResources.PasswordQualityEstimator_VeryStrong)
			{
				return 90;
			}
			return 100;
		}

		public static bool IsForbiddenPassword(string password)
		{
			return Business.Passwords.PasswordStrengthCalculator.IsForbiddenPassword(password, GetForbiddenPasswordOptions());
		}

		/// <summary>
		/// Overwrites the whole file with one line per array entry, which is the format
		/// GetForbiddenPasswords reads back.
		/// </summary>
		public static void SaveForbiddenPasswords(string[] lstPassword)
        {
			File.WriteAllLines(FileService.ForbiddenPasswordFileName, lstPassword);
		}

		private static Business.Passwords.ForbiddenPasswordOptions GetForbiddenPasswordOptions()
		{
			List<string> forbiddenPasswords = GetForbiddenPasswords();
			forbiddenPasswords.AddRange(ConnectionService.DataSourceSettings.ForbiddenPasswords);

			return new Business.Passwords.ForbiddenPasswordOptions
			{
				IsCaseSensitive = ConnectionService.DataSourceSettings.ForbiddenPasswordsCaseSensitive,
				VerificationMode = ConnectionService.DataSourceSettings.ForbiddenPasswordsVerificationMode,
				ForbiddenPasswords = forbiddenPasswords,
			};
		}
	}
}
