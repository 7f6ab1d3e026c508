using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Text.RegularExpressions;

namespace Intel.EVLEVIA.Common.UI
{
    /// <summary>
    /// Strength rules for the service password and the remediation answers.
    /// </summary>
    public static class PasswordProtection
    {
        /// <summary>
        /// The strength the remediation answers together must reach (checked without a warning).
        /// </summary>
        public const PasswordStrengths MinimumRemediationAnswersStrength = PasswordStrengths.Medium;

        public static PasswordStrengths CalculateStrength(string password)
        {
            return string.IsNullOrEmpty(password) ? PasswordStrengths.Weak : Rate(password.ToCharArray());
        }

        /// <summary>
        /// The strength of a password typed in a password box, by the rules of CalculateStrength;
        /// the clear text is only held in a buffer that is wiped afterwards.
        /// </summary>
        public static PasswordStrengths CalculatePasswordStrength(SecureString password)
        {
            if (password == null || password.Length == 0)
            {
                return PasswordStrengths.Weak;
            }
            var characters = new char[password.Length];
            var buffer = IntPtr.Zero;
            try
            {
                buffer = Marshal.SecureStringToGlobalAllocUnicode(password);
                Marshal.Copy(buffer, characters, 0, characters.Length);
                return Rate(characters);
            }
            finally
            {
                if (buffer != IntPtr.Zero)
                {
                    Marshal.ZeroFreeGlobalAllocUnicode(buffer);
                }
                Array.Clear(characters, 0, characters.Length);
            }
        }

        /// <summary>
        /// Whether the three remediation answers, taken together, are strong enough: their text
        /// joined rates at least MinimumRemediationAnswersStrength. A missing answer counts as empty.
        /// </summary>
        public static bool CheckRemediationAnswersStrength(string answerOne, string answerTwo, string answerThree)
        {
            var joined = string.Concat((answerOne ?? string.Empty).Trim(), (answerTwo ?? string.Empty).Trim(), (answerThree ?? string.Empty).Trim());
            return CalculateStrength(joined) >= MinimumRemediationAnswersStrength;
        }

        /// <summary>
        /// Rates a password that is not empty. The character checks look at one character at a
        /// time, so the password is never put together as a string.
        /// </summary>
        private static PasswordStrengths Rate(char[] password)
        {
            // Passwords of 1 to 4 characters are weak and never reach the character checks.
            if (password.Length <= 4)
            {
                return PasswordStrengths.Weak;
            }
            int matched = 0;
            // A password of 12 or more characters earns both length steps.
            if (password.Length >= 8)
            {
                matched++;
            }
            if (password.Length >= 12)
            {
                matched++;
            }
            if (Any(password, "\\d"))
            {
                matched++;
            }
            if (Any(password, "[a-z]"))
            {
                matched++;
            }
            if (Any(password, "[A-Z]"))
            {
                matched++;
            }
            // The commas inside the brackets also match, so a comma counts as a symbol.
            if (Any(password, @"[!,@,#,$,%,^,&,*,?,_,~,-,(,)]"))
            {
                matched++;
            }
            // matched ranges from 0 to 6, which lines up with the enum values. A 5 to 7 character
            // password that matches no check maps to Weak, as a password of 1 to 4 characters does.
            return (PasswordStrengths)matched;
        }

        /// <summary>
        /// Whether a character of the password matches a one-character pattern.
        /// </summary>
        private static bool Any(char[] password, string pattern)
        {
            return password.Any(character => Regex.IsMatch(character.ToString(), pattern));
        }
    }

    public enum PasswordStrengths
    {
        Weak = 0,
        WeakMedium = 1,
        MediumWeak = 2,
        Medium = 3,
        MediumStrong = 4,
        StrongMedium = 5,
        Strong = 6
    }
}
