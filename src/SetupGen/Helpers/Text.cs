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

        /// <summary>
        /// Gives the MSI feature id of a package guid, "_" + 32 hex digits + 4-digit number, e.g.
        /// "{bed944fe-b062-4370-8028-1029e9d5788c}" gives "_BED944FEB062437080281029E9D5788C1000".
        /// The inverse of MsiFeature.FeatureIdToGuid for the first feature of a guid (number 1000).
        /// </summary>
        public static string ConvertGuidToFeatureId(string guid)
        {
            return "_" + new Guid(guid).ToString("N").ToUpperInvariant() + "1000";
        }
    }
}
