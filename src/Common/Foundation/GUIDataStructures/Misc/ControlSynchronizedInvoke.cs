using System;
using System.Linq;
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using System.Windows.Forms;

namespace torneTec.Common.Foundation.GUIDataStructures.Misc
{
    /// <summary>
    /// This class allows synchronized calling of functions related to a control.
    /// A usage scenario would be to set some functors (function pointers) depending on one or more 
    /// parameters. When done, the function stored in one of of the functors can be called.
    /// The ControlSynchronizedInvoke class takes care that making the actual call happens synchronously,
    /// i.e. in the thread, the control or the window handle is associated with, such that no additional
    /// synchronization is required.
    /// Because no control is specified at the time the functor is set, it needs to be specified on the first call 
    /// or when the functor is set a second time.
    /// </summary>
    [ComVisible(false)]
    public class ControlSynchronizedInvoke
    {
        /// <summary>
        /// Only a weak reference is kept, so this helper does not keep a closed control alive;
        /// Control and Invoke see null once it is collected.
        /// </summary>
        private WeakReference ctrlRef;
        /// <summary>
        /// Each SetFunctor overload fills its own slot, so all four kinds of functor can be set at
        /// once and each Invoke overload reads only its own slot.
        /// </summary>
        private Delegate fnc = null;
        private Delegate fncR = null;
        private Delegate fncT = null;
        private Delegate fncTR = null;

