using System.Text.RegularExpressions;

namespace Intel.EVLEVIA.Common.UI
{
    public static class PasswordProtection
    {
        public static PasswordStrengths CalculateStrength(string password)
        {
            if (string.IsNullOrEmpty(password))
            {
                return PasswordStrengths.Weak;
            }
            // Passwords of 1 to 4 characters return here and never reach the character checks.
            if (password.Length <= 4)
            {
                return PasswordStrengths.WeakMedium;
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
            if (Regex.IsMatch(password, "\\d"))
            {
                matched++;
            }
            if (Regex.IsMatch(password, "[a-z]"))
            {
                matched++;
            }
            if (Regex.IsMatch(password, "[A-Z]"))
            {
                matched++;
            }
            // The commas inside the brackets also match, so a comma counts as a symbol.
            if (Regex.IsMatch(password, @"[!,@,#,$,%,^,&,*,?,_,~,-,(,)]"))
            {
                matched++;
            }
            // matched ranges from 0 to 6, which lines up with the enum values. A 5 to 7 character
            // password that matches no check maps to Weak, below the WeakMedium returned for 1 to
            // 4 characters.
            return (PasswordStrengths)matched;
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
