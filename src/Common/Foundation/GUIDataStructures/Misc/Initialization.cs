/*
 * Runs the base-layer initialization, then the image type registration, then the copy-paste
 * defaults, in that order.
 */
namespace torneTec.Common.Foundation.GUIDataStructures.Misc {
  using System.Runtime.InteropServices;
  using CopyPasteHelper = torneTec.Common.Foundation.GUIDataStructures.CopyPasteHelper.CopyPasteHelper;

  [ComVisible(false)]
  public static class Initialization {
    public static void BasicInitialization() {
      torneTec.Common.Foundation.BasicDataStructures.Misc.Initialization.BasicInitialization();
      ITypes.Register();
      CopyPasteHelper.InitCopyPasteDefault();
    }
  }
}
