// ReSharper disable once CheckNamespace
namespace torneTec.SetupGen.Helpers
{
    using System;
    using System.Text;
    using torneTec.SetupGen.Logging;

    /// <summary>
    /// Class for encapsulating a global version (<see cref="MajorVersion"/>.<see cref="MinorVersion"/>.<see cref="BuildNumber"/>.<see cref="RevisionNumber"/>)
    /// </summary>
    // ReSharper disable once InconsistentNaming
    public class MsiVersion : IEquatable<MsiVersion>, IComparable
    {
        /// <summary>
        /// String separator character for version numbers
        /// </summary>
        public const char VersionSeparatorChar = '.';

        /// <summary>
        /// Empty initialize
        /// </summary>
        public MsiVersion()
        {
            this.MajorVersion = 0;
            this.MinorVersion = 0;
            this.BuildNumber = 0;
            this.RevisionNumber = 0;

            this.InitialVersionString = ToString();
        }

        /// <summary>
        /// Initializing with a version string e.g. "5.0.0.42756"
        /// </summary>
        /// <param name="versionString">A version string</param>
        public MsiVersion(string versionString)
        {
            if (string.IsNullOrEmpty(versionString))
            {
                Logger.Instance.LogDebugMessage("versionString == null or empty. Setting version to \"0\".");

                versionString = "0";
            }

            Version version;
            // Both the fast path and the manual parse below record the input string.
            if (Version.TryParse(versionString, out version))
            {
                this.InitialVersionString = versionString;
                this.MajorVersion = version.Major;
                this.MinorVersion = version.Minor;
                this.BuildNumber = version.Build > 0 ? version.Build : 0;
                this.RevisionNumber = version.Revision > 0 ? version.Revision : 0;
            }
            else
            {
                Logger.Instance.LogTraceMessage("Creating new version number object from string \"{0}\".", versionString);

                this.InitialVersionString = versionString;

                var versionSeparatorArray = new char[] { VersionSeparatorChar };

                // Reached only when Version.TryParse fails, e.g. for a single number such as "5"
                // or a string with non-numeric parts.
                var subStrings = versionString.Trim().Split(versionSeparatorArray);
                // More than four parts is rejected because only four fields exist.
                if (4 < subStrings.Length)
                {
                    var msg = string.Format("Error parsing version string \"{0}\": too many '{1}'.", versionString, VersionSeparatorChar);
                    Logger.Instance.LogErrorMessage(msg);
                    throw new InvalidOperationException(msg);
                }

                for (var subStringIdx = 0; subStringIdx < subStrings.Length; subStringIdx++)
                {
                    int number;
                    try
                    {
                        number = int.Parse(subStrings[subStringIdx]);
                    }
                    catch (Exception ex)
                    {
                        // Only the major part must parse; a bad later part stops parsing and keeps
                        // earlier fields, so "3.x" yields 3.0.0.0.
                        if (0 == subStringIdx)
                        {
                            Logger.Instance.LogErrorMessage(
                                "Exception parsing version sub-string: \"{0}\". Exception: \"{1}\"",
                                subStrings[subStringIdx],
                                ex.Message);

                            Logger.Instance.LogErrorMessage(
                                "Stack trace: {0}",
                                Logger.Instance.GetFullStackTrace(ex));

                            throw new InvalidOperationException("Error parsing version sub-string: \"" + subStrings[subStringIdx] + "\".");
                        }
                        else
                        {
                            Logger.Instance.LogWarningMessage(
                                "Ignoring exception parsing version sub-string: \"{0}\". Exception: \"{1}\"",
                                subStrings[subStringIdx],
                                ex.Message);

                            Logger.Instance.LogWarningMessage(
                                "Stack trace: {0}",
                                Logger.Instance.GetFullStackTrace(ex));

                            // ignore exceptions like ...\Prerequisities\Device\Bus\Infineon\1.2
                            break;
                        }
                    }

                    // Negative parts are rejected here, while the int constructor accepts them
                    // unchecked.
                    if (0 > number)
                    {
                        Logger.Instance.LogErrorMessage("Version sub-string must not be less than zero: \"{0}\".", subStrings[subStringIdx]);
                        throw new InvalidOperationException("Version sub-string must not be less than zero: \"" + subStrings[subStringIdx] + "\".");
                    }

                    switch (subStringIdx)
                    {
                        case 0:
                            this.MajorVersion = number;
                            break;
                        case 1:
                            this.MinorVersion = number;
                            break;
                        case 2:
                            this.BuildNumber = number;
                            break;
                        case 3:
                            this.RevisionNumber = number;
                            break;
                        // Unreachable after the length check above limits the index to 0..3.
                        default:
                            Logger.Instance.LogErrorMessage("Unexpected switch value: {0}", subStringIdx);
                            // ReSharper disable once LocalizableElement
                            throw new InvalidOperationException(string.Format("Unexpected switch value: {0}", subStringIdx));
                    }
                }

                Logger.Instance.LogTraceMessage("Resulting version: {0}", ToString());
            }
        }

