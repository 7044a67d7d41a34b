using System;
using System.Collections.Generic;
using torneTec.SetupGen.Helpers;
using torneTec.SetupGen.Helpers.Arp;
using torneTec.SetupGen.PatchInstaller.Utils;

namespace torneTec.SetupGen.PatchInstaller.torneTecPatch.Wrapper
{
#pragma warning disable CA1034
    /// <summary>
    /// A wrapper for ARP product entries which is mockable
    /// </summary>
    public class ArpMainEntryHelper
    {
        /// <summary>
        /// Public virtual Mockable methods accept only this tag, so callers outside the class must
        /// go through the static wrappers, while a test subclass can still override them.
        /// </summary>
        private const int PrivateTag = 123435288;

        private static ArpMainEntryHelper mObj;

        /// <summary>
        /// Created lazily on first use; the setter lets a test put in a substitute instance.
        /// </summary>
        private static ArpMainEntryHelper Obj
        {
            get
            {
                if (mObj == null)
                {
                    mObj = new ArpMainEntryHelper();
                }

                return mObj;
            }

            set { mObj = value; }
        }

        /// <summary>
        /// Creates a new instance of the <see cref="ArpMainEntry"/> class.
        /// </summary>
        /// <param name="arpMainKeyName">Name of the arp main key.</param>
        public static ArpMainEntry GetArpMainEntry(string arpMainKeyName)
        {
            return Obj.MockableGetArpMainEntry(arpMainKeyName, PrivateTag);
        }

        /// <summary>
        /// Creates a new instance of the <see cref="ArpMainEntry"/> class.
        /// </summary>
        /// <param name="arpMainKeyName">Name of the arp main key.</param>
        public virtual ArpMainEntry MockableGetArpMainEntry(string arpMainKeyName, int tag)
        {
            if (tag != PrivateTag)
            {
                throw new Exception("Wrong Method! Call GetArpMainEntry() to get ArpMainEntry-class.");
            }

            return new ArpMainEntry(arpMainKeyName);
        }
        
        /// <summary>
        /// Check if installation is the active set. Returns empty message if called with error.
        /// </summary>
        /// <param name="installPath">Installation path from ARP entry.</param>
        /// <returns>true if set is activated and in use, else get false</returns>
        public static bool IsActiveSet(string installPath, out string message)
        {
            // The out message may stay empty when the check cannot be made, so callers must not
            // treat an empty message as success.
            return Obj.MockableIsActiveSet(installPath, out message, PrivateTag);
        }

        /// <summary>
        /// Check if installation is the active set. Returns empty message if called with error.
        /// </summary>
        /// <param name="installPath">Installation path from ARP entry.</param>
        /// <returns>true if set is activated and in use, else get false</returns>
        public virtual bool MockableIsActiveSet(string installPath, out string message, int tag)
        {
            // Assigned before the tag check because an out parameter must be set even on the
            // throwing path.
            message = string.Empty;

            if (tag != PrivateTag)
            {
                // The message names GetArpMainEntry although this is IsActiveSet.
                throw new Exception("Wrong Method! Call GetArpMainEntry() to get ArpMainEntry-class.");
            }

            return SessionManagerInformation.IsActiveSet(installPath, out message);
        }

        /// <summary>
        /// Creates a new instance of the <see cref="ArpMainEntry"/> class.
        /// </summary>
        /// <param name="arpMainKeyName">Name of the arp main key.</param>
        /// <param name="values">An IDictionary can be used to avoid multiple calls of MsiGetComponentPath() in case of INFO.MSI.config is parsed.</param>
        /// <param name="msiProductCodes">The msi product codes.</param>
        public static ArpMainEntry GetArpMainEntry(string arpMainKeyName, IDictionary<string, string> values, IEnumerable<string> msiProductCodes)
        {
            return Obj.MockableGetArpMainEntry(arpMainKeyName, values, msiProductCodes, PrivateTag);
        }

        /// <summary>
        /// Creates a new instance of the <see cref="ArpMainEntry"/> class.
        /// </summary>
        /// <param name="arpMainKeyName">Name of the arp main key.</param>
        /// <param name="values">An IDictionary can be used to avoid multiple calls of MsiGetComponentPath() in case of INFO.MSI.config is parsed.</param>
        /// <param name="msiProductCodes">The msi product codes.</param>
        public virtual ArpMainEntry MockableGetArpMainEntry(string arpMainKeyName, IDictionary<string, string> values, IEnumerable<string> msiProductCodes, int tag)
        {
            if (tag != PrivateTag)
            {
                throw new Exception("Wrong Method! Call GetArpMainEntry() to get ArpMainEntry-class.");
            }

            return new ArpMainEntry(arpMainKeyName, values, msiProductCodes);
        }

        /// <summary>
        /// Return the version of the product with given product code from database in string form to the caller.
        /// </summary>
        /// <param name="productCode">msiProductCode of product in ARP entry</param>
        /// <returns>Version as string in case of success, otherwise string empty</returns>
        public static string GetInstalledProductVersion(string productCode)
        {
            return Obj.MockableGetInstalledProductVersion(productCode, PrivateTag);
        }

        /// <summary>
        /// Return the version of the product with given product code from database in string form to the caller.
        /// </summary>
        /// <param name="productCode">msiProductCode of product in ARP entry</param>
        /// <returns>Version as string in case of success, otherwise string empty</returns>
        public virtual string MockableGetInstalledProductVersion(string productCode, int tag)
        {
            if (tag != PrivateTag)
            {
                throw new Exception("Wrong Method! Call GetInstalledProductVersion() to get product version.");
            }

            return Msi.GetInstalledProductVersion(productCode);
        }
    }
#pragma warning restore CA1034
}
