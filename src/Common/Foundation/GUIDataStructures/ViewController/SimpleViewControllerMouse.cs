/*
 * Forwards mouse events to optional delegates. Each MouseDown, MouseUp and MouseMove call passes
 * its sender and event arguments to the matching functor, or does nothing when that functor is
 * null. The functors can be replaced at any time through their properties, and each call uses
 * whichever one is set at that moment.
 */
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.GUIInterfaces;

namespace torneTec.Common.Foundation.GUIDataStructures.ViewController
{
  [ComVisible(false)]
  public class SimpleViewControllerMouse : BasicDataStructures.Misc.DisposableBase, IViewControllerMouse
  {
    /// <summary>
    /// All three functors start null, so events that arrive before assignment are dropped.
    /// </summary>
    private VoidFunctor<object, ViewControllerEventArgs> m_MouseDownFunctor;
    private VoidFunctor<object, ViewControllerEventArgs> m_MouseUpFunctor;
    private VoidFunctor<object, ViewControllerEventArgs> m_MouseMoveFunctor;

    public VoidFunctor<object, ViewControllerEventArgs> MouseDownFunctor
    {
      get { return this.m_MouseDownFunctor; }
      set { this.m_MouseDownFunctor = value; }
    }

    public VoidFunctor<object, ViewControllerEventArgs> MouseUpFunctor
    {
      get { return this.m_MouseUpFunctor; }
      set { this.m_MouseUpFunctor = value; }
    }

    public VoidFunctor<object, ViewControllerEventArgs> MouseMoveFunctor
    {
      get { return this.m_MouseMoveFunctor; }
      set { this.m_MouseMoveFunctor = value; }
    }

    public void MouseDown(object sender, ViewControllerEventArgs eA)
    {
      // A null functor makes the event a no-op rather than a NullReferenceException; MouseUp and
      // MouseMove follow the same pattern.
      if (this.MouseDownFunctor == null)
        return;
      this.MouseDownFunctor(sender, eA);
    }

    public void MouseUp(object sender, ViewControllerEventArgs eA)
    {
      if (this.MouseUpFunctor == null)
        return;
      this.MouseUpFunctor(sender, eA);
    }

    public void MouseMove(object sender, ViewControllerEventArgs eA)
    {
      if (this.MouseMoveFunctor == null)
        return;
      this.MouseMoveFunctor(sender, eA);
    }
  }
}
