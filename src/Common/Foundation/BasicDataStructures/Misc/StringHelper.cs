using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.BasicDataStructures.Misc
{
    /// <summary>
    /// Static class for string helper methods
    /// </summary>
    [ComVisible(false)]
    public static class StringHelper
    {
        /// <summary>
        /// Shortens a long string to a specified maximum length.
        /// If the string's end is removed, the optional substitute string 
        /// is inserted at the removal point; if the string is not changed this
        /// parameter is not used.
        /// </summary>
        public static string LimitLength(
                this string s,
                int maxStartLength,
                int maxEndLength = 0,
                string substitute = "...")
        {
            // Null passes through unchanged.
            if (s == null) return s;
            // The substitute counts toward the limit. Example: limits of 5 and 3 with "..." allow
            // 11 characters, and longer text becomes the first 5 characters, "...", then the last
            // 3.
            var maxLength = maxStartLength + maxEndLength + substitute.Length;
            if (s.Length <= maxLength) return s;
            // With the default end length of 0, only the start and the substitute remain.
            return s.Substring(0, maxStartLength)
                + substitute
                + s.Substring(s.Length - maxEndLength);
        }
    }
}
