using System.Security;
using Intel.EVLEVIA.UI.ViewModels;
using Xunit;

namespace Intel.EVLEVIA.UI.Tests
{
    /// <summary>
    /// The password rule of the settings window: a password of spaces only is refused.
    /// </summary>
    public class SettingsTests
    {
        [Theory]
        [InlineData("   ", true)]
        [InlineData(" a ", false)]
        [InlineData("", false)]
        public void PasswordOfSpacesOnlyIsRefused(string password, bool refused)
        {
            var secure = new SecureString();
            foreach (var character in password)
                secure.AppendChar(character);

            Assert.Equal(refused, ApplicationSettingsDetailsViewModel.CheckSuspiciousPassword(secure));
        }
    }
}
