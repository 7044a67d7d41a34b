/*
 * Fills in the empty Version attribute of each Product element in an InstallationSetInfo XML file
 * and saves it. The version is built from the Major, Minor and Maintenance attributes, plus the
 * Version of the child entry with the latest Date. The file is written back only when at least one
 * product was changed. Any exception, including a missing attribute or a date that cannot be
 * parsed, is logged as fatal and turns the result into false.
 */
using System;
using System.Text;
using System.Xml;
using torneTec.SetupGen.Logging;

namespace torneTec.SetupGen.Helpers.InstallationSetInstanceHelpers
{
    /// <summary>
    /// Class to help handling Installation set instances.
    /// </summary>
    public class InstallationSetInstanceHelper
    {
        /// <summary>
        /// Writes the Tornetec version to the xml Info.
        /// </summary>
        /// <param name="xmlISIFile">The xml info.</param>
        /// <returns>Whether the version was written successfully to the info.</returns>
        public bool WriteVersionStringForISIxml(string xmlISIFile)
        {
            // Stays true on every normal path; only the catch block produces false.
            bool success = true;
            bool changesMade = false;
            string logString = string.Empty;

            try
            {
                XmlDocument xdoc = new XmlDocument();

                logString = string.Format("Loading InstallationSetInfo.xml file {0}", xmlISIFile);
                Logger.Instance.LogTraceMessage(logString);

                xdoc.Load(xmlISIFile);

                // Finds Product elements at any depth in the document, not just under the root.
                XmlNodeList productList = xdoc.GetElementsByTagName("Product");
                foreach (XmlNode product in productList)
                {
                    // A Product without a Version attribute makes the indexer return null, so this
                    // line throws and the whole method returns false.
                    if (string.IsNullOrEmpty(product.Attributes["Version"].InnerText))
                    {
                        changesMade = true;

                        XmlAttribute xmlAttrVersion = product.Attributes["Version"];

                        string majorVersion = string.Empty;
                        string minorVersion = string.Empty;
                        string maintenanceVersion = string.Empty;
                        string buildVersion = string.Empty;

                        majorVersion = product.Attributes["MajorVersion"].InnerText;
                        minorVersion = product.Attributes["MinorVersion"].InnerText;
                        maintenanceVersion = product.Attributes["MaintenanceVersion"].InnerText;
                        buildVersion = product.Attributes["BuildVersion"].InnerText;

                        Logger.Instance.LogTraceMessage("MajorVersion: {0}, MinorVersion: {1}, MaintenanceVersion: {2}, BuildVersion: {3}", majorVersion, minorVersion, maintenanceVersion, buildVersion);

                        StringBuilder versionNamePrefix = new StringBuilder();
                        versionNamePrefix.Append(majorVersion);
                        versionNamePrefix.Append(@".");
                        versionNamePrefix.Append(minorVersion);

                        // A maintenance part of "0" or empty is left out. For example, 3, 2 and 0
                        // give "3.2", while 3, 2 and 1 give "3.2.1".
                        if (!string.IsNullOrEmpty(maintenanceVersion)
                            && !maintenanceVersion.Equals("0", StringComparison.OrdinalIgnoreCase))
                        {
                            versionNamePrefix.Append(@".");
                            versionNamePrefix.Append(maintenanceVersion);
                        }

                        XmlNodeList binariesList = product.ChildNodes;
                        // Baseline date. Only children dated strictly later than this can provide
                        // the suffix, so the suffix stays empty if none are.
                        DateTime dateTime = DateTime.Parse(@"01.01.2000 00:00:00");
                        string versionDsSuffix = string.Empty;

                        // Every child node needs a Date attribute. A text or comment child has no
                        // attributes, so it would throw and abort the update.
                        foreach (XmlNode productChild in binariesList)
                        {
                            string isInstalled = string.Empty;
                            isInstalled = productChild.Attributes["Date"].InnerText;

                            DateTime tempDate = DateTime.Parse(isInstalled);
                            // The comparison is strictly greater, so with equal dates the first
                            // child keeps the suffix.
                            if (0 < DateTime.Compare(tempDate, dateTime))
                            {
                                dateTime = tempDate;
                                versionDsSuffix = productChild.Attributes["Version"].InnerText;
                            }
                        }

                        if (!string.IsNullOrEmpty(versionDsSuffix))
                        {
                            // The suffix is appended without a separator. For example, "3.2.1"
                            // followed by "b7" becomes "3.2.1b7".
                            versionNamePrefix.Append(versionDsSuffix);
                        }

                        xmlAttrVersion.InnerText = versionNamePrefix.ToString();
                    }
                }

                // Skipping the save leaves an unchanged file untouched.
                if (changesMade)
                {
                    xdoc.Save(xmlISIFile);
                }
            }
            catch (Exception ex)
            {
                // If the exception happens before Save, none of the changes reach the file, even
                // for products already processed.
                logString = string.Format("Exception while updating versionstring for InstallationSetInfo.xml file {0}. Reason: {1}", xmlISIFile, ex.Message);
                Logger.Instance.LogFatalMessage(logString);
                return false;
            }

            return success;
        }
    }
}
