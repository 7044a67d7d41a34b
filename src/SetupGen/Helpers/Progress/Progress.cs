namespace torneTec.SetupGen.Helpers.Progress
{
    /// <summary>
    /// provides static access to values describing the internal setup progress
    /// </summary>
    public static class Progress
    {
        /// <summary>
        /// value for progress maximum
        /// this value is also defined in the installer!
        /// if this value is changed in later setup generations ensure a ne value is used in the uninstaller and products itself also ;-) 
        /// </summary>
        public const int PROGRESS_MAX = 1000;

        /// <summary>
        /// value for progress minimum
        /// this value is also defined in the installer!
        /// if this value is changed in later setup generations ensure a ne value is used in the uninstaller and products itself also ;-) 
        /// </summary>
        public const int PROGRESS_MIN = 0;

        /// <summary>
        /// value for progress reserved for post msi actions
        /// this value is also defined in the installer!
        /// if this value is changed in later setup generations ensure a ne value is used in the uninstaller and products itself also ;-) 
        /// </summary>
        public const int PROGRESS_POST_MSI_RESERVED = 20;

        /// <summary>
        /// value for progress reserved for pre msi actions
        /// this value is also defined in the installer!
        /// if this value is changed in later setup generations ensure a ne value is used in the uninstaller and products itself also ;-) 
        /// </summary>
        public const int PROGRESS_PRE_MSI_RESERVED = 20;

        /// <summary>
        /// value for progress reserved for long running bootstrapper actions
        /// this value is also defined in the installer!
        /// if this value is changed in later setup generations ensure a ne value is used in the uninstaller and products itself also ;-) 
        /// </summary>
        public const int PROGRESS_LONG_RUNNING_BS_ACTIONS_RESERVED = 400;

        /// <summary>
        /// value for progress reserved for post processing bootstrapper actions
        /// this value is also defined in the installer!
        /// if this value is changed in later setup generations ensure a ne value is used in the uninstaller and products itself also ;-)
        /// </summary>
        public const int PROGRESS_BOOT_STRAPPER_POST_PROCESSING_RESERVED = 10;

        /// <summary>
        /// value for progress reserved for pre processing bootstrapper actions
        /// this value is also defined in the installer!
        /// if this value is changed in later setup generations ensure a ne value is used in the uninstaller and products itself also ;-)
        /// </summary>
        public const int PROGRESS_BOOT_STRAPPER_PRE_PROCESSING_RESERVED = 10;

        /// <summary>
        /// split symbol used for message handling
        /// this value is also defined in the installer!
        /// if this value is changed in later setup generations ensure a ne value is used in the uninstaller and products itself also ;-)
        /// </summary>
        public const string MESSAGE_SPLIT_SYMBOL = "#";

        /// <summary>
        /// The progress setup name.
        /// </summary>
        public static string ProgressSetupName { get; set; }

        /// <summary>
        /// Gets or sets the current over all progress.
        /// </summary>
        /// <value>
        /// The current over all progress.
        /// </value>
        public static int CurrentOverAllProgress
        {
            get { return progress_; }
            // Only this assembly can advance the progress.
            internal set
            {
                // Progress only moves forward; equal or lower values are ignored. Values above
                // PROGRESS_MAX are not clamped.
                if (value <= CurrentOverAllProgress)
                {
                    return;
                }

                progress_ = value;
            }
        }

        /// <summary>
        /// Gets the value to use for incrementing the progress until long running prepare actions are finished.
        /// </summary>
        /// <value>
        /// The increment long running step until max log running action limit.
        /// </value>
        public static int IncrementLongRunningStepUntilMaxLogRunningActionLimit
        {
            // The threshold is 400 + 10 = 410. Progress 100 returns 110, 405 returns 415, and 410
            // returns 0. The result is a target value, not a step size.
            get
            {
                //We should have enough free space between an this makes it more simple in cae of restart etc...
                if (progress_ < PROGRESS_LONG_RUNNING_BS_ACTIONS_RESERVED + PROGRESS_BOOT_STRAPPER_POST_PROCESSING_RESERVED)
                {
                    return progress_ + PROGRESS_BOOT_STRAPPER_POST_PROCESSING_RESERVED;
                }

                // Zero signals that the limit has been reached. Passing it to the setter has no
                // effect, since the setter ignores values that are not higher.
                return 0;
            }
        }

        private static int progress_;

        /// <summary>
        /// Initializes the <see cref="Progress"/> class.
        /// </summary>
        static Progress()
        {
            // The setter ignores this, because 0 is not above the current 0; the field default
            // already provides the 0.
            CurrentOverAllProgress = 0;
            // Starts empty rather than null, so callers can use it without a null check.
            ProgressSetupName = string.Empty;
        }
    }
}
