namespace torneTec.SetupGen.Helpers
{
    /// <summary>
    /// Return codes of the Windows Installer functions.
    /// </summary>
    public enum MsiErrorDefinitions : uint
    {
        ERROR_SUCCESS = 0
    }
}
