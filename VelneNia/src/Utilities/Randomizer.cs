using System;
using System.Text;

namespace VelneNia.Utilities
{
    /// <summary>
    /// Class that generates random strings from sets of characters.
    /// </summary>
    internal static class Randomizer
    {
        #region Static attributes

        /// <summary>
        /// Random number generator.
        /// </summary>
        private static readonly Random _random = new Random();

        /// <summary>
        /// Alpha caracters.
        /// </summary>
        private static readonly string _alpha = "abcdefghijklmnopqrstuvxyzwABCDEFGHIJKLMNOPQRSTUVXYZW";

        /// <summary>
        /// Numeric caracters.
        /// </summary>
        private static readonly string _numeric = "1234567890";

        /// <summary>
        /// Alphanumeric caracters.
        /// </summary>
        private static readonly string _alphanumeric = "1234567890" + _alpha;

        #endregion
        #region Static methods

        /// <summary>
        /// A single shared Random instance is used without a lock. The output is not cryptographic,
        /// so it should not be used for secrets.
        /// </summary>
        private static string GenerateRandomString(string stringSource, int stringLength)
        {
            StringBuilder randomString = new StringBuilder();

            for (int i = 0; i < stringLength; ++i)
            {
                // Random.Next has an exclusive upper bound, so every index is in range. An empty
                // source would throw when the length is positive, and a length of zero or less
                // returns an empty string.
                randomString.Append(stringSource[_random.Next(0, stringSource.Length)]);
            }

            return randomString.ToString();
        }

        /// <summary>
        /// Generates a random string of a specified length.
        /// </summary>
        /// <param name="stringLength">Length of the random string.</param>
        /// <returns>A string with random characters.</returns>
        public static string GenerateRandomAlpha(int stringLength)
        {
            return GenerateRandomString(_alpha, stringLength);
        }

        /// <summary>
        /// Generates a random string of a specified length
        /// with only numeric caracters.
        /// </summary>
        /// <param name="stringLength">Length of the random string.</param>
        /// <returns>A string with random numeric.</returns>
        public static string GenerateRandomNumeric(int stringLength)
        {
            return GenerateRandomString(_numeric, stringLength);
        }

        /// <summary>
        /// Generates a random string of a specified length
        /// with alphanumeric caracters.
        /// </summary>
        /// <param name="stringLength">Length of the random string.</param>
        /// <returns>A string with random alphanumeric.</returns>
        public static string GenerateRandomAlphanumeric(int stringLength)
        {
            // The source has 62 characters, 10 digits and 52 letters, so each position has 62
            // possible values.
            return GenerateRandomString(_alphanumeric, stringLength);
        }
        #endregion
    }
}
