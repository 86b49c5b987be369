using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace IxroTia.Utilites
{
    /// <summary>
    /// Implements a 32-bit CRC hash algorithm.
    /// </summary>
    /// <remarks>
    /// Crc32 should only be used for backward compatibility with older file formats
    /// and algorithms. It is not secure enough for new applications.
    /// </remarks>
    public class CRC32 : HashAlgorithm
    {
        /// <summary>
        /// The default polynomial used.
        /// </summary>
        public static UInt32 DefaultPolynomial
        {
            get { return 0xEDB88320; }
        }

        /// <summary>
        /// The seed value used for the initial crc
        /// </summary>
        private const UInt32 ALL_ONES = 0xffffffff;

        /// <summary>
        /// May be the same array as the one in the static cache, shared with other instances, so it
        /// must never be written after it is built.
        /// </summary>
        private readonly UInt32[] _crc32Table;

        private UInt32 _crc;

        /// <summary>
        /// Gets or sets a value indicating whether tables should be created automatically.
        /// </summary>
        /// <value>True if tables are created automatically; false otherwise.</value>
        /// <remarks>True by default, set to false if upfront memory footprint is critical.</remarks>
        public static bool AutoCache
        {
            // Read in the constructor chain, so a change affects only instances created
            // afterwards.
            get { return _autoCache; }
            set { _autoCache = value; }
        }

        /// <summary>
        /// Clear the cached tables (should only be needed if the dynamic memory footprint is critical.
        /// </summary>
        public static void ClearCache()
        {
            lock (_cachedCRC32Tables)
                _cachedCRC32Tables.Clear();
        }

        #region cacheTable with proper locking
        private static readonly Dictionary<UInt32, UInt32[]> _cachedCRC32Tables = new Dictionary<UInt32, UInt32[]>();
        private static bool _autoCache = true;

        // Build the crc32Table to accelerate the computation
        protected static UInt32[] BuildCRC32Table(UInt32 ulPolynomial)
        {
            // One entry per possible byte value, indexed by (crc ^ byte) & 0xff in HashCore.
            var crc32Table = new UInt32[256];

            // 256 values representing ASCII character codes.
            for (var i = 0; i < 256; i++)
            {
                var dwCrc = (UInt32)i;
                // Eight shifts process the eight bits of the index; the polynomial is XORed in
                // whenever the bit shifted out is 1.
                for (var j = 8; j > 0; j--)
                {
                    if ((dwCrc & 1) == 1)
                        dwCrc = (dwCrc >> 1) ^ ulPolynomial;
                    else
                        dwCrc >>= 1;
                }

                crc32Table[i] = dwCrc;
            }

            return crc32Table;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CRC32"/> class using the default polynomial.
        /// </summary>
        public CRC32()
            : this(DefaultPolynomial)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CRC32"/> class.
        /// </summary>
        /// <param name="aPolynomial">A polynomial.</param>
        public CRC32(UInt32 aPolynomial)
            : this(aPolynomial, AutoCache)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CRC32"/> class.
        /// </summary>
        /// <param name="aPolynomial">A polynomial.</param>
        /// <param name="cacheTable">True if the polynomial table should be cached; otherwise false.</param>
        public CRC32(UInt32 aPolynomial, bool cacheTable)
        {
            HashSizeValue = 32;
            _crc32Table = null;
            lock (_cachedCRC32Tables)
            {
                // A miss leaves _crc32Table null, which triggers the build below.
                _cachedCRC32Tables.TryGetValue(aPolynomial, out _crc32Table);
            }

            // Built outside the lock, so two threads can both build the same table; the last write
            // wins, and either copy works because the tables are identical.
            if (_crc32Table == null)
            {
                _crc32Table = BuildCRC32Table(aPolynomial);

                if (cacheTable)
                {
                    lock (_cachedCRC32Tables)
                    {
                        _cachedCRC32Tables[aPolynomial] = _crc32Table;
                    }
                }
            }

            // A seed of all ones means leading zero bytes still change the result.
            _crc = ALL_ONES;
        }
        #endregion

        /// <summary>
        /// Resets this instance.
        /// </summary>
        public override void Initialize()
        {
            _crc = ALL_ONES;
        }

        /// <summary>
        /// Core implementation to compute the hash.
        /// </summary>
        /// <param name="buffer">An array of bytes.</param>
        /// <param name="offset">The zero-based byte offset in <paramref name="buffer"/> at which to begin using bytes.</param>
        /// <param name="count">The number of bytes in the byte array to use as data.</param>
        protected override void HashCore(byte[] buffer, int offset, int count)
        {
            // Assumes offset and count lie within the buffer; HashAlgorithm checks this before
            // calling in.
            for (var i = offset; i < offset + count; i++)
            {
                // The low byte of the running CRC is combined with the input byte to choose the
                // table entry, which suits the reflected table.
                ulong tabIndex = ((_crc & 0xff) ^ buffer[i]);
                _crc >>= 8;
                _crc ^= _crc32Table[tabIndex];
            }
        }

        /// <summary>
        /// When implemented in a derived class, finalizes the hash computation after the last data is processed by the cryptographic stream object.
        /// </summary>
        /// <returns>
        /// The computed hash code.
        /// </returns>
        protected override byte[] HashFinal()
        {
            var finalHashBuffer = new byte[4];
            // The final XOR with all ones undoes the seed.
            var finalCRC = _crc ^ ALL_ONES;

            // Written most significant byte first, so the hex string reads the same as the 32-bit
            // value.
            finalHashBuffer[0] = (byte)((finalCRC >> 24) & 0xFF);
            finalHashBuffer[1] = (byte)((finalCRC >> 16) & 0xFF);
            finalHashBuffer[2] = (byte)((finalCRC >> 8) & 0xFF);
            finalHashBuffer[3] = (byte)(finalCRC & 0xFF);

            return finalHashBuffer;
        }

        /// <summary>
        /// Performs the hash computation.
        /// </summary>
        /// <param name="source">An array of bytes.</param>
        /// <returns>CRC32 hash for the source, returned as an array of bytes.</returns>
        /// <remarks>HashAlgorithm requires that after each ComputeHash call it is automatically Initialized.</remarks>
        public static byte[] QuickComputeHash(byte[] source)
        {
            using (var crc = new CRC32())
                return crc.ComputeHash(source);
        }

        /// <summary>
        /// Performs the hash computation.
        /// </summary>
        /// <param name="source">A Stream.</param>
        /// <returns>CRC32 hash for the source, returned as an array of bytes.</returns>
        public static byte[] QuickComputeHash(Stream source)
        {
            using (var crc = new CRC32())
                return crc.ComputeHash(source);
        }

        /// <summary>
        /// Performs the hash computation.
        /// </summary>
        /// <param name="source">A string.</param>
        /// <returns>CRC32 hash for the source.</returns>
        public static string QuickComputeHash(string source)
        {
            // The string is trimmed before hashing, so strings that differ only in leading or
            // trailing whitespace give the same hash; a null source throws.
            return StringUtil.ToHex(QuickComputeHash(Encoding.UTF8.GetBytes(source.Trim())), false);
        }

        /// <summary>
        /// Performs the hash computation.
        /// </summary>
        /// <param name="source">An array of bytes.</param>
        /// <returns>CRC32 hash for the source, returned as a string.</returns>
        /// <remarks>HashAlgorithm requires that after each ComputeHash call it is automatically Initialized.</remarks>
        public static string QuickComputeHashString(byte[] source)
        {
            return StringUtil.ToHex(QuickComputeHash(source));
        }

        /// <summary>
        /// Performs the hash computation.
        /// </summary>
        /// <param name="source">A Stream.</param>
        /// <returns>CRC32 hash for the source, returned as a string.</returns>
        public static string QuickComputeHashString(Stream source)
        {
            return StringUtil.ToHex(QuickComputeHash(source));
        }

        /// <summary>
        /// Performs the hash computation for a file.
        /// </summary>
        /// <param name="filePath">A path to a file.</param>
        /// <returns>CRC32 hash for the file contents.</returns>
        public static string QuickComputeHashOfFile(string filePath)
        {
            // The file is opened for reading and closed even when hashing throws.
            using (var reader = File.OpenRead(filePath))
                return StringUtil.ToHex(QuickComputeHash(reader));
        }

        /// <summary>
        /// Gets the state of the algorithm.
        /// </summary>
        public uint GetStatus()
        {
            // Returns the raw running value, without the final XOR with all ones.
            return _crc;
        }

        /// <summary>
        /// Sets the state of the algorithm, after you switch to a different upstream Stream.
        /// </summary>
        /// <param name="status">A UInt32</param>
        public void SetStatus(uint status)
        {
            // Restores a value from GetStatus so hashing can go on across several streams.
            _crc = status;
        }

        public static readonly byte[][] DefaultCrcTable = new byte[][]
            {
                new byte[] { 0x00 } // KEY_MATERIAL_PLACEHOLDER
            };

        public static readonly byte[] CRCFormat = new byte[]
        {
            0x00 // KEY_TEMPLATE_PLACEHOLDER
        };

        public readonly static int[] CrcMap = new int[] { 0, 7, 8, 10, 14, 20 };
    }
}
