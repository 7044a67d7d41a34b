using System;

namespace torneTec.SetupGen.Helpers.MsInstallerInterface
{
    /// <summary>
    /// Constants and constant values needed on C# Side
    /// </summary>
    public static class MsiInstallerConstants
    {
        /// <summary>
        /// Gets a value indicating the maximum of the progress to be reached
        /// </summary>
        public const int PROGRESS_MAX = Progress.Progress.PROGRESS_MAX;

        /// <summary>
        /// Gets a value indicating the minimum of the progress to be reached
        /// </summary>
        public const int PROGRESS_MIN = Progress.Progress.PROGRESS_MIN;

        /// <summary>
        /// Gets a value indicating the progress reserved for pre msi actions
        /// </summary>
        public const int PROGRESS_PRE_MSI_RESERVED = Progress.Progress.PROGRESS_PRE_MSI_RESERVED;

        /// <summary>
        /// Gets a value indicating the progress reserved for post msi actions
        /// </summary>
        public const int PROGRESS_POST_MSI_RESERVED = Progress.Progress.PROGRESS_POST_MSI_RESERVED;

        /// <summary>
        /// Gets a value indicating the progress reserved for long running bootstrapper actions
        /// </summary>
        public const int PROGRESS_LONG_RUNNING_BS_ACTIONS_RESERVED = Progress.Progress.PROGRESS_LONG_RUNNING_BS_ACTIONS_RESERVED;

        /// <summary>
        /// Gets a value indicating the progress reserved for post processing bootstrapper actions
        /// </summary>
        public const int PROGRESS_BOOT_STRAPPER_POST_PROCESSING_RESERVED = Progress.Progress.PROGRESS_BOOT_STRAPPER_POST_PROCESSING_RESERVED;
        /// <summary>
        /// Gets a value indicating the progress reserved for pre processing bootstrapper actions
        /// </summary>
        public const int PROGRESS_BOOT_STRAPPER_PRE_PROCESSING_RESERVED = Progress.Progress.PROGRESS_BOOT_STRAPPER_PRE_PROCESSING_RESERVED;
    }
}
