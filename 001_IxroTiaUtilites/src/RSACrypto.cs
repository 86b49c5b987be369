using System;
using System.Security.Cryptography;
using System.Text;

namespace IxroTia.Utilites
{
    /// <summary>
    /// RSA over UTF-8 text: ciphertext is lowercase hex (256 characters for a 1024-bit key).
    /// </summary>
    public class RSACrypto
    {
        private readonly RSACryptoServiceProvider _rsa;

        private RSACrypto(RSACryptoServiceProvider rsa)
        {
            _rsa = rsa;
        }

        public static RSACrypto FromXmlString(string xml)
        {
            var rsa = new RSACryptoServiceProvider();
            rsa.FromXmlString(xml);
            return new RSACrypto(rsa);
        }

        public string Encrypt(string plainText)
        {
            return StringUtil.ToHex(_rsa.Encrypt(Encoding.UTF8.GetBytes(plainText), false));
        }

        public string Decrypt(string hexCipherText)
        {
            var bytes = new byte[hexCipherText.Length / 2];
            for (var i = 0; i < bytes.Length; i++)
                bytes[i] = Convert.ToByte(hexCipherText.Substring(i * 2, 2), 16);
            return Encoding.UTF8.GetString(_rsa.Decrypt(bytes, false));
        }
    }
}
