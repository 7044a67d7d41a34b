namespace torneTec.Common.Foundation.GUIDataStructures.Misc {
  /// <summary>
  /// The resolution handed (as short) to the external performance timer.
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(false)]
  public enum TimerResolution : short {
    Medium
  }
}
