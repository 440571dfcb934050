/*
 * Wraps PCLCrypto for RSA key generation and decryption and for AES-CBC text encryption. RSA keys
 * move as Base64 strings, and RsaDecrypt re-imports the private key on each call. The AES methods
 * take raw key and IV bytes, return or accept ciphertext as Base64, and treat plaintext as UTF-8.
 */
using System;
using System.Text;
using PCLCrypto;

namespace EncryptionLib
{
	public class Crypto : ICrypto
	{
		private const string _NO_MESSAGE = "<no message>";
		private const int _KEY_SIZE = 2048;

		public void GenerateKeys(out string publicKey, out string publicAndPrivateKey)
		{
			// Each call makes a new 2048-bit pair, and nothing is cached.
			var rsa = GetProvider().CreateKeyPair(_KEY_SIZE);

			byte[] privateKey = rsa.Export(CryptographicPrivateKeyBlobType.Pkcs8RawPrivateKeyInfo);
			// The public key is exported as a CAPI blob and the private key as PKCS#8 info, so
			// only the second string fits RsaDecrypt.
			byte[] publicKeyBytes = rsa.ExportPublicKey(CryptographicPublicKeyBlobType.Capi1PublicKey);

			publicKey = Convert.ToBase64String(publicKeyBytes);
			publicAndPrivateKey = Convert.ToBase64String(privateKey);
		}

		public string RsaDecrypt(string text, string key)
		{
			// Null, empty or whitespace ciphertext returns the placeholder instead of throwing.
			if (string.IsNullOrWhiteSpace(text))
			{
				return _NO_MESSAGE;
			}
			var privateKeyBytes = Convert.FromBase64String(key);
			var savedKeyPair = GetProvider().ImportKeyPair(privateKeyBytes, CryptographicPrivateKeyBlobType.Pkcs8RawPrivateKeyInfo);

			var inBytes = Convert.FromBase64String(text);

			var result = WinRTCrypto.CryptographicEngine.Decrypt(savedKeyPair, inBytes);

			return Encoding.UTF8.GetString(result, 0, result.Length);
		}
		public string AesDecrypt(string text, byte[] key, byte[] iv)
		{
			byte[] src = WinRTCrypto.CryptographicBuffer.DecodeFromBase64String(text);

			// AES needs a 16, 24 or 32 byte key, and the 16 byte IV must match the one used to
			// encrypt.
			ICryptographicKey symmetricKey =
				WinRTCrypto.SymmetricKeyAlgorithmProvider.OpenAlgorithm(
					SymmetricAlgorithm.AesCbcPkcs7).CreateSymmetricKey(key);

			byte[] decrypted = WinRTCrypto.CryptographicEngine.Decrypt(symmetricKey, src, iv);


			return Encoding.UTF8.GetString(decrypted, 0, decrypted.Length);
		}

		public string AesEncrypt(string toEncrypt, byte[] key, byte[] iv)
		{
			var inBytes = WinRTCrypto.CryptographicBuffer.ConvertStringToBinary(toEncrypt, Encoding.UTF8);

			ICryptographicKey symmetricKey =
				WinRTCrypto.SymmetricKeyAlgorithmProvider.OpenAlgorithm(
					SymmetricAlgorithm.AesCbcPkcs7).CreateSymmetricKey(key);

			var encrypted = WinRTCrypto.CryptographicEngine.Encrypt(symmetricKey, inBytes, iv);

			return WinRTCrypto.CryptographicBuffer.EncodeToBase64String(encrypted);
		}

		private static IAsymmetricKeyAlgorithmProvider GetProvider()
		{
			// Both RSA paths use PKCS#1 padding.
			return WinRTCrypto.AsymmetricKeyAlgorithmProvider.OpenAlgorithm(
				AsymmetricAlgorithm.RsaPkcs1);
		}
	}
}
