/*
 * Encrypt must give "1-" plus uppercase hex that Decrypt reads back; Decrypt must also read the
 * older plain-hex format, and empty or null input gives an empty string.
 */
using MelleDor.logic;
using Xunit;

namespace MelleDor.Tests
{
    public class CrypterTests
    {
        [Fact]
        public void EncryptGivesPrefixedHexThatDecryptReadsBack()
        {
            var encrypted = Crypter.Encrypt("geheim123");

            // "geheim123" has 9 ASCII characters, and 18 hex digits are 9 bytes, so one byte per
            // character.
            Assert.Matches("^1-[0-9A-F]{18}$", encrypted);
            Assert.Equal("geheim123", Crypter.Decrypt(encrypted));
        }

        [Fact]
        public void DecryptReadsTheOldHexFormat()
        {
            // Altes Format: jedes Byte mit (Länge + Index) verknüpft, "abc" -> 61^3 62^4 63^5
            Assert.Equal("abc", Crypter.Decrypt("626666"));
        }

        [Fact]
        public void EmptyInputGivesEmpty()
        {
            Assert.Equal(string.Empty, Crypter.Encrypt(""));
            Assert.Equal(string.Empty, Crypter.Decrypt(null));
        }
    }
}
