/*
 * Runs a callback on a new thread while the calling thread waits, pumping window messages so the
 * UI keeps responding until the callback finishes.
 */
namespace torneTec.Common.Foundation.GUIDataStructures.Misc {
  using System.Runtime.InteropServices;
  using System.Windows.Forms;
  using System.Threading;

  using VoidFunctor = torneTec.Common.Foundation.BasicDataStructureInterfaces.VoidFunctor;

  [ComVisible(false)]
  public static class ProcessHelper {
    public static void RunWithRespondingApplication(VoidFunctor f) {
      Thread t = new Thread(() => {
        f();
        });
      t.Start();
      // Polls every 100 milliseconds, so the return can lag the callback's end by up to that long.
      while(t.ThreadState != ThreadState.Stopped) {
        Thread.Sleep(100);
        Application.DoEvents();
      }
    }
  }
}
