/*
 * Encrypts strings with RSA, or with AES plus RSA for the hybrid pair, and decrypts them again.
 * Encryption uses the public key held here. Decryption uses a second key whose XML is assembled
 * from selected CRC32 table entries. A value counts as encrypted only by its shape, 256 lowercase
 * hex characters. GetInfo therefore passes anything else through unchanged, and GetEmbeddedInfo
 * decrypts each such run inside a longer string. Each key is built once, on first use.
 */
using System;
using System.Collections.Generic;
using IxroTia.Utilites.Json;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using IxroTia.Utilites;

namespace IxroTia.Utilites
{
    public static class ConfigInfo
    {
        #region KEYS

        private const string PUBLIC_KEY = "<RSAKeyValue>\r\n" +
                                "                                <Modulus>" +
                                "nvKDiLqTQRI2Z8BbpvcGVidToB0hWcOm9G/Pk6ynQ1ouDlA0cEF1MK8MDs+TIezwb5K6K4KRCoxWU70VTFriL6wmw5+hFtYBXhe7eIhEZf7SVC7RPyYMEW6oGian6DiX8DSisnmy0/MHpqVeciLfZsn/hRzZa8u5utMZFOIPg+0=" +
                                "</Modulus>\r\n" +
                                "                                <Exponent>AQAB</Exponent>\r\n" +
                                "                             </RSAKeyValue>";

        #endregion

        /// <summary>
        /// ExecutionAndPublication makes each key get built exactly once, even when the first calls
        /// arrive concurrently.
        /// </summary>
        private static readonly Lazy<RSACrypto> _in = new Lazy<RSACrypto>(() => RSACrypto.FromXmlString(PUBLIC_KEY), LazyThreadSafetyMode.ExecutionAndPublication);
        private static readonly Lazy<RSACrypto> _out = new Lazy<RSACrypto>(GetCrypto, LazyThreadSafetyMode.ExecutionAndPublication);

        public static string EncryptPublicKey(string value)
        {
            return _in.Value.Encrypt(value);
        }

        public static string GetInfo(string key)
        {
            // A value that does not look encrypted is returned as it is, so "abc" comes back
            // unchanged, and plain and encrypted values can go through the same call.
            if (!IsDecrypted(key))
                return _out.Value.Decrypt(key);

            return key;
        }

        /// <summary>
        /// Walks the table with a running index and takes each entry whose position is the next one
        /// listed in CrcMap. The map pointer only advances on a hit, so CrcMap must be ascending
        /// for every position to be matched. Each entry taken is Base64 encoded, and the first six
        /// fill placeholders {0} to {5} of the ASCII format in CRCFormat.
        /// </summary>
        private static RSACrypto GetCrypto()
        {
            var stringList = new List<string>();
            int index = 0;
            int mapIndex = 0;

            foreach (byte[] crcBytes in CRC32.DefaultCrcTable)
            {
                if (mapIndex < CRC32.CrcMap.Length && index == CRC32.CrcMap[mapIndex])
                {
                    string stringVal = Convert.ToBase64String(crcBytes, Base64FormattingOptions.None);

                    stringList.Add(stringVal);
                    mapIndex++;
                }
                index++;
            }
            // Fewer matches than map entries means positions were past the table's end or out of
            // order, and the key cannot be formatted.
            if (stringList.Count < CRC32.CrcMap.Length) {
                throw new Exception("ConfigInfo.GetInfo stringList was too short for parsing");
            }
            return RSACrypto.FromXmlString(string.Format(new ASCIIEncoding().GetString(CRC32.CRCFormat), stringList[0], stringList[1], stringList[2], stringList[3], stringList[4], stringList[5]));
        }

        public static string GetEmbeddedInfo(string key)
        {
            // Text around each 256-character lowercase hex run is kept; only the runs themselves
            // are replaced by their decryption.
            return Regex.Replace(key, "[0-9a-f]{256}", m => ConfigInfo.GetInfo(m.Value));
        }

        /// <summary>
        /// The AES IV and key, Base64 encoded, are RSA encrypted into Name, and the text is AES
        /// encrypted into Value. HybridGetInfo reverses both steps in the opposite order.
        /// </summary>
        public static NameValuePair<string> HybridEncryptPublicKey(string plainText)
        {
            var aes = new AesCrypto();

            //encrypt the plain text with AES
            var cipherText = aes.Encrypt(plainText);

            //encrypt the AES Iv and key with the public RSA key
            var aesIvAndKeyText = EncryptPublicKey(Convert.ToBase64String(aes.IvAndKey));
            
            return new NameValuePair<string> {Name = aesIvAndKeyText, Value = cipherText};
        }

        public static string HybridGetInfo(NameValuePair<string> key)
        {
            //decrypt the AES Iv and key with the private RSA key
            var decryptedIvAndKey = GetInfo(key.Name);

            //create the AES keeper and initialize it with the decrypted IV and key
            var aes = new AesCrypto(Convert.FromBase64String(decryptedIvAndKey));

            //decrypt the cipher text with AES
            return aes.Decrypt(key.Value);
        }

        /// <summary>
        /// Null or empty counts as not encrypted. Otherwise a value is treated as encrypted only
        /// when it is exactly 256 characters, all 0-9 or a-f, so uppercase hex counts as plain.
        /// </summary>
        public static bool IsDecrypted(string value) {
            if (string.IsNullOrEmpty(value)) {
                return true;
            }

            return value.Length != 256 || Regex.IsMatch(value, "[^0-9a-f]");
        }
    }
}
