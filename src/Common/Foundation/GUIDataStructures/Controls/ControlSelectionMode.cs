namespace torneTec.Common.Foundation.GUIDataStructures.Controls
{
    /// <summary>
    /// What the user may do with the items of an ItemSelectionUserCtrl: add and remove them, only
    /// change their sequence, or only remove them.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public enum ControlSelectionMode
    {
        addremoveMode,
        sequenceonlyMode,
        removeonlyMode
    }
}
