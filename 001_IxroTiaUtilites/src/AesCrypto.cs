using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace IxroTia.Utilites
{
    /// <summary>
    /// AES-256 over UTF-8 text with Base64 ciphertext. IvAndKey is the 16-byte IV followed by the
    /// 32-byte key; a new instance makes a random pair.
    /// </summary>
    public class AesCrypto
    {
        private const int IvLength = 16;
        private readonly byte[] _iv;
        private readonly byte[] _key;

        public AesCrypto()
        {
            using (var aes = Aes.Create())
            {
                aes.KeySize = 256;
                aes.GenerateKey();
                aes.GenerateIV();
                _iv = aes.IV;
                _key = aes.Key;
            }
        }

        public AesCrypto(byte[] ivAndKey)
        {
            _iv = new byte[IvLength];
            _key = new byte[ivAndKey.Length - IvLength];
            Array.Copy(ivAndKey, _iv, IvLength);
            Array.Copy(ivAndKey, IvLength, _key, 0, _key.Length);
        }

        public byte[] IvAndKey
        {
            get
            {
                var result = new byte[_iv.Length + _key.Length];
                _iv.CopyTo(result, 0);
                _key.CopyTo(result, _iv.Length);
                return result;
            }
        }

        public string Encrypt(string plainText)
        {
            return Convert.ToBase64String(Transform(Encoding.UTF8.GetBytes(plainText), aes => aes.CreateEncryptor()));
        }

        public string Decrypt(string cipherText)
        {
            return Encoding.UTF8.GetString(Transform(Convert.FromBase64String(cipherText), aes => aes.CreateDecryptor()));
        }

        private byte[] Transform(byte[] input, Func<Aes, ICryptoTransform> create)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = _key;
                aes.IV = _iv;
                using (var transform = create(aes))
                    return transform.TransformFinalBlock(input, 0, input.Length);
            }
        }
    }
}
