using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructures.Function
{
    /// <summary>
    /// The base type for all function classes. Can be used as helpfull base class for other function classes.
    /// </summary>
    /// <typeparam name="TIn">The type of the function's function parameters.</typeparam>
    /// <typeparam name="TOut">The type of the function's return values.</typeparam>
    [ComVisible(false)]
    public abstract class FunctionBase<TIn, TOut> : DisposableBase, IFunction<TIn, TOut>, IRelation<TIn, TOut>
    {
        #region IFunction<TIn, TOut> Members

        /// <summary>
        /// Implements <see cref="IFunction&lt;TIn,TOut&gt;"/>.
        /// </summary>
        public abstract TOut Apply(TIn t);

        /// <summary>
        /// Implements <see cref="IFunction&lt;TIn,TOut&gt;"/> for multiple elements.
        /// Uses the function's <see cref="IFunction&lt;TIn,TOut&gt;.Apply"/> operation.
        /// May be overridden for more specific implementation of the multiple element function.
        /// </summary>
        public virtual IEnumerable<TOut> Apply(IEnumerable<TIn> eN)
        {
            // Deferred by yield: nothing, not even a null check of eN, runs until the result is
            // enumerated, and each element is mapped only when it is reached. Enumerating twice
            // calls Apply twice per element.
            foreach (TIn t in eN)
                yield return Apply(t);
        }

        /// <summary>
        /// Determines wether the given parameter is valid for the given syntactical parameter specification.
        /// </summary>
        public virtual Bool3 IsIn(TIn t1, TOut t2)
        {
            // Comparison is made on the computed result, so IsIn costs one Apply call; r1 is
            // tested first because calling Equals on a null result would throw.
            TOut r1 = Apply(t1);
            if (r1 == null)
                return new Bool3(t2 == null);
            // Relies on TOut's Equals; reference types without an override compare by identity, so
            // an equal but distinct object gives false.
            return new Bool3(r1.Equals(t2));
        }

        /// <summary>
        /// Determines wether the given parameter is valid for the given syntactical parameter specification.
        /// Uses the function's <see cref="IFunction&lt;TIn,TOut&gt;.IsIn(TIn, TOut)"/> operation.
        /// </summary>
        public virtual Bool3 IsIn(Pair<TIn, TOut> v)
        {
            // Routes the pair form through the two-argument overload so overriding that one
            // overload changes both.
            return IsIn(v.First, v.Second);
        }

        /// <summary>
        /// Determines wether the given parameters satisfy the function's syntactical properties.
        /// May be overridden for more specific implementation of the multiple element function.
        /// </summary>
        public virtual IEnumerable<Bool3> IsIn(IEnumerable<Pair<TIn, TOut>> eN)
        {
            // Also deferred; each pair is checked only as the sequence is enumerated.
            foreach (Pair<TIn, TOut> v in eN)
                yield return IsIn(v);
        }

        /// <summary>
        /// Returns the preset of the function as enumeration of all elements of type <see cref="TIn"/>
        /// that can be applied correctly on the function. Returns <code>null</code> if the preset
        /// cannot be determined.
        /// Overriding the property is necessary if <see cref="IsIn"/> method is expected to work correctly.
        /// </summary>
        public virtual IEnumerable<TIn> PreSet
        {
            // Null means the preset is unknown, not empty; callers must tell the two apart.
            get { return null; }
        }

        /// <summary>
        /// Returns the postset of the function as enumeration of all elements of type <see cref="TOut"/>
        /// that can be returned by the function due to its creation process.
        /// In some cases the post set canot be determined. For instance if it has to be evaluated dynamically
        /// by an evaluation function or expression owned by the <see cref="IFunction&lt;TIn,TOut&gt;"/> .
        /// This kind of property is usually determined by the creator of the <see cref="IFunction&lt;TIn,TOut&gt;"/> .
        /// In this cases the method should return <code>null</code>. Note that existing implementations usually return
        /// an enumeration (that may be a sequence) that contain all return values witch are accessible up to now.
        /// </summary>
        public virtual IEnumerable<TOut> PostSet
        {
            // Null means unknown, as with PreSet.
            get { return null; }
        }

        /// <summary>
        /// Gets all <see cref="TOut" /> instances, that are related to a given instance
        /// of <see cref="TIn" />. In mathematical terms the target elements of the function with name
        /// <code>f(t)</code> have to be returned with one instruction <code>yield return f(t)</code>.
        /// </summary>
        public virtual IEnumerable<TOut> GetRelatedForward(TIn t)
        {
            // A function relates each input to exactly one output, so the forward sequence always
            // has one element.
            yield return Apply(t);
        }

        /// <summary>
        /// Gets all <see cref="TIn" /> instances, that are related to a given instance of <see cref="TOut" />.
        /// Returns <code>null</code> unless overridden.
        /// </summary>
        public virtual IEnumerable<TIn> GetRelatedBackward(TOut t)
        {
            // Null, not an empty sequence, is returned so callers can tell "not supported" from
            // "no inputs".
            return null;
        }

        #endregion
    }
}
