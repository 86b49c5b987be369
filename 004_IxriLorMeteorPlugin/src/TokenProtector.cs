using System.Text;
using System;
using System.IO;
using System.Security.Cryptography;

namespace IxriLor.MeteorPlugin
{
    /// <summary>
    /// Stores a string in a file protected with Windows DPAPI, and reads it back.
    /// </summary>
    public static class TokenProtector
    {
        /// <summary>
        /// The same entropy must be used to protect and to unprotect. Changing it makes every
        /// previously saved file unreadable.
        /// </summary>
        private const string Entropy = "This is for entropy.";
        
        /// <summary>
        /// Encrypts data with the Data Protection API (DPAPI) and writes the encrypted
        /// data to storage.
        /// </summary>
        /// <exception cref="ArgumentException">
        /// Invalid operation. Parameter cannot be null or empty.
        /// </exception>
        /// <param name="text">The text to be encrypted and saved.</param>
        /// <param name="fileName">The destination filename.</param>
        public static void EncryptAndSave(string text, string fileName)
        {
            //
            // Validate Arguments
            //
            if (text == null)
            {
                // Only null is rejected; an empty string is encrypted and saved.
                throw new ArgumentException("text");
            }

            if (fileName == null)
            {
                throw new ArgumentException("fileName");
            }
            
            //
            // Encrypt Data and Write to a File
            //
            byte[] textBytes = Encoding.UTF8.GetBytes(text);
            byte[] entropyBytes = Encoding.UTF8.GetBytes(Entropy);

            // LocalMachine scope ties the data to this machine rather than to the current user, so
            // the file cannot be decrypted on another machine.
            byte[] dataToStore = ProtectedData.Protect(textBytes, entropyBytes,
                DataProtectionScope.LocalMachine);

            // FileMode.Create overwrites any existing file at this path.
            using (FileStream streamToWrite = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                streamToWrite.Write(dataToStore, 0, dataToStore.Length);
            }
        }

        /// <summary>
        /// Reads encrypted data from a file, uses the Data Protection API (DPAPI) to decrypt
        /// the encrypted data, then returns it as a string.
        /// </summary>
        /// <param name="fileName">
        /// The name of the file that is being read.
        /// </param>
        /// <returns>
        /// The string representation of the decrypted data.
        /// </returns>
        /// <exception cref="FileNotFoundException">
        /// The specified file is not found.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// Invalid operation. Parameter cannot be null or empty.
        /// </exception>
        public static String DecryptData(String fileName)
        {            
            //
            // Validate Arguments
            //
            if (fileName == null)
            {
                throw new ArgumentException("fileName");
            }
            
            //
            // Read in the Encrypted Data from a File
            byte[] bytesFromFile = File.ReadAllBytes(fileName);
            byte[] entropyBytes = Encoding.UTF8.GetBytes(Entropy);
            // This throws CryptographicException when the bytes, the entropy or the machine differ
            // from the ones used when saving.
            byte[] pwdBytes = ProtectedData.Unprotect(bytesFromFile,
                                            entropyBytes,
                                            DataProtectionScope.LocalMachine);

            // Decodes as UTF-8 to match the encoding used in EncryptAndSave.
            return Encoding.UTF8.GetString(pwdBytes);            
        }
    }
}
