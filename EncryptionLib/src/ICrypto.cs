/*
 * Contract for RSA key creation and decryption plus AES string encryption with caller-supplied
 * keys.
 */
namespace EncryptionLib
{
	public interface ICrypto
	{
		void GenerateKeys(out string publicKey, out string publicAndPrivateKey);
		string RsaDecrypt(string text, string key);
		string AesDecrypt(string text, byte[] key, byte[] iv);
		string AesEncrypt(string toEncrypt, byte[] key, byte[] iv);
	}
}
