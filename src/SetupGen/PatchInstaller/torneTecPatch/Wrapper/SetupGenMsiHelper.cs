using System;
using System.IO;
using torneTec.SetupGen.Helpers;

namespace torneTec.SetupGen.PatchInstaller.torneTecPatch.Wrapper
{
#pragma warning disable CA1034
    /// <summary>
    /// A wrapper for SetupGen MSI functions
    /// </summary>
    public class SetupGenMsiHelper
    {
        /// <summary>
        /// Differs from the ARP helpers' tag, so each helper's Mockable methods only accept calls
        /// through that helper's own wrappers.
        /// </summary>
        private const int PrivateTag = 576546498;

        private static SetupGenMsiHelper mObj;

        private static SetupGenMsiHelper Obj
        {
            get
            {
                if (mObj == null)
                {
                    mObj = new SetupGenMsiHelper();
                }

                return mObj;
            }

            set { mObj = value; }
        }

        /// <summary>
        /// Calls Msi.BeginTransaction().
        /// </summary>
        /// <param name="transactionName">transaction name</param>
        public static uint BeginTransaction(string transactionName)
        {
            return Obj.MockableBeginTransaction(transactionName, PrivateTag);
        }

        /// <summary>
        /// Calls Msi.BeginTransaction().
        /// </summary>
        /// <param name="transactionName">transaction name</param>
        /// <param name="tag">Privat tag</param>
        public virtual uint MockableBeginTransaction(string transactionName, int tag)
        {
            if (tag != PrivateTag)
            {
                throw new Exception("Wrong Method! Call BeginTransaction().");
            }

            // The reboot flag from beginning the transaction is dropped; only the return code goes
            // back.
            return Msi.BeginTransaction(transactionName, out uint rebootNeeded);
        }

        /// <summary>
        /// Calls Msi.InstallPatch().
        /// </summary>
        /// <param name="patchFile">patch file name with path</param>
        /// <param name="productCode">product code of main product</param>
        /// <param name="installProperties">install properties</param>
        /// <param name="rebootNeeded">reboot flag</param>
        public static uint InstallPatch(FileInfo patchFile, string productCode, string installProperties, out bool rebootNeeded)
        {
            return Obj.MockableInstallPatch(patchFile, productCode, installProperties, PrivateTag, out rebootNeeded);
        }

        /// <summary>
        /// Calls Msi.InstallPatch().
        /// </summary>
        /// <param name="patchFile">patch file name with path</param>
        /// <param name="productCode">product code of main product</param>
        /// <param name="installProperties">install properties</param>
        /// <param name="tag">Privat tag</param>
        /// <param name="rebootNeeded">reboot flag</param>
        public virtual uint MockableInstallPatch(FileInfo patchFile, string productCode, string installProperties, int tag, out bool rebootNeeded)
        {
            if (tag != PrivateTag)
            {
                throw new Exception("Wrong Method! Call InstallPatch().");
            }

            return Msi.InstallPatch(patchFile, productCode, installProperties, out rebootNeeded);
        }

        /// <summary>
        /// Calls Msi.UninstallPatch().
        /// </summary>
        /// <param name="patchGuid">patch guid</param>
        /// <param name="productCode">product code of main product</param>
        /// <param name="installProperties">install properties</param>
        /// <param name="rebootNeeded">reboot flag</param>
        public static uint UninstallPatch(string patchGuid, string productCode, string installProperties, out bool rebootNeeded)
        {
            return Obj.MockableUninstallPatch(patchGuid, productCode, installProperties, PrivateTag, out rebootNeeded);
        }

        /// <summary>
        /// Calls Msi.UninstallPatch().
        /// </summary>
        /// <param name="patchGuid">patch guid</param>
        /// <param name="productCode">product code of main product</param>
        /// <param name="installProperties">install properties</param>
        /// <param name="tag">Privat tag</param>
        /// <param name="rebootNeeded">reboot flag</param>
        public virtual uint MockableUninstallPatch(string patchGuid, string productCode, string installProperties, int tag, out bool rebootNeeded)
        {
            if (tag != PrivateTag)
            {
                throw new Exception("Wrong Method! Call UninstallPatch().");
            }

            return Msi.UninstallPatch(patchGuid, productCode, installProperties, out rebootNeeded);
        }

