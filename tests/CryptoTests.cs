/*
 * Tests Crypto from EncryptionLib. A generated RSA key pair is checked against the framework's own
 * RSA provider, an AES round trip is run with random key material, and blank input to RsaDecrypt
 * is checked. xUnit creates a new test class instance for each test, so each test gets its own
 * Crypto.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using EncryptionLib;
using Xunit;

namespace CynoLiaTests
{
    public class CryptoTests
    {
        readonly Crypto _crypto = new Crypto();

        [Fact]
        public void GeneratedKeyPairDecryptsWhatIsEncryptedToItsPublicKey()
        {
            // The public key is a base64 CSP blob. It is encrypted outside Crypto with PKCS#1 v1.5
            // padding, so RsaDecrypt must accept data from a standard RSA implementation.
            _crypto.GenerateKeys(out var publicKey, out var publicAndPrivateKey);
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.ImportCspBlob(Convert.FromBase64String(publicKey));
                var encrypted = Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes("secret"), RSAEncryptionPadding.Pkcs1));
                Assert.Equal("secret", _crypto.RsaDecrypt(encrypted, publicAndPrivateKey));
            }
        }

        [Fact]
        public void AesDecryptGivesBackWhatAesEncryptEncrypted()
        {
            // These are a 32-byte key for AES-256 and a 16-byte IV, the AES block size.
            var key = RandomNumberGenerator.GetBytes(32);
            var iv = RandomNumberGenerator.GetBytes(16);
            var encrypted = _crypto.AesEncrypt("a message", key, iv);
            Assert.NotEqual("a message", encrypted);
            Assert.Equal("a message", _crypto.AesDecrypt(encrypted, key, iv));
        }

        [Fact]
        public void RsaDecryptOfNoTextIsNoMessage()
        {
            // A text of one space gives the fixed "<no message>" result even though the key string
            // is not a real key.
            Assert.Equal("<no message>", _crypto.RsaDecrypt(" ", "unused"));
        }
    }
}
