using torneTec.SetupGen.Logging;
using torneTec.SetupGen.PackageDB;
using torneTec.SetupGen.Helpers.MsInstallerInterface;
using System;
using System.Text.RegularExpressions;

namespace torneTec.SetupGen.Helpers.MsiFileAccess
{
    /// <summary>
    /// Helper class that stores the information of the Msi table row "Feature" with an positive guid validation.
    /// </summary>
    public class MsiFeature
    {
        /// <summary>
        /// This enumeration lists all of the possible attribute values that can be associated with a feature
        /// in an installation package, as defined by the Windows Installer specification.
        /// </summary>
        [Flags]
        public enum MsiFeatureAttributes : short
        {
            /// <summary>
            /// msidbFeatureAttributesFavorLocal (0x00): the components of the feature are installed locally.
            /// </summary>
            msidbFeatureAttributesFavorLocal = 0,

            /// <summary>
            /// msidbFeatureAttributesFavorSource (0x01): the components of the feature are run from source.
            /// </summary>
            msidbFeatureAttributesFavorSource = 1 << 0,

            /// <summary>
            /// msidbFeatureAttributesFollowParent (0x02): the install state follows the parent feature.
            /// </summary>
            msidbFeatureAttributesFollowParent = 1 << 1,

            /// <summary>
            /// msidbFeatureAttributesFavorAdvertise (0x04): the feature is advertised by default.
            /// </summary>
            msidbFeatureAttributesFavorAdvertise = 1 << 2,

            /// <summary>
            /// msidbFeatureAttributesDisallowAdvertise (0x08): the feature may not be advertised.
            /// </summary>
            msidbFeatureAttributesDisallowAdvertise = 1 << 3,

            /// <summary>
            /// msidbFeatureAttributesUIDisallowAbsent (0x10): the user interface does not offer to make the feature absent.
            /// </summary>
            msidbFeatureAttributesUIDisallowAbsent = 1 << 4,

            /// <summary>
            /// msidbFeatureAttributesNoUnsupportedAdvertise (0x20)
            /// </summary>
            msidbFeatureAttributesNoUnsupportedAdvertise = 1 << 5,
            /// <summary>
            /// FavorLocal is 0, so it adds nothing to the OR; the combined mask is 0x3F, covering
            /// bits 0 to 5.
            /// </summary>
            AllmsidbFeatureAttributes = msidbFeatureAttributesFavorLocal
                    | msidbFeatureAttributesFavorSource
                    | msidbFeatureAttributesFollowParent
                    | msidbFeatureAttributesFavorAdvertise
                    | msidbFeatureAttributesDisallowAdvertise
                    | msidbFeatureAttributesUIDisallowAbsent
                    | msidbFeatureAttributesNoUnsupportedAdvertise
        }

        /// <summary>
        /// Id of the feature.
        /// Expacted to be in the form:  "_" followed by a guid-string (32 hex-digits without any delimiters), 4-digit-number
        /// </summary>
        public string FeatureID = string.Empty;
        /// <summary>
        /// Id of the feature's parent.
        /// </summary>
        public string Feature_Parent = string.Empty;
        /// <summary>
        /// Title of the feature.
        /// </summary>
        public string Title = string.Empty;
        /// <summary>
        /// Description of the feature.
        /// </summary>
        public string Description = string.Empty;
        /// <summary>
        /// Initial state of the feature in the GUI dialog.
        /// </summary>
        public int Display;
        /// <summary>
        /// Default setting of the feature.
        /// </summary>
        public int Level;
        /// <summary>
        /// Action directory of the feature.
        /// </summary>
        public string Directory_ = string.Empty;
        /// <summary>
        /// Bit vector of MsiFeature Attributes IDs with the settings of the features specifics - e.g. auto selection
        /// </summary>
        public MsiFeatureAttributes Attributes;


        /// <summary>
        /// Size of the feature.
        /// </summary>
        private long size;


        /// <summary>
        /// Gets or sets the size of the feature.
        /// The size should never be less then zero! A zero means the feature is "online".
        /// </summary>
        public long Size
        {
            get { return this.size; }
            set
            {
                // Negative sizes are clamped to 0 with a warning rather than rejected, so the
                // setter never throws and Size is never below zero.
                if (0 <= value)
                {
                    this.size = value;
                }
                else
                {
                    Logger.Instance.LogWarningMessage(
                        "Can't set size of feature \"{0}\" to a negative value ({1}). Using 0 instead.",
                        this.FeatureID,
                        value);
                    this.size = 0;
                }
            }
        }

        /// <summary>
        /// Convert the featureId to the corresponding guid.
        /// </summary>
        /// <param name="featureId">The featureId e.g. "_0123456789ABCDEF0123456789ABCDEF00xy"</param>
        /// <param name="featureGuid">The corresponding guid.</param>
        /// <returns>True, if successful.</returns>
        public static bool FeatureIdToGuid(string featureId, out Guid featureGuid)
        {
            try
            {
                // Expects "_" plus 32 hex digits plus exactly 4 digits, e.g.
                // "_0123456789ABCDEF0123456789ABCDEF1000" gives the Guid from the 32 hex digits.
                Match match = Regex.Match(featureId, MsiContainerConstants.FeatureIDToGuidRegex);
                if (match.Success)
                {
                    string guidString = match.Groups[1].ToString();
                    // Guid accepts the 32-digit form without hyphens, which is what group 1
                    // captures.
                    featureGuid = new Guid(guidString);
                    return true;
                }
                // A non-matching id is not an error: the out value is Guid.Empty and the result
                // false.
                featureGuid = Guid.Empty;
            }
            catch (Exception ex)
            {
                // A null featureId makes Regex.Match throw; it is logged and reported as false
                // instead of propagating.
                Logger.Instance.LogErrorMessage("Ignoring exception \"{0}\" while extracting Guid from featureId \"{1}\".", ex.Message, featureId);
                Logger.Instance.GetFullStackTrace(ex);
                featureGuid = Guid.Empty;
            }
            return false;
        }


    }       // end of class MsiFeature

}       // end of namespace torneTec.SetupGen.Helpers.MsiFileAccess
