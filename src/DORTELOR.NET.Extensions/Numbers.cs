using System;
using System.Globalization;
using System.Numerics;

namespace DORTELOR.NET.Utils
{
    public static class Numbers
    {
        public static BigInteger HexToDec(string hex)
        {
            return BigInteger.Parse(hex, NumberStyles.AllowHexSpecifier);
        }

        /// <summary>
        /// Converts the specified string, which encodes a number in base 16 (hexadecimal), to an equivalent number using integer arithmetic.
        /// </summary>
        /// <param name="hex">A string that contains bytes to be converted.</param>
        /// <returns><c>true</c> if the s parameter was converted successfully; <c>false</c> otherwise.</returns>
        public static bool TryHexToDec(string hex, out BigInteger result)
        {
            if (BigInteger.TryParse(hex, NumberStyles.AllowHexSpecifier, CultureInfo.CurrentCulture, out result))
            {
                return true;
            }

            result = BigInteger.Zero;
            return false;
        }

        /// <summary>
        /// Converts a hexadecimal string representing a certificate serial number to a BigInteger value, following the DER prefix rules.
        /// </summary>
        /// <param name="certSnHex">A string that contains the bytes to be converted.</param>
        /// <returns>A BigInteger value corresponding to the number to be converted.</returns>
        /// <exception cref="System.ArgumentNullException">certSnHex</exception>
        public static BigInteger ParseCertSnFromHexString(string certSnHex)
        {
            if (string.IsNullOrWhiteSpace(certSnHex))
            {
                throw new ArgumentNullException(nameof(certSnHex));
            }

            return BigInteger.Parse($"0{certSnHex}", NumberStyles.AllowHexSpecifier, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Converts a hexadecimal string representing a certificate serial number to a BigInteger value, following the DER prefix rules.
        /// </summary>
        /// <param name="certSnHex">A string that contains the bytes to be converted.</param>
        /// <param name="result">A BigInteger value corresponding to the number to be converted.</param>
        /// <returns><c>true</c> if the certSnHex parameter was converted successfully; <c>false</c> otherwise.</returns>
        public static bool TryParseCertSnFromHexString(string certSnHex, out BigInteger result)
        {
            result = BigInteger.Zero;
            if (string.IsNullOrWhiteSpace(certSnHex))
            {
                return false;
            }
            return BigInteger.TryParse($"0{certSnHex}", NumberStyles.AllowHexSpecifier, CultureInfo.CurrentCulture, out result);
        }
    }
}
