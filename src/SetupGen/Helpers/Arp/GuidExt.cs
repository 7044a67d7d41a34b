namespace torneTec.SetupGen.Helpers.Arp
{
    using System;

    /// <summary>
    /// Static interface for extension
    /// </summary>
    public static class GuidExt
    {
        /// <summary>
        /// Format Guid
        /// </summary>
        /// <param name="guid">Guid to be formatted</param>
        /// <returns>Formatted guid string</returns>
        public static string FormatGuid(this Guid guid)
        {
            // Format "B" gives the 38-character form with braces and hyphens, and ToUpper makes
            // the hex digits upper case.
            return guid.ToString("B").ToUpper();
        }
    }
}
