using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using torneTec.SetupGen.Logging;

namespace torneTec.SetupGen.Helpers
{
    /// <summary>
    /// This static class is used for convenient generation of upgradeable GUIDs for instances of DS products,
    /// a.k.a. multiple product instances.
    /// </summary>
    public static class InstanceGuids
    {
        /// <summary>
        /// <para>The maximum number of instances that DS allows is 15, directly representable with one hexadecimal digit.</para>
        /// </summary>
        public const int MaxNumberOfInstances = 15;

        /// <summary>
        /// The characters that may be used in last digit of a product code for instances of DS products.
        /// </summary>
        public static readonly ReadOnlyCollection<char> InstanceChars = 
            new List<char>(new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F' }).AsReadOnly();

        /// <summary>
        /// Checks whether the last of the hex digits of the supplied Guid is zero.
        /// </summary>
        /// <param name="guid">The guid to check.</param>
        /// <returns><c>True</c> if the last digit is zero, <c>False</c> otherwise.</returns>
        public static bool CheckLastDigitForZero(Guid guid)
        {
            // ToString() gives the 36-character "D" form without braces, so the last character is
            // the final hex digit of the value.
            var guidString = guid.ToString().ToUpper();
            return '0' == guidString[guidString.Length - 1];
        }

        /// <summary>
        /// Checks whether the last of the hex digits of the supplied product code is zero.
        /// </summary>
        /// <param name="productCode">The product code described as a <see cref="String"/>.</param>
        /// <returns><c>True</c> if the supplied product code's last digit is zero, <c>False</c> otherwise.</returns>
        /// <exception cref="ArgumentException">If the <paramref name="productCode"/> is not a valid Guid.</exception>
        public static bool CheckLastDigitForZero(string productCode)
        {
            return '0' ==GetLastDigit(productCode);
        }

        /// <summary>
        /// Returns the last hex digit of the supplied <paramref name="guid"/>.
        /// </summary>
        /// <param name="guid">The <see cref="Guid"/> to get the last digit from.</param>
        /// <returns>The last hex digit of the supplied <paramref name="guid"/>.</returns>
        public static char GetLastDigit(Guid guid)
        {
            // Uppercasing makes the returned digit match the entries of InstanceChars, so a value
            // ending in 'a' comes back as 'A'.
            var guidString = guid.ToString().ToUpper();
            return guidString[guidString.Length - 1];
        }

        /// <summary>
        /// Returns the last hex digit of the supplied Product Code string <paramref name="productCode"/>.
        /// </summary>
        /// <param name="productCode">The product code described as a <see cref="String"/>.</param>
        /// <returns>The last hex digit of the supplied <paramref name="productCode"/>.</returns>
        /// <exception cref="ArgumentException">If the <paramref name="productCode"/> is not a valid Guid.</exception>
        public static char GetLastDigit(string productCode)
        {
            Guid guid;
            // Any parse failure, including a null string, is logged as fatal and rethrown as
            // ArgumentException, with the original exception kept as the inner exception.
            try
            {
                guid = new Guid(productCode);
            }
            catch(Exception ex)
            {
                Logger.Instance.LogFatalMessage("Supplied product code \"{0}\" is not a valid Guid. Exception: \"{1}\"", productCode, ex.Message);
                Logger.Instance.LogFatalMessage("Stack trace: {0}", Logger.Instance.GetFullStackTrace(ex));
                throw new ArgumentException(string.Format("Supplied product code \"{0}\" is not a valid Guid.", productCode), ex);
            }

            return GetLastDigit(guid);
        }

        /// <summary>
        /// Replaces the last hex digit in the supplied <paramref name="guid"/> with the supplied <paramref name="digit"/>,
        /// and returns the resulting Guid.
        /// </summary>
        /// <param name="guid">The base <see cref="Guid"/>.</param>
        /// <param name="digit">The last digit.</param>
        /// <returns>The new <see cref="Guid"/>.</returns>
        /// <exception cref="ArgumentException">If the <paramref name="guid"/> is <see cref="Guid.Empty"/>.</exception>
        /// <exception cref="ArgumentException">If the <paramref name="digit"/> is not between 0 and 15.</exception>
        public static Guid ReplaceLastDigit(Guid guid, char digit)
        {
            // Checked before the digit, so Guid.Empty throws even when the digit is also invalid.
            if (guid == Guid.Empty)
            {
                throw new ArgumentException("Empty GUID supplied.");
            }

            // InstanceChars holds only uppercase characters, so uppercasing first lets 'a' to 'f'
            // through; anything else, such as 'G', throws.
            digit = Char.ToUpper(digit);
            if (!InstanceChars.Contains(digit))
            {
                Logger.Instance.LogFatalMessage("Supplied char '{0}' is not a valid hex digit.", digit);
                throw new ArgumentException(string.Format("Supplied char '{0}' is not a valid hex digit.", digit));
            }

            var guidString = guid.ToString().ToUpper();
            // Keeps the first 35 characters of the "D" form and appends the digit, e.g.
            // "...-0000000000a1" with '5' becomes "...-0000000000A5".
            guidString = guidString.Substring(0, guidString.Length - 1) + digit.ToString();
            return new Guid(guidString);
        }

        /// <summary>
        /// Replaces the last hex digit in the <see cref="String"/> representation of the <see cref="Guid"/> with the supplied <paramref name="digit"/>,
        /// and returns the resulting product code.
        /// </summary>
        /// <param name="productCode">The base product code represented as a string.</param>
        /// <param name="digit">The last hex digit.</param>
        /// <returns>The new product code represented as a string.</returns>
        /// <exception cref="ArgumentException">If the <paramref name="digit"/> is not between 0 and 15.</exception>
        public static string ReplaceLastDigit(string productCode, char digit)
        {
            // Here the digit is validated before the product code is parsed, so an invalid digit
            // throws even when the code is also invalid.
            digit = Char.ToUpper(digit);
            if (!InstanceChars.Contains(digit))
            {
                Logger.Instance.LogFatalMessage("Supplied char '{0}' is not a valid hex digit.", digit);
                throw new ArgumentException(string.Format("Supplied char '{0}' is not a valid hex digit.", digit));
            }

            Guid guid;
            try
            {
                guid = new Guid(productCode);
            }
            catch (Exception ex)
            {
                Logger.Instance.LogFatalMessage("Supplied product code \"{0}\" is not a valid Guid. Exception: \"{1}\"", productCode, ex.Message);
                Logger.Instance.LogFatalMessage("Stack trace: {0}", Logger.Instance.GetFullStackTrace(ex));
                throw new ArgumentException(string.Format("Supplied product code \"{0}\" is not a valid Guid.", productCode), ex);
            }

            // Normalises to the uppercase braced "B" form of 38 characters, so every format the
            // Guid constructor accepts (with or without braces or dashes) gives the same output.
            productCode = guid.ToString("B").ToUpper();
            // Length - 2 drops the last hex digit together with the closing brace, which is put
            // back after the new digit: "{...-0000000000A1}" with 'c' gives "{...-0000000000AC}".
            productCode = productCode.Substring(0, productCode.Length - 2) + digit.ToString() + "}";
            return productCode;
        }

        /// <summary>
        /// Creates an array of <see cref="MaxNumberOfInstances"/> + 1 (16) upgradeable <see cref="Guid"/>s based
        /// on the supplied <see cref="Guid"/>.
        /// </summary>
        /// <param name="baseGuid">The base <see cref="Guid"/>.</param>
        /// <returns>An array containing <see cref="MaxNumberOfInstances"/> + 1 (16) <see cref="Guid"/>s.</returns>
        /// <remarks>All these Guid have their last hex digit replaced with an ascending number.</remarks>
        public static Guid[] CreateInstanceGuids(Guid baseGuid)
        {
            // Sixteen slots, one per hex digit; the loop below indexes them by position in
            // InstanceChars, so both must keep exactly 16 entries.
            var result = new Guid[MaxNumberOfInstances + 1];
            // Drops the last hex digit of the 36-character "D" form, so any two bases that differ
            // only in that digit produce the same array.
            var guidString = baseGuid.ToString().ToUpper().Substring(0, 35);
            for (int i = 0; i < InstanceChars.Count; i++)
            {
                // Element i ends in hex digit i: index 0 ends in '0', index 10 in 'A', index 15 in
                // 'F'.
                result[i] = new Guid(guidString + InstanceChars[i].ToString());
            }
            return result;
        }

        /// <summary>
        /// Creates an array of <see cref="MaxNumberOfInstances"/> + 1 (16) upgradeable <see cref="Guid"/>s based
        /// on the supplied <see cref="String"/> representing the product code.
        /// </summary>
        /// <param name="productCode">The base product code represented as a string.</param>
        /// <returns>An array of <see cref="MaxNumberOfInstances"/> + 1 (16) <see cref="Guid"/>s.</returns>
        /// <remarks>All these product codes have their last hex digit replaced with an ascending number.</remarks>
        /// <exception cref="ArgumentException">If the supplied <paramref name="productCode"/> is not a valid <see cref="Guid"/>.</exception>
        public static Guid[] CreateInstanceGuids(string productCode)
        {
            Guid baseGuid;
            try
            {
                baseGuid = new Guid(productCode);
            }
            catch (Exception ex)
            {
                Logger.Instance.LogFatalMessage("Supplied product code \"{0}\" is not a valid Guid. Exception: \"{1}\"", productCode, ex.Message);
                Logger.Instance.LogFatalMessage("Stack trace: {0}", Logger.Instance.GetFullStackTrace(ex));
                throw new ArgumentException(string.Format("Supplied product code \"{0}\" is not a valid Guid.", productCode), ex);
            }

            return CreateInstanceGuids(baseGuid);
        }

        /// <summary>
        /// Creates an array of <see cref="MaxNumberOfInstances"/> + 1 (16) upgradeable product code strings based
        /// on the supplied <see cref="Guid"/> representing the base product code.
        /// </summary>
        /// <param name="baseGuid">The base <see cref="Guid"/>.</param>
        /// <returns>An array of <see cref="MaxNumberOfInstances"/> + 1 (16) product codes represented as strings.</returns>
        /// <remarks>All these Guid codes have their last hex digit replaced with an ascending number.</remarks>
        public static string[] CreateInstanceProductCodes(Guid baseGuid)
        {
            var guids = CreateInstanceGuids(baseGuid);
            var resultArr = new string[guids.Length];

            for (int i = 0; i < guids.Length; i++)
            {
                // Each entry is the uppercase braced form, e.g. index 3 gives
                // "{...-XXXXXXXXXXX3}".
                resultArr[i] = guids[i].ToString("B").ToUpper();
            }

            return resultArr;
        }

        /// <summary>
        /// Creates an array of <see cref="MaxNumberOfInstances"/> + 1 (16) upgradeable product code <see cref="Guid"/>s based
        /// on the supplied <see cref="Guid"/> representing the base product code.
        /// </summary>
        /// <param name="baseGuid">The base <see cref="Guid"/>.</param>
        /// <returns>An array of <see cref="MaxNumberOfInstances"/> + 1 (16) product codes represented as <see cref="Guid"/>s.</returns>
        /// <remarks>All these Guid codes have their last hex digit replaced with an ascending number.</remarks>
        public static Guid[] CreateInstanceProductCodeGuids(Guid baseGuid)
        {
            var guids = CreateInstanceGuids(baseGuid);
            var resultArr = new Guid[guids.Length];

            for (int i = 0; i < guids.Length; i++)
            {
                resultArr[i] = new Guid(guids[i].ToString("B").ToUpper());
            }

            return resultArr;
        }

        /// <summary>
        /// Creates an array of <see cref="MaxNumberOfInstances"/> + 1 (16) upgradeable product code strings based 
        /// on the supplied <see cref="String"/> representing the base product code.
        /// </summary>
        /// <param name="productCode">The base product code represented as a string.</param>
        /// <returns>An array of <see cref="MaxNumberOfInstances"/> + 1 (16) product codes represented as strings.</returns>
        /// <remarks>All these product codes have their last hex digit replaced with an ascending number.</remarks>
        /// <exception cref="ArgumentException">If the supplied <paramref name="productCode"/> is not a valid <see cref="Guid"/>.</exception>
        public static string[] CreateInstanceProductCodes(string productCode)
        {
            Guid baseGuid;
            try
            {
                baseGuid = new Guid(productCode);
            }
            catch (Exception ex)
            {
                Logger.Instance.LogFatalMessage("Supplied product code \"{0}\" is not a valid Guid. Exception: \"{1}\"", productCode, ex.Message);
                Logger.Instance.LogFatalMessage("Stack trace: {0}", Logger.Instance.GetFullStackTrace(ex));
                throw new ArgumentException(string.Format("Supplied product code \"{0}\" is not a valid Guid.", productCode), ex);
            }

            return CreateInstanceProductCodes(baseGuid);
        } 
    }
}
