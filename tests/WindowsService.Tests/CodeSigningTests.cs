/*
 * Checks that changing a signed file breaks its Authenticode verification against the signer
 * certificate hash taken from the untouched file.
 */
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Intel.EVLEVIA.Security.Authenticode;
using Xunit;

namespace Intel.EVLEVIA.WindowsService.Tests
{
    /// <summary>
    /// The Authenticode checks on a file.
    /// </summary>
    public class CodeSigningTests
    {
        [Fact]
        public void AFileChangedAfterSigningFailsTheCertificateHashCheck()
        {
            // The xUnit assembly serves as a ready-made signed file.
            var signed = typeof(FactAttribute).Assembly.Location;
            var hash = X509Certificate.CreateFromSignedFile(signed).GetCertHashString();
            var changed = Path.Combine(Path.GetTempPath(), "evlevia-changed-" + Path.GetFileName(signed));
            var content = File.ReadAllBytes(signed);
            // Flips the lowest bit of the middle byte, so the copy differs from the signed file by
            // exactly one bit.
            content[content.Length / 2] ^= 1;
            File.WriteAllBytes(changed, content);
            Assert.False(Authenticode.VerifyFileSignatureRootHash(changed, hash));
            File.Delete(changed);
        }
    }
}
