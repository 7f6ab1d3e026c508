/*
 * Checks the password strength rules by table, where each row pairs an input with the expected
 * PasswordStrengths value or remediation verdict. The rows show that length and the variety of
 * character kinds raise the grade. They also show that empty and whitespace-only input are Weak,
 * that a missing secure password is Weak, and that the three remediation answers are judged
 * together.
 */
using Intel.EVLEVIA.Common.UI;
using Xunit;

namespace Intel.EVLEVIA.Common.UI.Tests
{
    /// <summary>
    /// The strength rules of the service password and of the remediation answers.
    /// </summary>
    public class PasswordProtectionTests
    {
        /// <summary>
        /// Short input stays Weak whatever its kinds, as aB1! shows. Eight lowercase letters reach
        /// MediumWeak, and each added kind (upper, digit, punctuation) steps up one grade. Twelve
        /// characters with all four kinds reach Strong.
        /// </summary>
        [Theory]
        [InlineData("", PasswordStrengths.Weak)]
        [InlineData("aB1!", PasswordStrengths.Weak)]
        [InlineData("abcdefgh", PasswordStrengths.MediumWeak)]
        [InlineData("abcdefgH", PasswordStrengths.Medium)]
        [InlineData("abcdefH1", PasswordStrengths.MediumStrong)]
        [InlineData("abcdefH1,", PasswordStrengths.StrongMedium)]
        [InlineData("abcdefgH1!xy", PasswordStrengths.Strong)]
        [InlineData("       ", PasswordStrengths.Weak)]
        public void StrengthCountsLengthAndCharacterKinds(string password, PasswordStrengths expected)
        {
            Assert.Equal(expected, PasswordProtection.CalculateStrength(password));
        }

        [Fact]
        public void MissingSecurePasswordIsWeak()
        {
            Assert.Equal(PasswordStrengths.Weak, PasswordProtection.CalculatePasswordStrength(null));
        }

        /// <summary>
        /// Null answers are accepted and give false rather than throwing. Only the row with three
        /// real words passes.
        /// </summary>
        [Theory]
        [InlineData("Paris", "Rex", "blue", true)]
        [InlineData("a", "b", "c", false)]
        [InlineData("rex", null, null, false)]
        [InlineData("  ", "  ", "Rex1", false)]
        public void RemediationAnswersTogetherMustReachMediumStrength(string one, string two, string three, bool expected)
        {
            Assert.Equal(expected, PasswordProtection.CheckRemediationAnswersStrength(one, two, three));
        }
    }
}
