// Stand-in for the PCLCrypto package (not served here): only the calls of EncryptionLib/Crypto.cs,
// each handing on to System.Security.Cryptography.
using System;
using System.Security.Cryptography;
using System.Text;

namespace PCLCrypto
{
    public enum AsymmetricAlgorithm { RsaPkcs1 }
    public enum SymmetricAlgorithm { AesCbcPkcs7 }
    public enum CryptographicPrivateKeyBlobType { Pkcs8RawPrivateKeyInfo }
    public enum CryptographicPublicKeyBlobType { Capi1PublicKey }

    public interface ICryptographicKey
    {
        byte[] Export(CryptographicPrivateKeyBlobType blobType);
        byte[] ExportPublicKey(CryptographicPublicKeyBlobType blobType);
    }

    public interface IAsymmetricKeyAlgorithmProvider
    {
        ICryptographicKey CreateKeyPair(int keySize);
        ICryptographicKey ImportKeyPair(byte[] keyBlob, CryptographicPrivateKeyBlobType blobType);
    }

    public interface ISymmetricKeyAlgorithmProvider
    {
        ICryptographicKey CreateSymmetricKey(byte[] keyMaterial);
    }

    public static class WinRTCrypto
    {
        public static AsymmetricKeyAlgorithmProvider AsymmetricKeyAlgorithmProvider { get; } = new AsymmetricKeyAlgorithmProvider();
        public static SymmetricKeyAlgorithmProvider SymmetricKeyAlgorithmProvider { get; } = new SymmetricKeyAlgorithmProvider();
        public static CryptographicEngine CryptographicEngine { get; } = new CryptographicEngine();
        public static CryptographicBuffer CryptographicBuffer { get; } = new CryptographicBuffer();
    }

    public class AsymmetricKeyAlgorithmProvider : IAsymmetricKeyAlgorithmProvider
    {
        /// <summary>
        /// The algorithm argument is ignored, so this provider always gives RSA keys with PKCS#1
        /// padding. PCLCrypto instead opens the provider for the algorithm that is named.
        /// </summary>
        public IAsymmetricKeyAlgorithmProvider OpenAlgorithm(AsymmetricAlgorithm algorithm) => this;

        public ICryptographicKey CreateKeyPair(int keySize) => new RsaKey(RSA.Create(keySize));

        public ICryptographicKey ImportKeyPair(byte[] keyBlob, CryptographicPrivateKeyBlobType blobType)
        {
            var rsa = RSA.Create();
            // The blob type is ignored and the blob is always read as PKCS#8. PCLCrypto reads
            // whatever format the blob type names.
            rsa.ImportPkcs8PrivateKey(keyBlob, out _);
            return new RsaKey(rsa);
        }
    }

    public class SymmetricKeyAlgorithmProvider : ISymmetricKeyAlgorithmProvider
    {
        /// <summary>
        /// The algorithm argument is ignored here as well, and AES in CBC mode with PKCS#7 padding
        /// is always given.
        /// </summary>
        public ISymmetricKeyAlgorithmProvider OpenAlgorithm(SymmetricAlgorithm algorithm) => this;

        public ICryptographicKey CreateSymmetricKey(byte[] keyMaterial) => new AesKey(keyMaterial);
    }

    public class CryptographicEngine
    {
        public byte[] Encrypt(ICryptographicKey key, byte[] data, byte[] iv = null) => ((CryptographicKey)key).Encrypt(data, iv);

        public byte[] Decrypt(ICryptographicKey key, byte[] data, byte[] iv = null) => ((CryptographicKey)key).Decrypt(data, iv);
    }

    public class CryptographicBuffer
    {
        public byte[] DecodeFromBase64String(string value) => Convert.FromBase64String(value);

        public string EncodeToBase64String(byte[] buffer) => Convert.ToBase64String(buffer);

        public byte[] ConvertStringToBinary(string value, Encoding encoding) => encoding.GetBytes(value);
    }

    abstract class CryptographicKey : ICryptographicKey
    {
        public virtual byte[] Export(CryptographicPrivateKeyBlobType blobType) => throw new NotSupportedException();
        public virtual byte[] ExportPublicKey(CryptographicPublicKeyBlobType blobType) => throw new NotSupportedException();
        internal abstract byte[] Encrypt(byte[] data, byte[] iv);
        internal abstract byte[] Decrypt(byte[] data, byte[] iv);
    }

    class RsaKey : CryptographicKey
    {
        readonly RSA _rsa;

        internal RsaKey(RSA rsa) { _rsa = rsa; }

        public override byte[] Export(CryptographicPrivateKeyBlobType blobType) => _rsa.ExportPkcs8PrivateKey();

        public override byte[] ExportPublicKey(CryptographicPublicKeyBlobType blobType)
        {
            using (var capi = new RSACryptoServiceProvider())
            {
                capi.ImportParameters(_rsa.ExportParameters(false));
                return capi.ExportCspBlob(false);
            }
        }

        internal override byte[] Encrypt(byte[] data, byte[] iv) => _rsa.Encrypt(data, RSAEncryptionPadding.Pkcs1);
        internal override byte[] Decrypt(byte[] data, byte[] iv) => _rsa.Decrypt(data, RSAEncryptionPadding.Pkcs1);
    }

    class AesKey : CryptographicKey
    {
        readonly Aes _aes = Aes.Create();

        internal AesKey(byte[] key) { _aes.Key = key; }

        internal override byte[] Encrypt(byte[] data, byte[] iv) => _aes.EncryptCbc(data, iv, PaddingMode.PKCS7);
        internal override byte[] Decrypt(byte[] data, byte[] iv) => _aes.DecryptCbc(data, iv, PaddingMode.PKCS7);
    }
}
