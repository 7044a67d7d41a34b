using System;
using System.Linq;
using System.Runtime.InteropServices;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;

namespace torneTec.Common.Foundation.BasicDataStructures.Functor
{
    /// <summary>
    /// Class with some static functions that supports useful functor tasks
    /// </summary>
    [ComVisible(false)]
    public static class FunctorHelper
    {
        /// <summary>
        /// Generalizes a functor with unknown arguments that can only be applied for certain arguments by modifying it
        /// that all arguments are applied in the same way. Given functor is only applied to values that can be casted 
        /// to type T1.
        /// <br/> Only arguments of type T2 are allowed. defaultValueFunctor is 
        /// applied to arguments that are not of type T1. Result is modified such that it can be applied to arguments of T2
        /// </summary>
        /// <typeparam name="T1">Type of arguments that can be applied to given function</typeparam>
        /// <typeparam name="T2">Type of arguments that can be applied to result</typeparam>
        /// <typeparam name="R">Type of result If T1 cast is possible.</typeparam>
        /// <param name="f">functor of given type we want to generalize to other types</param>
        /// <param name="defaultValueFunctor">Functor that represents R for values of T2 if T2 cast to T1 is not possible</param>
        public static Functor<T2, R> GeneralizeFunctor<T1, T2, R>(Functor<T1, R> f, Functor<T2, R> defaultValueFunctor)
            where T1 : class
        {
            // A non-null T2 that is not a T1 goes to defaultValueFunctor. A null argument still
            // goes to f, with t1 null, so f must accept null.
            return delegate(T2 t2)
            {
                T1 t1 = t2 as T1;
                if (null == t1 && null != t2)
                {
                    return defaultValueFunctor(t2);
                }
                else
                {
                    return f(t1);
                }
            };
        }

        /// <summary>
        /// Generalizes a functor with unknown arguments that can only be applied for certain arguments by modifying it
        /// that all arguments are applied in the same way. Given functor is only applied to values that can be casted 
        /// to type T1.
        /// <br/> Only arguments of type T2 are allowed. defaultValueFunctor is 
        /// applied to arguments that are not of type T1. Result is modified such that it can be applied to arguments of T2
        /// Result of given functor f is modified using the convertFunctor which results in calling this function also
        /// changing its return type from R1 to R2.
        /// </summary>
        /// <typeparam name="T1">Type of arguments that can be applied to given function</typeparam>
        /// <typeparam name="T2">Type of arguments that can be applied to result</typeparam>
        /// <typeparam name="R1">Result type of the given functor</typeparam>
        /// <typeparam name="R2">Result type of the returned functor</typeparam>
        /// <param name="f">functor of given type we want to generalize to other types</param>
        /// <param name="convertFunctor">Functor that converts value of type R1 to type R2</param>
        /// <param name="defaultValueFunctor">Functor that represents R for values of T2 if T2 cast to T1 is not possible</param>
        public static Functor<T2, R2> GeneralizeFunctor<T1, T2, R1, R2>(Functor<T1, R1> f, Functor<R1, R2> convertFunctor, 
            Functor<T2, R2> defaultValueFunctor)
            where T1 : class
        {
            // A null argument reaches f as null and f's result is still converted. Only non-null
            // mismatches skip both and use defaultValueFunctor.
            return delegate(T2 t2)
            {
                T1 t1 = t2 as T1;
                if (null == t1 && null != t2)
                {
                    return defaultValueFunctor(t2);
                }
                else
                {
                    return convertFunctor(f(t1));
                }
            };
        }

        /// <summary>
        /// Returns a functor that returns the value of the public get accessor of the given
        /// property of the given object.
        /// </summary>
        /// <typeparam name="R">Type of the property value.</typeparam>
        /// <param name="propertyName">Name of property.</param>
        /// <param name="obj"><paramref name="obj"/> is the target object and is used to retrieve its type.</param>
        /// <returns>A functor that returns the value of the property of <paramref name="obj"/>.</returns>
        public static Functor<R> GetFunctorForProperty<R>(string propertyName, object obj)
        {
            // Uses the runtime type of obj, so obj must not be null.
            return GetFunctorForProperty<R>(propertyName, obj, obj.GetType());
        }

        /// <summary>
        /// Returns a functor that returns the value of the public get accessor of the given
        /// property of the given type, bound to the given object.
        /// </summary>
        /// <typeparam name="R">Type of the property value.</typeparam>
        /// <param name="propertyName">Name of property.</param>
        /// <param name="obj"><paramref name="obj"/> is used to retrieve the value.</param>
        /// <param name="type"><paramref name="type"/> Type of obj.</param>
        /// <returns>A functor that returns the value of the property of <paramref name="obj"/>.</returns>
        public static Functor<R> GetFunctorForProperty<R>(string propertyName, object obj, Type type)
        {
            // Throws if the type has no public property of that name or it has no public getter.
            // The delegate is bound to obj, so each call reads the current value.
            return (Functor<R>)Delegate.CreateDelegate(typeof(Functor<R>), obj, type.GetProperty(propertyName).GetGetMethod());
        }

    }
}
