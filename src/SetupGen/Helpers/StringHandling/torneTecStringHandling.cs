using System;
using System.Text;

namespace torneTec.SetupGen.Helpers.StringHandling
{
    /// <summary>
    /// class for misc string operations
    /// </summary>
    public static class torneTecStringHandling
    {
        /// <summary>
        /// Replaces the string ex.
        /// </summary>
        /// <param name="str">The STR.</param>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        /// <param name="comparison">The comparison.</param>
        /// <returns></returns>
        public static string ReplaceStringEx(string str, string oldValue, string newValue, StringComparison comparison)
        {
            StringBuilder result = new StringBuilder();

            int startingPos = 0;
            // The search resumes after the replaced text, so matches never overlap and newValue is
            // never rescanned. Replacing "aa" in "aaa" gives one replacement.
            for (int nextMatch = str.IndexOf(oldValue, comparison); nextMatch != -1; nextMatch = str.IndexOf(oldValue, nextMatch, comparison))
            {
                result.Append(str.Substring(startingPos, nextMatch - startingPos));
                result.Append(newValue);

                nextMatch = nextMatch + oldValue.Length;
                startingPos = nextMatch;
            }

            // Copies the tail after the last match. With no match at all, the result equals str.
            result.Append(str.Substring(startingPos));

            return result.ToString();
        }

        /// <summary>
        /// Normally not used torneTec entry point.
        /// </summary>
        /// <param name="stringToChange">The string to change.</param>
        /// <param name="separator">The separator.</param>
        /// <param name="trimLast">if set to <c>true</c> [trim last].</param>
        /// <returns>the changed string</returns>
        public static string AddSeparatorsToString(string stringToChange, string separator, bool trimLast = true)
        {
            string rtn = string.Empty;
            // A null or empty input returns an empty string, not the input.
            if (string.IsNullOrEmpty(stringToChange))
            {
                return rtn;
            }

            // A null or empty separator also returns an empty string rather than the unchanged
            // input.
            if (string.IsNullOrEmpty(separator))
            {
                return rtn;
            }

            int index = 0;
            foreach (char c in stringToChange)
            {
                // "abc" with "-" gives "a-b-c"; with trimLast false it gives "a-b-c-".
                if (trimLast && index == stringToChange.Length - 1)
                {
                    rtn += c.ToString();
                }
                else
                {
                    rtn += c.ToString() + @separator;
                }

                index++;
            }

            return rtn;
        }
    }
}
