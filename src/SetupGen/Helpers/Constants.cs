namespace torneTec.SetupGen.Helpers
{
    public static class Constants
    {
        /// <summary>
        /// These names label the patch install and uninstall transactions, so each operation gets
        /// its own name.
        /// </summary>
        public const string ApplyPatchTransactionName = "torneTec Setup install patch";
        public const string RemovePatchTransactionName = "torneTec Setup uninstall patch";

        /// <summary>
        /// Time (in ms)no request is allowed to exceed, otherwise a ServiceTimeoutException will be thrown
        /// </summary>
        public const int ServiceTimeout = 5000;
    }
}