        /// <summary>
        /// Initializing with major, minor, build and revision numbers
        /// </summary>
        /// <param name="majorVersion">The major version number</param>
        /// <param name="minorVersion">The minor version number</param>
        /// <param name="buildNumber">The build number</param>
        /// <param name="revisionNumber">The revision number</param>
        public MsiVersion(int majorVersion, int minorVersion, int buildNumber, int revisionNumber)
        {
            this.MajorVersion = majorVersion;
            this.MinorVersion = minorVersion;
            this.BuildNumber = buildNumber;
            this.RevisionNumber = revisionNumber;

            this.InitialVersionString = ToString();
        }

        /// <summary>
        /// Gets or sets the initial version string
        /// </summary>
        public string InitialVersionString { get; set; }

        /// <summary>
        /// Gets or sets the revision number
        /// </summary>
        public int RevisionNumber { get; set; }

        /// <summary>
        /// Gets or sets the build number
        /// </summary>
        public int BuildNumber { get; set; }

        /// <summary>
        /// Gets or sets the minor version number
        /// </summary>
        public int MinorVersion { get; set; }

        /// <summary>
        /// Gets or sets the major version number
        /// </summary>
        public int MajorVersion { get; set; }

        /// <summary>
        /// An object comparison method
        /// </summary>
        /// <param name="left">First object to be compared</param>
        /// <param name="right">Second object to be compared</param>
        /// <returns>Status if object are equal</returns>
        public static int Compare(MsiVersion left, MsiVersion right)
        {
            // A null version sorts before any non-null one, and two nulls compare equal, so the
            // operators work with null operands.
            if ((object)left == null)
            {
                if ((object)right == null)
                {
                    return 0;
                }

                return -1;
            }

            if ((object)right == null)
            {
                return 1;
            }

            if (((left.MajorVersion > right.MajorVersion)
                || ((left.MajorVersion == right.MajorVersion)
                    && (left.MinorVersion > right.MinorVersion))
                || ((left.MajorVersion == right.MajorVersion)
                    && (left.MinorVersion == right.MinorVersion)
                    && (left.BuildNumber > right.BuildNumber))
                || ((left.MajorVersion == right.MajorVersion)
                    && (left.MinorVersion == right.MinorVersion)
                    && (left.BuildNumber == right.BuildNumber)
                    && (left.RevisionNumber > right.RevisionNumber))))
            {
                return 1;
            }

            if ((left.MajorVersion == right.MajorVersion)
                && (left.MinorVersion == right.MinorVersion)
                && (left.BuildNumber == right.BuildNumber)
                && (left.RevisionNumber == right.RevisionNumber))
            {
                return 0;
            }

            return -1;
        }

        /// <summary>
        /// Equal operator
        /// </summary>
        /// <param name="left">First object to be compared</param>
        /// <param name="right">Second object to be compared</param>
        /// <returns>Status if object are equal</returns>
        public static bool operator ==(MsiVersion left, MsiVersion right)
        {
            return (0 == MsiVersion.Compare(left, right));
        }

        /// <summary>
        /// Unequal operator
        /// </summary>
        /// <param name="left">First object to be compared</param>
        /// <param name="right">Second object to be compared</param>
        /// <returns>Status if object are unequal</returns>
        public static bool operator !=(MsiVersion left, MsiVersion right)
        {
            return (0 != MsiVersion.Compare(left, right));
        }

