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

        /// <summary>
        /// Separator between the patch installer and the self extracting archive appended to it in a patch file.
        /// Built at run time so that the separator bytes never stand in the installer's own image.
        /// </summary>
        public static readonly byte[] PatchArchiveSelfExtractingArchivePrefix = System.Text.Encoding.ASCII.GetBytes("\r\n!torneTecPatchArchive7zSfx!\r\n");
    }
}
