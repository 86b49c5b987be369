/*
 * Clamps and range-tests numbers and dates, picks DateTime/TimeSpan minimums and maximums, makes
 * random numbers and strings, converts between ulong and Base36 or Base62 text, and computes a
 * sample standard deviation and byte-to-megabyte sizes. One shared System.Random serves every
 * random helper except RandomPassword, which draws only from the cryptographic generator through
 * SecureRandom and SecureRandomString. The random string overloads chain downward: the no-argument
 * form picks a length from 0 to 100, the min/max form picks a length, and the fixed-length form
 * fills a char buffer. MaxBase36 both limits FromBase36 input and sizes the digit buffers of the
 * two encoders.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace IxroTia.Utilites
{
    /// <summary>
    /// Miscellaneous extensions to System.Math, and other math-related utility functions.
    /// </summary>
    public static class MathUtil
    {
        /// <summary>
        /// Clamps value into [min, max]; for example Between(0, 10, 15) returns 10 and Between(0,
        /// 10, -3) returns 0.
        /// </summary>
        public static int Between(int min, int max, int value)
        {
            if (value < min) return min;
            if (value > max) return max;
            return value;
        }

        public static double Between(double min, double max, double value)
        {
            if (value < min) return min;
            if (value > max) return max;
            return value;
        }

        public static bool IsBetween(double value, double min, double max)
        {
            return value >= min && value <= max;
        }

        public static bool IsBetween(DateTime value, DateTime min, DateTime max)
        {
            // A max equal to NullValue.DateTime (DateTime.MinValue) means no upper bound, so any
            // value at or after min passes; the lower bound is always enforced.
            return min <= value && (max >= value || max == NullValue.DateTime);
        }

        public static bool IsEffectivelyZero(double value)
        {
            // Both bounds are inclusive, so exactly ±1e-18 still counts as zero.
            return IsBetween(value, -1e-18, 1e-18);
        }

        public static DateTime Max(DateTime val1, DateTime val2)
        {
            return val1 > val2 ? val1 : val2;
        }

        public static TimeSpan Max(TimeSpan val1, TimeSpan val2)
        {
            return val1 > val2 ? val1 : val2;
        }

        public static DateTime Min(DateTime val1, DateTime val2)
        {
            return val1 < val2 ? val1 : val2;
        }

        public static TimeSpan Min(TimeSpan val1, TimeSpan val2)
        {
            return val1 < val2 ? val1 : val2;
        }

        /// <summary>
        /// Shared, unseeded generator used by every non-password random helper below.
        /// </summary>
        private static readonly Random _random = new Random();
        /// <summary>
        /// Cryptographic generator, used only through SecureRandom.
        /// </summary>
        private static readonly RandomNumberGenerator _secureRandom = RandomNumberGenerator.Create();
        /// <summary>
        /// Its 13-character length is the digit limit checked in FromBase36 and the buffer size in
        /// ToBase36 and ToBase62.
        /// </summary>
        public static readonly string MaxBase36 = "3W5E11264SGSF";
        public static readonly string MinBase36 = "0";

        /// <summary>
        /// Character pools for RandomTokenLetters, RandomTokenNumbers and RandomPassword.
        /// </summary>
        public static readonly string TokenLetters = "ABCDEFGHJKLMNPRSTWXYZ";
        public static readonly string TokenNumbers = "23456789";

        public static int Random()
        {
            return _random.Next();
        }

        public static int Random(int minValue, int maxValue)
        {
            // As with System.Random.Next, maxValue is exclusive.
            return _random.Next(minValue, maxValue);
        }

        public static double Random(double minValue, double maxValue)
        {
            // Both bounds are truncated to int, then a fraction in [0, 1) is added; for example
            // (2.7, 5.9) picks 2, 3 or 4 and returns a value from 2.0 up to just under 5.0.
            return _random.Next((int)minValue, (int)maxValue) + _random.NextDouble();
        }

        public static TimeSpan Random(TimeSpan minValue, TimeSpan maxValue)
        {
            // Bounds are truncated to whole milliseconds and the upper one is exclusive.
            return TimeSpan.FromMilliseconds(_random.Next((int)minValue.TotalMilliseconds, (int)maxValue.TotalMilliseconds));
        }

        public static int Random(int maxValue)
        {
            return _random.Next(maxValue);
        }

        public static double RandomDouble()
        {
            return _random.NextDouble();
        }

        public static void RandomBytes(byte[] buffer)
        {
            _random.NextBytes(buffer);
        }

        public static string RandomLetters()
        {
            // Length is 0 to 100 inclusive, since the min/max overload adds one to maxLenth.
            return RandomLetters(0, 100);
        }

        public static string RandomLetters(int length)
        {
            if (length < 0)
                throw new ArgumentException("length cannot be negative (" + length + ").", nameof(length));

            var buffer = new char[length];

            for (var i = 0; i < length; i++)
            {
                // Upper bound 91 is exclusive, so codes 65 through 90 are drawn.
                buffer[i] = (char)_random.Next(65, 91);  // A-Z
            }

            return new string(buffer);
        }

        public static string RandomLetters(int minLength, int maxLenth)
        {
            // Adding one makes maxLenth inclusive, so (3, 5) yields a length of 3, 4 or 5.
            return RandomLetters(_random.Next(minLength, maxLenth + 1));
        }

        public static string RandomLetters(int minLength, int maxLenth, bool orNull)
        {
            // Returns null about 30% of the time when orNull is true; otherwise behaves like the
            // two-argument overload.
            return orNull && _random.NextDouble() < 0.3
                ? null
                : RandomLetters(minLength, maxLenth);
        }

        public static string RandomString()
        {
            return RandomString(0, 100);
        }

        public static string RandomString(int length)
        {
            if (length < 0)
                throw new ArgumentException("length cannot be negative (" + length + ").", nameof(length));

            var buffer = new char[length];

            for (var i = 0; i < length; i++)
            {
                // Draws codes 32 through 127, so the result can contain the DEL character as well
                // as printable ASCII.
                buffer[i] = (char)_random.Next(32, 128);  // ASCII
            }

            return new string(buffer);
        }

        public static string RandomString(int minLength, int maxLenth)
        {
            return RandomString(_random.Next(minLength, maxLenth + 1));
        }

        public static string RandomString(int minLength, int maxLenth, bool orNull)
        {
            return orNull && _random.NextDouble() < 0.3
                ? null
                : RandomString(minLength, maxLenth);
        }

        public static string RandomString(string values, int length)
        {
            // An empty pool is rejected too, since indexing it would fail.
            if (string.IsNullOrEmpty(values))
                throw new ArgumentNullException(nameof(values));
            if (length < 0)
                throw new ArgumentException("length cannot be negative (" + length + ").", nameof(length));

            var buffer = new char[length];

            for (var i = 0; i < length; i++)
            {
                buffer[i] = values[_random.Next(values.Length)];
            }

            return new string(buffer);
        }

        public static string RandomTokenLetters(int length)
        {
            return RandomString(TokenLetters, length);
        }

        public static string RandomTokenNumbers(int length)
        {
            return RandomString(TokenNumbers, length);
        }

        public static string RandomPassword(int length)
        {
            // At least three characters are needed: one special, one digit and one letter.
            if (length < 3)
                throw new ArgumentException("length cannot be less than three, it was " + length + ".", nameof(length));

            string special = SecureRandomString("!@#$%&", 1);
            string numbers = SecureRandomString(TokenNumbers, 1);
            // Letters make up length - 2 characters, so with the two inserts below the result has
            // exactly length characters; for length 8, 6 letters become 7 and then 8.
            string basic = SecureRandomString(TokenLetters + TokenLetters.ToLowerInvariant(), length - 2);

            // Length + 1 positions allow insertion at the start, anywhere inside or at the end.
            string withSpecial = basic.Insert(SecureRandom(basic.Length + 1), special);
            return withSpecial.Insert(SecureRandom(withSpecial.Length + 1), numbers);
        }

        private static int SecureRandom(int maxValue)
        {
            var bytes = new byte[4];
            _secureRandom.GetBytes(bytes);
            // Reads four random bytes as a uint and reduces it modulo maxValue, giving 0 to
            // maxValue - 1; a maxValue of 0 throws DivideByZeroException.
            return (int)(BitConverter.ToUInt32(bytes, 0) % (uint)maxValue);
        }

        private static string SecureRandomString(string values, int length)
        {
            // Does no argument checks; its callers pass non-empty pools and lengths of at least
            // one.
            var buffer = new char[length];

            for (var i = 0; i < length; i++)
            {
                buffer[i] = values[SecureRandom(values.Length)];
            }

            return new string(buffer);
        }

        /// <summary>
        /// Parses a Base36 value into a ulong.
        /// </summary>
        /// <param name="base36">The Base36 value.</param>
        /// <returns>The ulong.</returns>
        /// <exception cref="InvalidCastException" />
        /// <exception cref="ArgumentOutOfRangeException" />
        /// <exception cref="ArgumentNullException"/>
        public static ulong FromBase36(string base36)
        {
            if (String.IsNullOrEmpty(base36))
                throw new ArgumentNullException(nameof(base36));

            // Only the digit count is checked here. A value with as many digits as MaxBase36 but
            // larger than it overflows in the checked sum below and is rejected.
            if (base36.Length > MaxBase36.Length)
                throw new ArgumentOutOfRangeException($"The maximum Base36 value is {MaxBase36}.  {base36} has too many digits.");

            try {
                ulong result = 0;
                for (int i = 0; i < base36.Length; i++) {
                    // Walks from the rightmost digit, so i is the place power; "2S" gives 28 *
                    // 36^0 + 2 * 36^1 = 100.
                    char digit = base36[base36.Length - (i + 1)];

                    // convert the digit to its value
                    int value;
                    // Digits are case-insensitive: 'a'..'z' map to 10..35 just as 'A'..'Z' do.
                    if (digit >= '0' && digit <= '9') // '0' through '9'
                        value = digit - '0';
                    else if (digit >= 'A' && digit <= 'Z') // 'A' through 'Z'
                        value = digit - 'A' + 10;
                    else if (digit >= 'a' && digit <= 'z') // 'a' through 'z'
                        value = digit - 'a' + 10;
                    else
                        throw new InvalidCastException($"Can not convert {base36} to ulong since {digit} is not a valid Base36 digit.");

                    // checked applies to both the multiply and the add, so overflow throws
                    // OverflowException instead of wrapping.
                    result = checked(result + (ulong)Math.Pow(36, i) * (ulong)value);
                }

                return result;
            }
            catch (Exception ex) {
                // Every failure inside the loop, including the invalid-digit InvalidCastException,
                // is rethrown as InvalidCastException with the original as the inner exception.
                throw new InvalidCastException($"Can not convert {base36} to ulong.", ex);
            }
        }

        /// <summary>
        /// Converts a number to a Base36 value.
        /// </summary>
        /// <param name="number">The number to convert.</param>
        /// <returns>The Base36 value.</returns>
        /// <exception cref="ArgumentOutOfRangeException" />
        public static string ToBase36(int number)
        {
            if (number < 0)
                throw new ArgumentOutOfRangeException(nameof(number), number, "ToBase36 only supports positive values.");

            // Zero and positive values are widened to ulong and encoded by the overload below.
            return ToBase36(Convert.ToUInt64(number));
        }

        /// <summary>
        /// Converts a number to a Base36 value.
        /// </summary>
        /// <param name="number">The number to convert.</param>
        /// <returns>The Base36 value.</returns>
        /// <exception cref="ArgumentOutOfRangeException" />
        public static string ToBase36(ulong number)
        {
            // Special condition:  0 is special
            if (number == 0)
                return "0";

            // Allocate enough memory to store the largest unsigned integer
            string[] array = new string[MaxBase36.Length];

            int i = 0;
            do {
                // convert the digit to a string
                ulong digit = number % 36;
                // Digits come out least significant first; 100 gives 28 ('S') then 2, reversed to
                // "2S".
                number /= 36;
                string c;
                if (digit > 9) {
                    var ch = (char)('A' + (digit - 10));
                    c = ch.ToString();
                }
                else if (digit == 0) {
                    // A zero digit is written only while higher digits remain, as in 36 -> "10".
                    c = number != 0 ? "0" : String.Empty;
                }
                else {
                    c = digit.ToString();
                }
                array[i++] = c;
            } while (number != 0);

            // Only the first i slots were filled, so reversal and join are limited to them.
            Array.Reverse(array, 0, i);
            return String.Join(String.Empty, array, 0, i);
        }

        /// <summary>
        /// Converts a number to a Base62 value.
        /// </summary>
        /// <param name="number">The number to convert.</param>
        /// <returns>The Base62 value.</returns>
        public static string ToBase62(ulong number)
        {
            // Special condition:  0 is special
            if (number == 0)
                return "0";

            // Allocate enough memory to store the largest unsigned integer
            string[] array = new string[MaxBase36.Length];

            int i = 0;
            do {
                // convert the digit to a string
                ulong digit = number % 62;
                number /= 62;
                string c;
                // Digits 36 to 61 map to 'a'..'z', 10 to 35 to 'A'..'Z' and 0 to 9 to themselves;
                // 62 becomes "10".
                if (digit > 35) {
                    var ch = (char)('a' + (digit - 36));
                    c = ch.ToString();
                }
                else if (digit > 9) {
                    var ch = (char)('A' + (digit - 10));
                    c = ch.ToString();
                }
                else if (digit == 0) {
                    c = number != 0 ? "0" : String.Empty;
                }
                else {
                    c = digit.ToString();
                }
                array[i++] = c;
            } while (number != 0);

            Array.Reverse(array, 0, i);
            return String.Join(String.Empty, array, 0, i);
        }

        public static double CalculateStdDev(System.Collections.Generic.IEnumerable<double> values)
        {
            double ret = 0;
            // An IList input is used directly, while other sequences are materialized once so
            // Average, Sum and Count do not enumerate them repeatedly.
            var valuesList = values as System.Collections.Generic.IList<double> ?? values.ToList();
            if (valuesList.Count > 0) {
                double avg = valuesList.Average();
                // Divides by Count - 1 (sample deviation); {2, 4} gives average 3, squared
                // deviations summing to 2, and sqrt(2 / 1) ≈ 1.414, while a single value gives 0 /
                // 0, which is NaN.
                ret = Math.Sqrt(valuesList.Sum(d => Math.Pow(d - avg, 2))/ (valuesList.Count - 1));
            }
            //Return the Standard Deviation
            return ret;
        }


        /// <summary>
        /// Converts bytes to megabytes.
        /// </summary>
        /// <param name="bytes">The number of bytes.</param>
        /// <returns>The equivilant number of megabytes.</returns>
        public static int BytesToMegabytes(double bytes)
        {
            // Uses 1024 * 1024 bytes per megabyte, and Convert.ToInt32 rounds to nearest with ties
            // to even, so 1.5 MB becomes 2 and 2.5 MB also becomes 2.
            return Convert.ToInt32(bytes / 1024 / 1024);
        }

        /// <summary>
        /// Converts bytes to megabytes.
        /// </summary>
        /// <param name="file">The file to check the size of.</param>
        /// <returns>The equivilant number of megabytes.</returns>
        public static int BytesToMegabytes(FileInfo file)
        {
            // A null file reports 0 MB instead of throwing.
            if (file == null)
                return 0;

            return BytesToMegabytes(file.Length);
        }
    }
}
