using System;
using System.Collections.Generic;
using torneTec.SetupGen.Helpers.Arp;

namespace torneTec.SetupGen.PatchInstaller.torneTecPatch.Wrapper
{
    /// <summary>
    /// A wrapper for ARP patch entries which is mockable
    /// </summary>
#pragma warning disable CA1034
    public class ArpPatchEntryHelper
    {
        /// <summary>
        /// Same value as in ArpMainEntryHelper; the Mockable methods reject any other tag.
        /// </summary>
        private const int PrivateTag = 123435288;

        private static ArpPatchEntryHelper mObj;

        /// <summary>
        /// Internal here, unlike the other helpers, so code in this assembly can replace the
        /// instance.
        /// </summary>
        internal static ArpPatchEntryHelper Obj
        {
            get
            {
                if (mObj == null)
                {
                    mObj = new ArpPatchEntryHelper();
                }

                return mObj;
            }

            set { mObj = value; }
        }

        /// <summary>
        /// Last written ARP patch entry.
        /// </summary>
        public static ArpPatchEntry LastArpPatchEntry { get; private set; }

        /// <summary>
        /// Returns an Arp Patch Entry.
        /// </summary>
        /// <param name="arpMainKeyName">Name of the arp main key.</param>
        /// <param name="patchVersion">The patch version number to use.</param>
        public static ArpPatchEntry GetArpPatchEntry(string arpMainKeyName, string patchVersion)
        {
            return Obj.MockableGetArpPatchEntry(arpMainKeyName, patchVersion, PrivateTag);
        }

        /// <summary>
        /// Returns an Arp Patch Entry.
        /// </summary>
        /// <param name="arpMainKeyName">Name of the arp main key.</param>
        /// <param name="patchVersion">The patch version number to use.</param>
        public virtual ArpPatchEntry MockableGetArpPatchEntry(string arpMainKeyName, string patchVersion, int tag)
        {
            if (tag != PrivateTag)
            {
                throw new Exception("Wrong Method! Call GetArpPatchEntry() to get ArpPatchEntry-class.");
            }

            return new ArpPatchEntry(arpMainKeyName, patchVersion);
        }

        /// <summary>
        /// Returns an Arp Patch Entry.
        /// </summary>
        /// <param name="arpMainKeyName">Name of the arp main key.</param>
        /// <param name="patchVersion">The patch version number to use.</param>
        /// <param name="values">An IDictionary can be used to avoid multiple calls of the function MsiGetComponentPath().</param>
        /// <param name="patchCodes">The patch codes list.</param>
        public static ArpPatchEntry GetArpPatchEntry(string arpMainKeyName, string patchVersion,
            IDictionary<string, string> values, IEnumerable<MsiProductCodePatchGuidPair> patchCodes)
        {
            return Obj.MockableGetArpPatchEntry(arpMainKeyName, patchVersion, values, patchCodes, PrivateTag);
        }

        /// <summary>
        /// Returns an Arp Patch Entry.
        /// </summary>
        /// <param name="arpMainKeyName">Name of the arp main key.</param>
        /// <param name="patchVersion">The patch version number to use.</param>
        /// <param name="values">An IDictionary can be used to avoid multiple calls of the function MsiGetComponentPath().</param>
        /// <param name="patchCodes">The patch codes list.</param>
        public virtual ArpPatchEntry MockableGetArpPatchEntry(string arpMainKeyName, string patchVersion,
            IDictionary<string, string> values, IEnumerable<MsiProductCodePatchGuidPair> patchCodes, int tag)
        {
            if (tag != PrivateTag)
            {
                throw new Exception("Wrong Method! Call GetArpPatchEntry() to get ArpPatchEntry-class.");
            }

            return new ArpPatchEntry(arpMainKeyName, patchVersion, values, patchCodes);
        }

        /// <summary>
        /// Wrapper for writing Arp Patch Entry to registry.
        /// </summary>
        /// <param name="arpPatchEntry">The arp patch Entry.</param>
        /// <param name="patchInstallerPath">The patch installer path.</param>
        public static void WriteArpEntryToRegistry(ArpPatchEntry arpPatchEntry, string patchInstallerPath)
        {
            // Recorded before the write, so it holds the entry even if the registry write then
            // throws.
            LastArpPatchEntry = arpPatchEntry;
            Obj.MockableWriteArpEntryToRegistry(arpPatchEntry, patchInstallerPath, PrivateTag);
        }

        /// <summary>
        /// Wrapper for writing Arp Patch Entry to registry.
        /// </summary>
        /// <param name="arpPatchEntry">The arp patch Entry.</param>
        /// <param name="patchInstallerPath">The patch installer path.</param>
        /// <param name="tag">Privat tag</param>
        public virtual void MockableWriteArpEntryToRegistry(ArpPatchEntry arpPatchEntry, string patchInstallerPath, int tag)
        {
            if (tag != PrivateTag)
            {
                throw new Exception("Wrong Method! Call WriteArpEntryToRegistry().");
            }

            // Checked here, not in the static wrapper, so a substituted instance may handle null
            // its own way.
            if (arpPatchEntry == null)
            {
                throw new Exception("ArpPatchEntry is null object.");
            }

            arpPatchEntry.WriteArpEntryToRegistry(patchInstallerPath);
        }
    }
#pragma warning restore CA1034
}
