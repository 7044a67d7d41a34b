using System;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
    /// <summary>
    /// Some static methods that wrap delegates around this functors.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class FunctorExtensions
    {
        /// <summary>
        /// Wraps a delegate around this functor.
        /// Caution: Making a delegate from this functor, makes no advantage albeit for using the add operator.
        /// </summary>
        public static Action ToAction(this VoidFunctor voidFunctor)
        {
            // Delegate.CreateDelegate binds to the functor's Target and Method, so the Action
            // calls the same method on the same instance; a static method has a null Target,
            // giving an unbound delegate.
            return (Action)Delegate.CreateDelegate(typeof(Action), voidFunctor.Target, voidFunctor.Method);
        }

        /// <summary>
        /// Wraps a delegate around this functor.
        /// Caution: Making a delegate from this functor, makes no advantage albeit for using the add operator.
        /// </summary>
        public static Func<R> ToFunc<R>(this Functor<R> functor)
        {
            // The cast succeeds only because the functor's method signature matches Func<R>; a
            // mismatch makes CreateDelegate throw an ArgumentException.
            return (Func<R>)Delegate.CreateDelegate(typeof(Func<R>), functor.Target, functor.Method);
        }

        /// <summary>
        /// Wraps a delegate around this functor.
        /// Caution: Making a delegate from this functor, makes no advantage albeit for using the add operator.
        /// </summary>
        public static Action<T> ToAction<T>(this VoidFunctor<T> voidFunctor)
        {
            // The created delegate is a fresh object, so removing it from an event by the original
            // functor instance does not match by reference, only by target and method.
            return (Action<T>)Delegate.CreateDelegate(typeof(Action<T>), voidFunctor.Target, voidFunctor.Method);
        }

        /// <summary>
        /// Wraps a delegate around this functor.
        /// Caution: Making a delegate from this functor, makes no advantage albeit for using the add operator.
        /// </summary>
        public static Func<T, R> ToFunc<T, R>(this Functor<T, R> functor)
        {
            // Only the first method is bound, since Method is taken from the last entry of an
            // invocation list; other methods on a combined functor are dropped.
            return (Func<T, R>)Delegate.CreateDelegate(typeof(Func<T, R>), functor.Target, functor.Method);
        }

        /// <summary>
        /// Wraps a delegate around this functor.
        /// Caution: Making a delegate from this functor, makes no advantage albeit for using the add operator.
        /// </summary>
        public static Action<T1, T2> ToAction<T1, T2>(this VoidFunctor<T1, T2> voidFunctor)
        {
            // The signature of the functor's method must equal Action<T1, T2>, or CreateDelegate
            // throws.
            return (Action<T1, T2>)Delegate.CreateDelegate(typeof(Action<T1, T2>), voidFunctor.Target, voidFunctor.Method);
        }
        
        /// <summary>
        /// Wraps a delegate around this functor.
        /// Caution: Making a delegate from this functor, makes no advantage albeit for using the add operator.
        /// </summary>
        public static Func<T1, T2, R> ToFunc<T1, T2, R>(this Functor<T1, T2, R> functor)
        {
            // Target and Method are reused, so the Func shares state with the functor's instance.
            return (Func<T1, T2, R>)Delegate.CreateDelegate(typeof(Func<T1, T2, R>), functor.Target, functor.Method);
        }

        /// <summary>
        /// Wraps a delegate around this functor.
        /// Caution: Making a delegate from this functor, makes no advantage albeit for using the add operator.
        /// </summary>
        public static Action<T1, T2, T3> ToAction<T1, T2, T3>(this VoidFunctor<T1, T2, T3> voidFunctor)
        {
            // Only the last method of a multicast functor survives this conversion.
            return (Action<T1, T2, T3>)Delegate.CreateDelegate(typeof(Action<T1, T2, T3>), voidFunctor.Target, voidFunctor.Method);
        }
        
        /// <summary>
        /// Wraps a delegate around this functor.
        /// Caution: Making a delegate from this functor, makes no advantage albeit for using the add operator.
        /// </summary>
        public static Func<T1, T2, T3, R> ToFunc<T1, T2, T3, R>(this Functor<T1, T2, T3, R> functor)
        {
            // Signature mismatches surface here as an ArgumentException, not at compile time.
            return (Func<T1, T2, T3, R>)Delegate.CreateDelegate(typeof(Func<T1, T2, T3, R>), functor.Target, functor.Method);
        }

        /// <summary>
        /// Wraps a delegate around this functor.
        /// Caution: Making a delegate from this functor, makes no advantage albeit for using the add operator.
        /// </summary>
        public static Action<T1, T2, T3, T4> ToAction<T1, T2, T3, T4>(this VoidFunctor<T1, T2, T3, T4> voidFunctor)
        {
            // Same binding rule as the other overloads: same instance, same method.
            return (Action<T1, T2, T3, T4>)Delegate.CreateDelegate(typeof(Action<T1, T2, T3, T4>), voidFunctor.Target, voidFunctor.Method);
        }
        
        /// <summary>
        /// Wraps a delegate around this functor.
        /// Caution: Making a delegate from this functor, makes no advantage albeit for using the add operator.
        /// </summary>
        public static Func<T1, T2, T3, T4, R> ToFunc<T1, T2, T3, T4, R>(this Functor<T1, T2, T3, T4, R> functor)
        {
            // Same binding rule as the other overloads: same instance, same method.
            return (Func<T1, T2, T3, T4, R>)Delegate.CreateDelegate(typeof(Func<T1, T2, T3, T4, R>), functor.Target, functor.Method);
        }
    }
}
