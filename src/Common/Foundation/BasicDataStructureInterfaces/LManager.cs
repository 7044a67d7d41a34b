/*
 * Holds static hooks for grouping named elements and applying, unapplying and describing those
 * groups, all supplied by startup code as functors. Group, ApplySimple, ApplyComplex, Unapply and
 * Description call those hooks, passing around the IDisposable handle that the group functor
 * returns. Some setters keep the first non-null functor and ignore later calls, while others
 * replace the current one each time. Unapply and Description tolerate a missing hook; Group,
 * ApplySimple and ApplyComplex throw NullReferenceException without one.
 */
using System;
using System.Collections.Generic;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
#pragma warning disable 1591
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class LManager
    {
        /// <summary>
        /// The four functors below are install-once: each setter assigns only while its field is
        /// still null.
        /// </summary>
        private static Functor<IEnumerable<string>, bool> checkAvailableFunctor;
        private static Functor<IEnumerable<string>, VoidFunctor<IEnumerable<string>>, IDisposable> pullFunctor;

        private static Functor<IEnumerable<string>> pulledFunctor;

        private static Functor<IEnumerable<string>, IEnumerable<string>> releaseFunctor;

        /// <summary>
        /// First call with a non-null functor wins. Passing null while the field is unset leaves it
        /// unset, so a later call can still install one.
        /// </summary>
        public static void SetCheckAvailableFunctor(Functor<IEnumerable<string>, bool> f)
        {
            if (checkAvailableFunctor == null)
            {
                checkAvailableFunctor = f;
            }
        }

        public static void SetPullFunctor(Functor<IEnumerable<string>, VoidFunctor<IEnumerable<string>>, IDisposable> f)
        {
            if (pullFunctor == null)
            {
                pullFunctor = f;
            }
        }

        public static void SetPulledFunctor(Functor<IEnumerable<string>> f)
        {
            if (pulledFunctor == null)
            {
                pulledFunctor = f;
            }
        }

        public static void SetReleaseFunctor(Functor<IEnumerable<string>, IEnumerable<string>> f)
        {
            if (releaseFunctor == null)
            {
                releaseFunctor = f;
            }
        }

        /// <summary>
        /// True once the group and simple-apply functors are both set. The complex-apply, unapply
        /// and description functors are not checked, so ApplyComplex can still throw when this is
        /// true.
        /// </summary>
        public static bool IsInitialized
        {
            get { return groupFunctor != null && applySimpleFunctor != null; }
        }

        private static Functor<IEnumerable<string>, VoidFunctor<IDisposable>, System.IDisposable> groupFunctor;

        private static Functor<System.IDisposable, bool> applySimpleFunctor;
        private static Functor<System.IDisposable, bool> applyComplexFunctor;

        private static VoidFunctor<System.IDisposable> unapplyFunctor;

        private static Functor<System.IDisposable, IEnumerable<string>> descriptionFunctor;

        /// <summary>
        /// Unlike the install-once setters above, this and the next three overwrite the current
        /// functor on every call, including with null.
        /// </summary>
        public static void SetGroupFunctor(Functor<IEnumerable<string>, VoidFunctor<IDisposable>, System.IDisposable> f)
        {
            groupFunctor = f;
        }

        public static void SetApplySimpleFunctor(Functor<IDisposable, bool> f)
        {
            applySimpleFunctor = f;
        }

        public static void SetApplyComplexFunctor(Functor<System.IDisposable, bool> f)
        {
            applyComplexFunctor = f;
        }

        public static void SetUnapplyComplexFunctor(VoidFunctor<IDisposable> f)
        {
            unapplyFunctor = f;
        }

        /// <summary>
        /// Install-once like the availability and pull functors. Only the first non-null functor is
        /// kept.
        /// </summary>
        public static void SetGetDescriptionFunctor(Functor<IDisposable, IEnumerable<string>> f)
        {
            if (descriptionFunctor == null)
            {
                descriptionFunctor = f;
            }
        }

        /// <summary>
        /// Attempts to allocate all the elements in the list. NOT GUARANTEED TO BE ATOMIC!!!
        /// Throws Exceptions when some elements are already allocated.
        /// </summary>
        /// <param name="eN"></param>
        public static IDisposable Group(VoidFunctor<IDisposable> callback, params string[] eN)
        {
            return Group1(callback, eN);
        }

        /// <summary>
        /// Forwards with the argument order reversed: the element names come first and the callback
        /// second. The returned IDisposable is the group handle that the Apply, Unapply and
        /// Description methods expect.
        /// </summary>
        public static IDisposable Group1(VoidFunctor<IDisposable> callback, IEnumerable<string> eN)
        {
            return groupFunctor(eN, callback);
        }

        public static bool ApplySimple(IDisposable group)
        {
            return applySimpleFunctor(group);
        }

        /// <summary>
        /// Throws NullReferenceException if SetApplyComplexFunctor was never called.
        /// </summary>
        public static bool ApplyComplex(IDisposable group)
        {
            return applyComplexFunctor(group);
        }

        /// <summary>
        /// Does nothing when no unapply functor is set, so callers need not check first.
        /// </summary>
        public static void Unapply(IDisposable group)
        {
            if (unapplyFunctor != null)
            {
                unapplyFunctor(group);
            }
        }

        /// <summary>
        /// Without a description functor, returns a new empty array rather than null, so callers
        /// can always enumerate the result.
        /// </summary>
        public static IEnumerable<string> Description(IDisposable group)
        {
            if (descriptionFunctor != null)
            {
                return descriptionFunctor(group);
            }
            return new string[] { };
        }
    }
#pragma warning restore
}
