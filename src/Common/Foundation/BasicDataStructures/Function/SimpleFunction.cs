using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;

using torneTec.Common.Foundation.FundamentalTypes;
namespace torneTec.Common.Foundation.BasicDataStructures.Function
{
    /// <summary>
    /// This simple function implementation maps a target <see cref="IFunction&lt;TIn,TOut&gt;"/> to the
    /// source's  <see cref="IFunction&lt;TIn,TOut&gt;.Apply"/> method.
    /// </summary>
    /// <typeparam name="T">The type of the function variables.</typeparam>
    /// <typeparam name="R">The type of the function result.</typeparam>
    [ComVisible(false)]
    public class SimpleFunction<T, R> : FunctionBase <T, R>
    {
        #region IFunction<TIn,TOut> Members

        /// <summary>
        /// The function mapped to each <see cref="Apply"/> or <see cref="IsIn"/> operation.
        /// </summary>
        public Functor<T, R> Functor
        {
            get
            {
                return m_Functor;
            }
            set
            {
                // The setter goes through ReplaceAndReferenceCount instead of a plain assignment,
                // so assigning null releases the current functor; Dispose relies on this.
                ReplaceAndReferenceCount(ref m_Functor, value);
            }
        }
        /// <summary>
        /// Not checked for null; Apply and IsIn throw if it is null, for example after Dispose.
        /// </summary>
        private Functor<T, R> m_Functor;

        /// <summary>
        /// The function mapped to each <see cref="GetRelatedBackward"/> operation.
        /// </summary>
        public Functor<R, IEnumerable<T>> GetRelatedBackwardFunctor
        {
            get
            {
                return m_GetRelatedBackwardFunctor;
            }
            set
            {
                // Reference-counted the same way as Functor.
                ReplaceAndReferenceCount(ref m_GetRelatedBackwardFunctor, value);
            }
        }
        private Functor<R, IEnumerable<T>> m_GetRelatedBackwardFunctor;

        /// <summary>
        /// The function evaluated by the <see cref="PreSet"/> property.
        /// </summary>
        public Functor<IEnumerable<T>> PreSetFunctor
        {
            get
            {
                return m_PreSetFunctor;
            }
            set
            {
                // Unlike Functor, the set functors are assigned directly and not cleared by
                // Dispose.
                m_PreSetFunctor = value;
            }
        }
        private Functor<IEnumerable<T>> m_PreSetFunctor;

        /// <summary>
        /// The function evaluated by the <see cref="PostSet"/> property.
        /// </summary>
        public Functor<IEnumerable<R>> PostSetFunctor
        {
            get
            {
                return m_PostSetFunctor;
            }
            set
            {
                m_PostSetFunctor = value;
            }
        }
        private Functor<IEnumerable<R>> m_PostSetFunctor;

        /// <summary>
        /// Constructor using a <see cref="Functor"/>.
        /// </summary>
        public SimpleFunction(Functor<T, R> f)
        {
            // Assigned through the property so the reference counting also applies to the initial
            // functor.
            Functor = f;
        }

        /// <summary>
        /// Implements <see cref="IFunction&lt;TIn,TOut&gt;"/>.
        /// </summary>
        public override R Apply(T t)
        {
            // Calls the delegate directly, skipping any virtual dispatch through the base class.
            return Functor(t);
        }

        /// <summary>
        /// Determines wether the given parameter is valid for the given syntactical parameter specification.
        /// </summary>
        public override Bool3 IsIn(T t, R r)
        {
            // Overridden to call the functor directly; otherwise the same null-aware comparison as
            // the base IsIn.
            R r1 = Functor(t);
            if (r1 == null)
                return new Bool3(r == null);
            return new Bool3(r1.Equals(r));
        }

        /// <summary>
        /// Returns the preset of the function as enumeration of all elements of type <see cref="T"/>
        /// that can be applied correctly on the function. Returns <code>null</code> if the preset
        /// cannot be determined.
        /// Overriding the property is necessary if <see cref="IsIn"/> method is expected to work correctly.
        /// </summary>
        public override IEnumerable<T> PreSet
        {
            get
            {
                // A missing functor gives null, meaning the preset is unknown.
                if (PreSetFunctor != null)
                    return PreSetFunctor();
                return null;
            }
        }

        /// <summary>
        /// Returns the postset of the function as enumeration of all elements of type <see cref="R"/>
        /// that can be returned by the function due to its creation process.
        /// In some cases the post set canot be determined. For instance if it has to be evaluated dynamically
        /// by an evaluation function or expression owned by the <see cref="IFunction&lt;TIn,TOut&gt;"/> .
        /// This kind of property is usually determined by the creator of the <see cref="IFunction&lt;TIn,TOut&gt;"/> .
        /// In this cases the method should return <code>null</code>. Note that existing implementations usually return
        /// an enumeration (that may be a sequence) that contain all return values witch are accessible up to now.
        /// </summary>
        public override IEnumerable<R> PostSet
        {
            get
            {
                // Same null rule as PreSet.
                if (PostSetFunctor != null)
                    return PostSetFunctor();
                return null;
            }
        }

        /// <summary>
        /// Returns the source of the function as enumeration of all elements of type <see cref="T"/>
        /// that can be returned by the function that must map to the given function value of type <see cref="R"/>.
        /// </summary>
        public override IEnumerable<T> GetRelatedBackward(R r)
        {
            // Without a backward functor the result is null, matching the base class.
            if (GetRelatedBackwardFunctor != null)
                return GetRelatedBackwardFunctor(r);
            return null;
        }

        #endregion

        #region Disposable Members

        /// <summary>
        /// Implements <see cref="DisposableBase" />.
        /// </summary>
        public override void Dispose()
        {
            // The base class is disposed first, then the reference-counted functors are released
            // by setting them to null.
            base.Dispose();
            Functor = null;
            GetRelatedBackwardFunctor = null;
        }
        #endregion
    }
}
