using System.IO;
using System.Xml;

namespace torneTec.SetupGen.Logging
{
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    public class LogApplication
    {
        /// <summary>
        /// Writes one Info line with the add-in versions stored as attributes on the root element
        /// of a package database XML file, or on its PackageDB element. Nothing is written if
        /// either attribute is missing or empty.
        /// </summary>
        public static void LogPackageDbCreationVersions(string filename, Logger logger)
        {
            FileInfo fi = new FileInfo(filename);
            if (!fi.Exists)
            {
                // A missing file is reported as LoggingException; a file that exists but is not
                // valid XML makes Load throw XmlException.
                throw new LoggingException(string.Format("The file {0} does not exist.", filename));
            }
            XmlDocument extDSDocument = new XmlDocument();
            extDSDocument.Load(filename);
            if (extDSDocument.DocumentElement == null)
            {
                return;
            }

            // PackageTree.SaveToArchive writes the versions on the PackageDB element inside the root.
            XmlElement versionsElement = extDSDocument.DocumentElement["PackageDB"] ?? extDSDocument.DocumentElement;
            XmlAttribute addAssemblyVersionAttribute = versionsElement.Attributes["AddinAssemblyVersion"];
            XmlAttribute addinFileVersionAttribute = versionsElement.Attributes["AddinFileVersion"];
            string assemblyVersion = string.Empty;
            string fileVersion = string.Empty;

            if (addAssemblyVersionAttribute != null)
            {
                assemblyVersion = addAssemblyVersionAttribute.Value;
            }

            if (addinFileVersionAttribute != null)
            {
                fileVersion = addinFileVersionAttribute.Value;
            }
            if (string.IsNullOrEmpty(assemblyVersion) || string.IsNullOrEmpty(fileVersion))
            {
                return;
            }

            // The tab inside the message adds a sixth field to this tab-separated line.
            string myText = string.Format("PackageDB has been created with Add-in {0}\tFile version: {1}.", assemblyVersion, fileVersion);
            logger.LogInfoMessage(myText);
        }
    }
}