        /// <summary>
        /// Calls Msi.EndTransaction().
        /// </summary>
        /// <param name="installSuccessful">Flag if installation was successful</param>
        /// <param name="rebootNeeded">reboot flag</param>
        public static uint EndTransaction(bool installSuccessful, out bool rebootNeeded)
        {
            return Obj.MockableEndTransaction(installSuccessful, PrivateTag, out rebootNeeded);
        }

        /// <summary>
        /// Calls Msi.EndTransaction().
        /// </summary>
        /// <param name="installSuccessful">Flag if installation was successful</param>
        /// <param name="tag">Privat tag</param>
        /// <param name="rebootNeeded">reboot flag</param>
        public virtual uint MockableEndTransaction(bool installSuccessful, int tag,  out bool rebootNeeded)
        {
            if (tag != PrivateTag)
            {
                // The message names GetArpPatchEntry although this is EndTransaction.
                throw new Exception("Wrong Method! Call GetArpPatchEntry() to get ArpPatchEntry-class.");
            }

            return Msi.EndTransaction(installSuccessful, out rebootNeeded);
        }

        /// <summary>
        /// Wraps function Msi.PollIsNoMsiInProgress().
        /// </summary>
        /// <param name="checkIntervalInSeconds">Check interval in seconds</param>
        /// <param name="iterationCount">Iteration counter</param>
        /// <param name="tag">Privat tag</param>
        /// <returns>True, if msi polling succeed</returns>
        public virtual bool MockablePollIsNoMsiInProgress(int checkIntervalInSeconds, int iterationCount, int tag)
        {
            if (tag != PrivateTag)
            {
                throw new Exception("Wrong Method! Call PollIsNoMsiInProgress().");
            }

            return MsiInProgress.PollIsNoMsiInProgress(checkIntervalInSeconds, iterationCount);
        }

        /// <summary>
        /// Wraps function Msi.PollIsNoMsiInProgress().
        /// </summary>
        /// <param name="checkIntervalInSeconds">Check interval in seconds</param>
        /// <param name="iterationCount">Iteration counter</param>
        /// <returns>True, if msi polling succeed</returns>
        public static bool PollIsNoMsiInProgress(int checkIntervalInSeconds, int iterationCount)
        {
            return Obj.MockablePollIsNoMsiInProgress(checkIntervalInSeconds, iterationCount, PrivateTag);
        }

        /// <summary>
        /// Gets the version of the windows installer (Msi).
        /// </summary>
        /// <param name="tag">Privat tag</param>
        /// <exception cref="Exception">Wrong Method! Call GetMsiVersion().</exception>
        public virtual MsiVersion MockableGetMsiVersion(int tag)
        {
            if (tag != PrivateTag)
            {
                throw new Exception("Wrong Method! Call GetMsiVersion().");
            }

            return Msi.GetMsiVersion();
        }

        /// <summary>
        /// Gets the version of the windows installer (Msi).
        /// </summary>
        public static MsiVersion GetMsiVersion()
        {
            return Obj.MockableGetMsiVersion(PrivateTag);
        }

        /// <summary>
        /// Calls Msi.GetLocalPackagePath().
        /// </summary>
        /// <param name="msiPc">product code of main product</param>
        public static string GetLocalPackagePath(string msiPc)
        {
            return Obj.MockableGetLocalPackagePath(msiPc, PrivateTag);
        }

        /// <summary>
        /// Calls Msi.GetLocalPackagePath() packagePath = string.Empty.
        /// </summary>
        /// <param name="msiPc">product code of main product</param>
        /// <param name="tag">privite tag</param>
        /// <exception cref="Exception">Wrong Method! Call GetLocalPackagePath().</exception>
        public virtual string MockableGetLocalPackagePath(string msiPc, int tag)
        {
            if (tag != PrivateTag)
            {
                throw new Exception("Wrong Method! Call GetLocalPackagePath().");
            }

            var informationValue = string.Empty;
            // The return code is ignored; on failure the caller gets whatever the out value holds,
            // which starts out empty.
            Helpers.MsInstallerInterface.MsInstallerComInterop.MsiGetProductInfo(msiPc, "LocalPackage", out informationValue);
            return informationValue;
        }
    }
#pragma warning restore CA1034
}
