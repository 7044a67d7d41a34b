using System;

namespace torneTec.SetupGen.Helpers
{
    /// <summary>
    /// Text conversions of the setup.
    /// </summary>
    public static class Text
    {
        /// <summary>
        /// Completes a version string to four parts: "23.1" gives "23.1.0.0".
        /// </summary>
        public static string ShortVersionStringToFullVersionString(string version)
        {
            var parts = version.Trim().Split('.');
            string full = version.Trim();
            for (int i = parts.Length; i < 4; ++i)
            {
                full += ".0";
            }

            return full;
        }
    }
}
