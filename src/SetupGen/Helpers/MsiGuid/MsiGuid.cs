using System;
using System.Text.RegularExpressions;

namespace torneTec.SetupGen.Helpers.MsiGuid
{
    /// <summary>
    /// Provides extensions around Guid processing, since they are needed for VS/MSI development.
    /// </summary>
    public static class MsiGuid
    {
        /// <summary>
        /// Defines a regular expression to detect GUIDs with loose format style.<br/>
        /// The format is {xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx} where x is a hexadecimal value.
        /// 
        /// <para>GUID = "^(\{){0,1}[0-9a-fA-F]{8}\-[0-9a-fA-F]{4}\-[0-9a-fA-F]{4}\-[0-9a-fA-F]{4}\-[0-9a-fA-F]{12}(\}){0,1}$"</para>
        /// 
        /// <para>^(\{){0,1} Start with optional { at the beginning</para>
        ///   
        /// <para>[0-9a-fA-F]{8}\- Check for 8 hexadecimal values and a minus sign</para> 
        /// 
        /// <para>[0-9a-fA-F]{4}\-[0-9a-fA-F]{4}\-[0-9a-fA-F]{4}\- Check for 3*4 hexadecimal values plus some minus signs</para>
        /// 
        /// <para>[0-9a-fA-F]{12} Check for another 12 hexadecimal values</para>
        /// 
        /// <para>(\}){0,1}$ Optional } at the end; ensure no more sequences are coming up.</para>
        /// 
        /// </summary>
        private static Regex isGuid = new Regex(@"^(\{){0,1}[0-9a-fA-F]{8}\-[0-9a-fA-F]{4}\-[0-9a-fA-F]{4}\-[0-9a-fA-F]{4}\-[0-9a-fA-F]{12}(\}){0,1}$", RegexOptions.Compiled);

        /// <summary>
        /// Validates if the candidate parameter is a valid GUID string and returns the corresponding
        /// data as GUID.
        /// </summary>
        /// <param name="candidate">The string to verify.</param>
        /// <param name="output">The returned Guid value.</param>
        /// <returns>Returns true, if the candidate value is a Guid, false otherwise.</returns>
        public static bool IsGuid(string candidate, out Guid output)
        {
            // Returns false with Guid.Empty for null or non-matching input.
            bool isValid = false;
            output = Guid.Empty;

            if (null != candidate)
            {
                // Each brace is optional on its own, so "{…" without a closing brace also matches
                // and is then parsed by the Guid constructor.
                if (isGuid.IsMatch(candidate))
                {
                    output = new Guid(candidate);
                    isValid = true;
                }
            }
            return isValid;
        }

        /// <summary>
        /// Generates the compressed guid.
        /// </summary>
        /// <param name="guid">The GUID from which to generate the compressed GUID.</param>
        /// <returns>The compressed GUID.</returns>
        public static string GetCompressedGUID(string guid)
        {
            // The input must contain at least 32 characters after the braces and hyphens are
            // removed. Otherwise Substring throws ArgumentOutOfRangeException, and a null input
            // throws NullReferenceException.
            string compressedGUID = guid;
            string result = string.Empty;

            // Idea ported from http://stackoverflow.com/questions/2635078/ios-guid-to-compressed-guid

            // Remove the brackets first
            compressedGUID = compressedGUID.Replace("{", "");
            compressedGUID = compressedGUID.Replace("}", "");
            compressedGUID = compressedGUID.Replace("-", "");

            // Compress the guid by reversing the characters of each group.
            result = ReverseString(compressedGUID.Substring(0, 8));
            // The first three groups are reversed whole, and the last 16 characters are reversed
            // in pairs. Example: 12345678-ABCD-EF01-2345-6789ABCDEF01 becomes
            // 87654321DCBA10FE32547698BADCFE10.
            result += ReverseString(compressedGUID.Substring(8, 4));
            result += ReverseString(compressedGUID.Substring(12, 4));
            result += ReverseString(compressedGUID.Substring(16, 2));
            result += ReverseString(compressedGUID.Substring(18, 2));
            result += ReverseString(compressedGUID.Substring(20, 2));
            result += ReverseString(compressedGUID.Substring(22, 2));
            result += ReverseString(compressedGUID.Substring(24, 2));
            result += ReverseString(compressedGUID.Substring(26, 2));
            result += ReverseString(compressedGUID.Substring(28, 2));
            result += ReverseString(compressedGUID.Substring(30, 2));

            return result;
        }

        /// <summary>
        /// Returns a reversed String:
        /// </summary>
        /// <param name="inputString">Original string.</param>
        /// <returns>Reversed String: 12345678 => 87654321</returns>
        private static string ReverseString(string inputString)
        {
            // Each character is prepended, so "ab" becomes "ba". An empty string returns empty.
            string retval = string.Empty;
            for (int i = 0; i < inputString.Length; i++)
            {
                retval = inputString.Substring(i, 1) + retval;
            }

            return retval;
        }
    }
}
