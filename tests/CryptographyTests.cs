/*
 * Checks that encrypted text differs from the plain text, decrypts with its own key or the default
 * one, and fails with a different key.
 */
using System.Security.Cryptography;
using SystemCore.XML.Operation;
using Xunit;

namespace SystemCore.Tests
{
    public class CryptographyTests
    {
        [Fact]
        public void EncryptedTextDecryptsBackOnlyWithItsKey()
        {
            string encrypted = Cryptography.Encrypt("2026010001", "key one");
            Assert.NotEqual("2026010001", encrypted);
            Assert.Equal("2026010001", Cryptography.Decrypt(encrypted, "key one"));
            Assert.Equal("secret", Cryptography.Decrypt(Cryptography.Encrypt("secret")));
            Assert.ThrowsAny<CryptographicException>(() => Cryptography.Decrypt(encrypted, "key two"));
        }
    }
}
