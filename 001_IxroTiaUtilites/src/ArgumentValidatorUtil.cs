/*
 * Guard helpers that throw ArgumentException naming the argument when a string is null or empty,
 * an int is zero or negative, or a reference is null. Each one returns without effect when its
 * check passes.
 */
using System;

namespace IxroTia.Utilites
{
    public static class ArgumentValidatorUtil
    {
        public static void NotEmptyOrNull(string argument, string argumentName)
        {
            if (string.IsNullOrEmpty(argument))
            {
                throw new ArgumentException(string.Format("Argument {0} cannot be null or empty", argumentName));
            }
        }

        public static void LargerThenZero(int argument, string argumentName)
        {
            if (argument <= 0)
            {
                throw new ArgumentException(string.Format("Argument {0} must be bigger then 0", argumentName));
            }
        }

        /// <summary>
        /// A null reference raises the base ArgumentException here, not ArgumentNullException, so
        /// the message text is the only thing that tells it apart from the other checks.
        /// </summary>
        public static void NotNull(object o, string argumentName)
        {
            if (o == null)
            {
                throw new ArgumentException(string.Format("Argument {0} cannot be null", argumentName));
            }
        }
    }
}