        /// <summary>
        /// Gets the control.
        /// </summary>
        /// <value>
        /// The control.
        /// </value>
        public Control Control
        {
            get { return this.ctrlRef.Target as Control; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ControlSynchronizedInvoke"/> class.
        /// </summary>
        /// <param name="ctrl"> is the control to synchronize on </param>
        public ControlSynchronizedInvoke(Control ctrl)
        {
            if (ctrl == null)
            {
                throw new ArgumentNullException("ctrl");
            }
            this.ctrlRef = new WeakReference(ctrl);
        }

        /// <summary>
        /// Set a function to call using the Invoke method.
        /// </summary>
        /// <param name="func">the functor to call; must not be null</param>
        public void SetFunctor(VoidFunctor func)
        {
            this.fnc = func;
        }

        /// <summary>
        /// Set a function to call using the Invoke method.
        /// </summary>
        /// <typeparam name="R">The return type of the function's result.</typeparam>
        /// <param name="func">the functor to call; must not be null</param>
        /// <remarks><para>For getting the result, use Invoke.</para></remarks>
        public void SetFunctor<R>(Functor<R> func)
        {
            this.fncR = func;
        }

        /// <summary>
        /// Set a function to call using the Invoke method.
        /// </summary>
        /// <typeparam name="T">The type of the first argument.</typeparam>
        /// <param name="func">the functor to call; must not be null.</param>
        public void SetFunctor<T>(VoidFunctor<T> func)
        {
            this.fncT = func;
        }

        /// <summary>
        /// Set a function to call using the Invoke method.
        /// </summary>
        /// <typeparam name="T">The type of the first parameter to the function.</typeparam>
        /// <typeparam name="R">The return type of the function's result.</typeparam>
        /// <param name="func">The functor to call; must not be null.</param>
        /// <remarks><para>For getting the result, use Invoke.</para></remarks>
        public void SetFunctor<T, R>(Functor<T, R> func)
        {
            this.fncTR = func;
        }

        /// <summary>
        /// Call the functor set by SetFunctor in the thread the controls window handle was created by (if necessary).
        /// </summary>
        public void Invoke()
        {
            ControlSynchronizedInvoke.Invoke(this.fnc, this.ctrlRef.Target as Control);
        }

        /// <summary>
        /// Call the functor set by SetFunctor in the thread the controls window handle was created by (if necessary)
        /// and return the result of the function call.
        /// </summary>
        /// <typeparam name="R">The return type of functor's result.</typeparam>
        public R Invoke<R>()
        {
            // The cast throws InvalidCastException if Invoke is called with an R other than the
            // one used in SetFunctor<R>.
            return ControlSynchronizedInvoke.Invoke((Functor<R>)this.fncR, this.ctrlRef.Target as Control);
        }

        /// <summary>
        /// Call the functor set by SetFunctor in the thread the controls window handle was created by (if necessary).
        /// </summary>
        /// <typeparam name="T">The type of the first parameter to the function.</typeparam>
        /// <param name="arg">The first parameter to the function.</param>
        public void Invoke<T>(T arg)
        {
            ControlSynchronizedInvoke.Invoke((VoidFunctor<T>)this.fncT, this.ctrlRef.Target as Control, arg);
        }

        /// <summary>
        /// Call the functor set by SetFunctor in the thread the controls window handle was created by (if necessary)
        /// and return the result of the function call.
        /// </summary>
        /// <typeparam name="T">The type of the first parameter to the function.</typeparam>
        /// <typeparam name="R">The return type of the function's result.</typeparam>
        /// <param name="arg">The first argument to the function.</param>
        public R Invoke<T, R>(T arg)
        {
            // As above, T and R must match the SetFunctor<T, R> call exactly, or the cast fails.
            return ControlSynchronizedInvoke.Invoke((Functor<T, R>)this.fncTR, this.ctrlRef.Target as Control, arg);
        }

        /// <summary>
        /// Call the functor in the context of the thread the control was created in.
        /// This guarantess thread-safe calls to functions that are not protected against concurrent access.
        /// </summary>
        /// <param name="func">The functor to call.</param>
        /// <param name="ctrl">The Control the function is logically bound to.</param>
        public static void Invoke(VoidFunctor func, Control ctrl)
        {
            if (func != null)
            {
                // A null control throws here, which includes a control that the weak reference has
                // already lost.
                if (ctrl.InvokeRequired)
                {
                    // Control.Invoke blocks the calling thread until the UI thread has run the
                    // functor, and it needs the control's window handle to exist.
                    ctrl.Invoke(func);
                }
                else
                {
                    func();
                }
            }
        }

        /// <summary>
        /// Call the functor in the context of the thread the control was created in.
        /// This guarantess thread-safe calls to functions that are not protected against concurrent access.
        /// 
        /// This convenience function return the functions result.
        /// </summary>
        /// <typeparam name="R">The return type of functions's result.</typeparam>
        /// <param name="func">The functor to call.</param>
        /// <param name="ctrl">The Control the function is logically bound to.</param>
        public static R Invoke<R>(Functor<R> func, Control ctrl)
        {
            if (func != null)
            {
                if (ctrl.InvokeRequired)
                {
                    // The result comes back as object, so it is cast to R; a value-type R is
                    // unboxed here.
                    return (R)ctrl.Invoke(func);
                }
                else
                {
                    return func();
                }
            }
            else
            {
                // No functor is set, so the caller gets default(R) and cannot tell it apart from a
                // real result.
                return default(R);
            }
        }

        /// <summary>
        /// Call the functor in the context of the thread the control was created in.
        /// This guarantess thread-safe calls to functions that are not protected against concurrent access.
        /// 
        /// This is a convenience function for blockwise accessing environment variables from different threads.
        /// </summary>
        /// <typeparam name="T">The first argument type to the function.</typeparam>
        /// <param name="func">The functor to call.</param>
        /// <param name="ctrl">The Control the function is logically bound to.</param>
        /// <param name="arg">The first argument to the function.</param>
        public static void Invoke<T>(VoidFunctor<T> func, Control ctrl, T arg)
        {
            if (func != null)
            {
                if (ctrl.InvokeRequired)
                {
                    ctrl.Invoke(func, arg);
                }
                else
                {
                    func(arg);
                }
            }
        }

        /// <summary>
        /// Call the functor in the context of the thread the control was created in. This guarantess thread-safe calls to
        /// functions that are not protected against concurrent access.
        /// This convenience function return the functions result.
        /// </summary>
        /// <typeparam name="T">The first argument type to the function.</typeparam>
        /// <typeparam name="R">The return type of functions's result.</typeparam>
        /// <param name="func">is the functor to call.</param>
        /// <param name="ctrl"> the Control the function is logically bound to.</param>
        /// <param name="arg">The first argument to the function.</param>
        public static R Invoke<T, R>(Functor<T, R> func, Control ctrl, T arg)
        {
            if (func != null)
            {
                if (ctrl.InvokeRequired)
                {
                    return (R)ctrl.Invoke(func, arg);
                }
                else
                {
                    return func(arg);
                }
            }
            else
            {
                return default(R);
            }
        }

        /// <summary>
        /// Call the given delegate in the context of the thread the control was created in.
        /// This guarantess thread-safe calls to function that are not protected against concurrent access.
        /// </summary>
        /// <param name="del">the delegate to call</param>
        /// <param name="ctrl">the Control the function is logically bound to</param>
        /// <param name="args">arguments to the function</param>
        /// <returns>Object.</returns>
        public static object Invoke(Delegate del, Control ctrl, params object[] args)
        {
            if (del != null)
            {
                if (ctrl.InvokeRequired)
                {
                    return ctrl.Invoke(del, args);
                }
                else
                {
                    // On the owning thread the delegate runs through DynamicInvoke, so an
                    // exception it throws arrives wrapped in a TargetInvocationException.
                    return del.DynamicInvoke(args);
                }
            }
            else
            {
                return null;
            }
        }
    }
}