        /// <summary>
        /// Smaller operator
        /// </summary>
        /// <param name="left">First object to be compared</param>
        /// <param name="right">Second object to be compared</param>
        /// <returns>Status if first object is smaller than second object</returns>
        public static bool operator <(MsiVersion left, MsiVersion right)
        {
            return (0 > MsiVersion.Compare(left, right));
        }

        /// <summary>
        /// Greater operator
        /// </summary>
        /// <param name="left">First object to be compared</param>
        /// <param name="right">Second object to be compared</param>
        /// <returns>Status if first object is greater than second object</returns>
        public static bool operator >(MsiVersion left, MsiVersion right)
        {
            return (0 < MsiVersion.Compare(left, right));
        }

        /// <summary>
        /// Smaller or equal operator
        /// </summary>
        /// <param name="left">First object to be compared</param>
        /// <param name="right">Second object to be compared</param>
        /// <returns>Status if first object is smaller or equal than second object</returns>
        public static bool operator <=(MsiVersion left, MsiVersion right)
        {
            return (0 >= MsiVersion.Compare(left, right));
        }

        /// <summary>
        /// Greater or equal operator
        /// </summary>
        /// <param name="left">First object to be compared</param>
        /// <param name="right">Second object to be compared</param>
        /// <returns>Status if first object is greater or equal than second object</returns>
        public static bool operator >=(MsiVersion left, MsiVersion right)
        {
            return (0 <= MsiVersion.Compare(left, right));
        }

        /// <summary>
        /// Returns an string representation of the version
        /// </summary>
        /// <returns>The version string</returns>
        public new string ToString()
        {
            var retString = new StringBuilder(this.MajorVersion.ToString("D"));
            retString.Append(VersionSeparatorChar);
            retString.Append(this.MinorVersion.ToString("D"));
            retString.Append(VersionSeparatorChar);
            retString.Append(this.BuildNumber.ToString("D"));
            retString.Append(VersionSeparatorChar);
            retString.Append(this.RevisionNumber.ToString("D"));
            return retString.ToString();
        }

        /// <summary>
        /// Checks if an object is equal to the version
        /// </summary>
        /// <param name="obj">Object to check</param>
        /// <returns>Status if object is equal</returns>
        public override bool Equals(object obj)
        {
            // Unlike the typed overload, this throws for null or a foreign type instead of
            // returning false.
            if (!(obj is MsiVersion))
            {
                throw new ArgumentException(Resources.Error_ParameterObjectNotOfTypeMsiVersion, "obj");
            }

            var version = obj as MsiVersion;

            if ((this.MajorVersion == version.MajorVersion)
                && (this.MinorVersion == version.MinorVersion)
                && (this.BuildNumber == version.BuildNumber)
                && (this.RevisionNumber == version.RevisionNumber))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Required by the compiler if we override <see cref="Equals(object)"/>
        /// </summary>
        /// <returns>A hash code built from the version numbers</returns>
        public override int GetHashCode()
        {
            // Built from the same fields that Equals compares, so equal versions hash alike.
            unchecked
            {
                var hash = this.MajorVersion;
                hash = (hash * 397) ^ this.MinorVersion;
                hash = (hash * 397) ^ this.BuildNumber;
                return (hash * 397) ^ this.RevisionNumber;
            }
        }

        /// <summary>
        /// Checks if an object is equal to the version
        /// </summary>
        /// <param name="other">Object to check</param>
        /// <returns>Status if object is equal</returns>
        public bool Equals(MsiVersion other)
        {
            if ((object)this == (object)other)
            {
                return true;
            }

            if (null == other)
            {
                return false;
            }

            return this.MajorVersion == other.MajorVersion
                   && this.MinorVersion == other.MinorVersion
                   && this.RevisionNumber == other.RevisionNumber
                   && this.BuildNumber == other.BuildNumber;
        }

        /// <summary>
        /// Method to compare a version with another version
        /// </summary>
        /// <param name="obj">Version to compare</param>
        /// <returns>Status if version is greater, equal or smaller</returns>
        public int CompareTo(object obj)
        {
            // Null and non-version arguments throw rather than sorting first, unlike Compare.
            if (!(obj is MsiVersion))
            {
                throw new ArgumentException(Resources.Error_ParameterObjectNotOfTypeMsiVersion, "obj");
            }

            var other = (MsiVersion)obj;

            return MsiVersion.Compare(this, other);
        }
    }
}
