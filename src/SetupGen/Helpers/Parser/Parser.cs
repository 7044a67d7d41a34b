using System;
using System.Text;
using torneTec.SetupGen.Logging;

namespace torneTec.SetupGen.Helpers.Parser
{
    /// <summary>
    /// Helper for parsing and handle strings
    /// this all is normally not to be used by user code
    /// torneTec Properties are on e.g. parsed searching for properties
    /// </summary>
    public static class Parser
    {
        /// <summary>
        /// Gets the property from string.
        /// This needed solving existing torneTec packages from being written with the Windows-Installer
        /// the 'brothers and sisters' of thi Helpers lib
        /// </summary>
        /// <param name="requestedProperty">The RequestedProperty.</param>
        /// <param name="strToParse">The STR To Parse.</param>
        /// <returns></returns>
        public static string GetPropertyFromString(string requestedProperty, string strToParse)
        {
            string rtnValue = string.Empty;

            try
            {
                // A null or empty property name or input string yields an empty string.
                if (!string.IsNullOrEmpty(requestedProperty) && !string.IsNullOrEmpty(strToParse))
                {
                    //cut leading and trailing white space
                    strToParse = strToParse.Trim();

                    const string SEPARATOR = "=";
                    const string NEXT_VALUE_INDICATOR = "\"";

                    //since standard format of properties is: PROPNAME="PROPVALUE" ... it should be easier to find and retrieve
                    string propertyWithSeparator = requestedProperty + SEPARATOR;

                    // string to parse too short to hold the requested property
                    if (0 <= propertyWithSeparator.Length.CompareTo(strToParse.Length))
                    {
                        // Equal lengths also return here: "A=" alone has no value character to
                        // read.
                        return string.Empty;
                    }

                    // requested property not found
                    int indexOfProperty = strToParse.IndexOf(propertyWithSeparator, StringComparison.Ordinal);
                    // Matching is ordinal and case-sensitive, and only the first occurrence is
                    // examined.
                    if (indexOfProperty < 0)
                    {
                        return string.Empty;
                    }

                    // found requested property
                    // check if there is space in found string in front of found property (otherwise string was used as part of another property
                    // e.g. PROP1="True" and PROP1_ConfirmedOnVersion="9.2"
                    // if no space in front found -> property is not found
                    if (indexOfProperty > 0)
                    {
                        // Only a single space counts as a delimiter before the name, so "XPROP1="
                        // does not match "PROP1". A tab does not count as a delimiter.
                        string charInFront = strToParse.Substring(indexOfProperty - 1, 1);
                        if (!charInFront.Equals(" "))
                        {
                            return string.Empty;
                        }
                    }
                    indexOfProperty += propertyWithSeparator.Length;
                    
                    // If the name and "=" end the string, Substring throws and the catch returns
                    // an empty string.
                    string charAfterProp = strToParse.Substring(indexOfProperty, 1);


                    // check if property is quotet by '"'
                    // remove start and et indicator
                    if (charAfterProp.Equals("\""))
                    {
                        // Skips the opening quote. Without a closing quote, endIndex is -1,
                        // Substring throws, and the result is empty.
                        int startIndex = indexOfProperty + NEXT_VALUE_INDICATOR.Length;
                        // end '"'
                        int endIndex = strToParse.IndexOf(NEXT_VALUE_INDICATOR, startIndex, StringComparison.Ordinal);
                        rtnValue = strToParse.Substring(startIndex, endIndex - startIndex);
                    }
                    else
                    {
                        int start = indexOfProperty;
                        string blank = " ";
                        // An unquoted value ends at the next space: "A=1 B=2" gives "1" for A.
                        int end = strToParse.IndexOf(blank, start + 1, StringComparison.Ordinal);

                        // if no blank in end use the last index
                        if (end < 0)
                        {
                            end = strToParse.Length;
                        }

                        rtnValue = strToParse.Substring(start, end - start);
                    }
                    char[] charsToTrim = { '"' };
                    // Whitespace is trimmed first so that quotes next to it can also be stripped.
                    rtnValue = rtnValue.Trim();
                    rtnValue = rtnValue.Trim(charsToTrim);
                    Logger.Instance.LogTraceMessage("Property with name \"{0}\" found - Value is: \"{1}\"",requestedProperty,rtnValue);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.LogErrorMessage("Failed to get Property from string");
                Logger.Instance.LogErrorMessage("{0}", ex.Message);
                return string.Empty;
            }
            return rtnValue;
        }

        /// <summary>
        /// Escapes the save string.
        /// This is simalier to XML escape strings
        /// Needed for easier setup generator self development usage
        /// </summary>
        /// <param name="str">The STR.</param>
        /// <returns></returns>
        public static string EscapeSaveString(string str)
        {
            // A null input gives an empty builder, so null returns an empty string.
            StringBuilder escapedSaveString = new StringBuilder(str);

            if (!string.IsNullOrEmpty(str))
            {
                // "&" must be escaped first; otherwise the "&" of the entities added below would
                // be escaped again.
                escapedSaveString = escapedSaveString.Replace("&", "&amp;");
                escapedSaveString = escapedSaveString.Replace("<", "&lt;");
                escapedSaveString = escapedSaveString.Replace(">", "&gt;");
                escapedSaveString = escapedSaveString.Replace(",", "&#45;");
                escapedSaveString = escapedSaveString.Replace("\r", "&#0d;"); ;
                escapedSaveString = escapedSaveString.Replace("\n", "&#0a;"); ;
            }

            return escapedSaveString.ToString();
        }

        /// <summary>
        /// Unescapes the save string.
        /// </summary>
        /// <param name="str">The STR.</param>
        /// <returns></returns>
        public static string UnescapeSaveString(string str)
        {
            StringBuilder unEscapedSaveString = new StringBuilder(str);

            if (!string.IsNullOrEmpty(str))
            {
                // Undone in reverse order, with "&amp;" last, so "&amp;lt;" becomes "&lt;" and not
                // "<". Each token must stay identical to the one in EscapeSaveString.
                unEscapedSaveString = unEscapedSaveString.Replace("&#0a;", "\n");
                unEscapedSaveString = unEscapedSaveString.Replace("&#0d;", "\r");
                unEscapedSaveString = unEscapedSaveString.Replace("&#45;", ",");
                unEscapedSaveString = unEscapedSaveString.Replace("&gt;", ">");
                unEscapedSaveString = unEscapedSaveString.Replace("&lt;", "<");
                unEscapedSaveString = unEscapedSaveString.Replace("&amp;", "&");

            }

            return unEscapedSaveString.ToString();
        }

        /// <summary>
        /// Appends a save string.
        /// </summary>
        /// <param name="save">The save.</param>
        /// <param name="str">The STR.</param>
        /// <exception cref="System.ArgumentNullException">save must not be null.</exception>
        public static void AppendSaveString(ref StringBuilder save, string str)
        {
            if (null == save)
            {
                throw new ArgumentNullException("save", "save must not be null.");
            }

            //Problem: str was null and not the empty string when passing to EscapeSaveString, thus resulting in an error
            if (null == str)
            {
                str = string.Empty;
            }
            // Angle brackets inside str are escaped, so these delimiters mark exactly one value
            // each.
            save.Append("<");
            save.Append(EscapeSaveString(str));
            save.Append(">");
        }

        /// <summary>
        /// Appends with newline.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="newMessage">The new message.</param>
        public static void AppendWithNewline(ref string message, string newMessage)
        {
            // message must not be null. "a" plus "b" gives "a" + NewLine + "b", and an empty
            // newMessage leaves message unchanged.
            if (message.Length == 0)
            {
                message = newMessage;
            }
            else if (newMessage.Length != 0)
            {
                string str = message.Insert(message.Length, Environment.NewLine);
                message = str.Insert(str.Length, newMessage);
            }
        }

        /// <summary>
        /// Converts to unicode byte array.
        /// </summary>
        /// <param name="characters">The characters.</param>
        /// <returns></returns>
        public static byte[] ToUnicodeByteArray(string characters)
        {
            // GetBytes writes no byte order mark. Invalid surrogates throw instead of being
            // replaced.
            UnicodeEncoding encoding = new UnicodeEncoding(bigEndian:false, byteOrderMark:true, throwOnInvalidBytes:true);
            int count = encoding.GetByteCount(characters);
            byte[] rtnValues = new byte[count];
            rtnValues = encoding.GetBytes(characters);
            return rtnValues;
        }

        /// <summary>
        /// Strings from unicode byte array.
        /// </summary>
        /// <param name="bytes">The bytes.</param>
        /// <param name="length">The length.</param>
        /// <returns></returns>
        public static string FromUnicodeByteArray(byte[] bytes, int length)
        {
            UnicodeEncoding encoding = new UnicodeEncoding(bigEndian:false, byteOrderMark:true, throwOnInvalidBytes:true);
            // length counts bytes, two per UTF-16 code unit, starting at index 0.
            string rtnValue = encoding.GetString(bytes, 0, length);
            return rtnValue;
        }
    }
}
