/*
 * Hashes strings with SHA-256 or MD5 into raw bytes, Base64 or hex text, and folds several
 * objects' hash codes into one int. ComputeSha256 and ComputeAsciiMd5 each reuse one lazily
 * created algorithm held in a static field and lock it per call. The other digest methods build on
 * those two, except CalculateMd5Hash, which creates and disposes its own MD5 on every call.
 */
using System;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Linq;
using System.Text;

namespace IxroTia.Utilites {
    public static class HashUtil {

        private static HashAlgorithm _sha256;
        private static HashAlgorithm _md5;

        #region public: static byte[] ComputeSha256(string sourceText)
        public static byte[] ComputeSha256(string sourceText) {
            if (_sha256 == null) {
                _sha256 = SHA256.Create();
            }
            // HashAlgorithm instances keep internal state between calls, so the shared instance is
            // locked to keep concurrent callers from interleaving their hashing.
            lock (_sha256) {
                return _sha256.ComputeHash(Encoding.UTF8.GetBytes(sourceText));
            }
        }
        #endregion

        #region public: static byte[] ComputeAsciiMd5(string sourceText)
        public static byte[] ComputeAsciiMd5(string sourceText) {
            if (_md5 == null) {
                _md5 = MD5.Create();
            }
            lock (_md5) {
                // Encoding.ASCII turns every non-ASCII character into '?', so strings that differ
                // only in such characters give the same digest.
                return _md5.ComputeHash(Encoding.ASCII.GetBytes(sourceText));
            }
        }
        #endregion

        #region public: static string ComputeSha256Base64(string sourceText)
        public static string ComputeSha256Base64(string sourceText) {
            return Convert.ToBase64String(ComputeSha256(sourceText));
        }
        #endregion

        #region public: static string ComputeSha256Hex(string sourceText)
        public static string ComputeSha256Hex(string sourceText) {
            // Null, and input that already is 64 lowercase hex characters, come back unchanged
            // instead of being hashed.
            if (sourceText == null || IsSha256Hex(sourceText)) {
                return sourceText;
            }
            return StringUtil.ToHex(ComputeSha256(sourceText));
        }
        #endregion

        #region public: static string ComputeAsciiMd5Hex(string sourceText)
        public static string ComputeAsciiMd5Hex(string sourceText) {
            if (sourceText == null || IsMd5Hex(sourceText)) {
                return sourceText;
            }
            return StringUtil.ToHex(ComputeAsciiMd5(sourceText));
        }
        #endregion

        #region public: static bool IsSha256Hex(string test)
        public static bool IsSha256Hex(string test) {
            // Only lowercase hex matches the pattern, so an upper-case digest is rejected.
            return test != null && test.Length == 64 && Regex.IsMatch(test, "^[a-f0-9]+$");
        }
        #endregion

        #region public static bool IsMd5Hex(string test)
        public static bool IsMd5Hex(string test) {
            return test != null && test.Length == 32 && Regex.IsMatch(test, "^[a-f0-9]+$");
        }
        #endregion

        #region public static int GetHashCode(params object[] objects)
        public static int GetHashCode(params object[] objects) {
            unchecked {
                int hash = 17;
                try {
                    foreach (var o in objects) {
                        if (o != null) {
                            // Unchecked arithmetic lets overflow wrap, and nulls are skipped, so
                            // (a, null) and (a) hash alike. For a and b the result is (17*23 +
                            // hash(a))*23 + hash(b).
                            hash = (hash * 23) + o.GetHashCode();
                        }
                    }
                    return hash;
                }
                catch (Exception ex) {
                    string list;
                    try {
                        list = ListUtil.ToList(objects);
                    }
                    catch (Exception exHash) {
                        list = "error generating list: " + exHash;
                    }
                    Log.ErrorOnce(typeof(HashUtil), "Error creating hash for ojects: " + list, ex);
                    return hash;
                }
            }
        }
        #endregion

        #region public: static string CalculateMd5Hash(string input)
        public static string CalculateMd5Hash(string input) {
            var inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
            var sb       = new StringBuilder(32);
            using (var md5 = System.Security.Cryptography.MD5.Create()) {
                var hash     = md5.ComputeHash(inputBytes);
                for (int i = 0; i < hash.Length; i++) {
                    // Each of the 16 digest bytes becomes two lowercase hex digits, giving a
                    // 32-character string.
                    sb.Append(hash[i].ToString("x2"));
                }
            }
            return sb.ToString();
        }
        #endregion

    }

}
