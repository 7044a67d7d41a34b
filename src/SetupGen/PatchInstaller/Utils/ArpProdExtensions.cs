using System;
using System.Collections.Generic;
using System.Linq;
using torneTec.SetupGen.Helpers;
using torneTec.SetupGen.Helpers.Arp;
using torneTec.SetupGen.Logging;

namespace torneTec.SetupGen.PatchInstaller.Utils
{
    /// <summary>
    /// Class that represents the installation status of the hotfixes/patchsets
    /// on ARP. The data is taken from the ARP.
    /// </summary>
    public class ArpProdExtensions
    {
        /// <summary>
        /// Finds all arp product extensions (=hotfixes and patch sets) with the given GUID/productcode.
        /// </summary>
        /// <param name="mainProductCode">
        /// The product code of the main product.
        /// </param>
        /// <returns>
        /// The list with the available product extensions.
        /// </returns>
        internal List<ArpProdExtension> FindProductExtensionsArp(string mainProductCode)
        {
            // Constructed outside the try, so a failure to build the main entry reaches the caller
            // instead of being logged.
            var mainEntry = new ArpMainEntry(mainProductCode);

            List<ArpPatchEntry> allPatches;

            try
            {
                // Any failure while reading the patch entries is logged as two warnings and yields
                // an empty list, so callers never see the exception.
                allPatches = ArpPatchEntry.GetAllPatches(mainEntry);
            }
            catch (Exception ex)
            {
                Logger.Instance.LogWarningMessage(ex.Message);
                Logger.Instance.LogWarningMessage(ex.StackTrace);

                return new List<ArpProdExtension>();
            }

            // A null result is treated like a failed read, so the caller always gets a list, never
            // null.
            if (allPatches == null)
            {
                return new List<ArpProdExtension>();
            }

            // One extension per patch entry, in the order the entries were returned; duplicates
            // are kept.
            return (from curPatchArp in allPatches select new ArpProdExtension(curPatchArp)).ToList();
        }

        /// <summary>
        /// Finds all the Arp extensions for the base instances of the product with the given productcode.
        /// </summary>
        /// <param name="mainProductCode">
        /// The Product Code (GUID) of the main product.
        /// </param>
        /// <returns>
        /// The list with the Arp extensions.
        /// </returns>
        internal List<ArpProdExtension> FindProductExtensionsInstancesArp(string mainProductCode)
        {
            var prodExtensions = new List<ArpProdExtension>();

            // Built outside the try, so an exception here propagates instead of producing an empty
            // list.
            var baseInstances = InstanceGuids.CreateInstanceProductCodes(mainProductCode);

            try
            {

                foreach (var baseInstance in baseInstances)
                {
                    // Failures for one instance are already caught inside FindProductExtensionsArp
                    // and give no entries for that instance only.
                    prodExtensions.AddRange(this.FindProductExtensionsArp(baseInstance));
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.LogWarningMessage(ex.Message);
                Logger.Instance.LogWarningMessage(ex.StackTrace);

                // If anything still throws, the extensions already gathered for earlier instances
                // are discarded and an empty list is returned.
                return new List<ArpProdExtension>();
            }

            return prodExtensions;
        }
    }
}
