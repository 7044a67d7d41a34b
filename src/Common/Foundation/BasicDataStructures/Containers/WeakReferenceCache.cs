using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructures.Containers
{
    /// <summary>
    /// The idea to this class is to wrap a <see cref="Functor{T,R}"/> object in such a way that it
    /// stores the result of the funktor application for not anymore referenced values of type <see cref="T"/>. This
    /// storing is done via a dictionary where <see cref="WeakReference"/> objects are stored. When
    /// constructing the class the user has to provide a dictionary object that is describing the
    /// container class in that the weak references are stored. Clearing the cache has to be done
    /// outside of this class and one should take care to clear the cache container object only often
    /// enough, otherwise it could get very large without the possibility of being reduced in size.
    /// </summary>
    [ComVisible(false)]
    public class WeakReferenceCache<T, R> : DisposableBase, IFunction<T, R>, IRelation<T, R>, IDictionary<T, R> where R : class
    {
        /// <summary>
        /// Creates a cached version of a given functor.
        /// </summary>
        /// <param name="f">The functor to create a cached version for.</param>
        /// <returns>Returns the cached version of the functor.</returns>
        public static Functor<T, R> CreateCachedFunctor(Functor<T, R> f)
        {
            // The clearer is thrown away, so the cache of the returned functor can never be
            // emptied.
            VoidFunctor dummy;
            return CreateCachedFunctor(f, out dummy);
        }

        /// <summary>
        /// Creates the cached functor for a given functor.
        /// </summary>
        /// <param name="f">The actual functor instance to create a caching instance for.</param>
        /// <param name="cacheClearer">An output argument to a functor that is called
        /// when one wants to clear the internal cache.</param>
        /// <returns>The caching functor object.</returns>
        public static Functor<T, R> CreateCachedFunctor(Functor<T, R> f, out VoidFunctor cacheClearer)
        {
            // Dictionary uses the default key comparer, so T needs usable Equals and GetHashCode;
            // a null key throws.
            IDictionary<T, WeakReference<R>> cacheDictionary = new Dictionary<T, WeakReference<R>>();
            WeakReferenceCache<T, R> cache = new WeakReferenceCache<T, R>(f, cacheDictionary);
            // The lambda captures the cache, so the cache lives as long as either the clearer or
            // the returned functor is referenced.
            cacheClearer = (() => cache.Clear());
            return cache.Apply;
        }

        private readonly Functor<T, R> cached;
        private readonly IDictionary<T, WeakReference<R>> cacheDictionary;

        #region Constructor

        /// <summary>
        /// Constructs the class given a certain functor that is supposed to be wrapped by the weak
        /// cache and a certain dictionary object being responsible for the storage of the
        /// non-references.
        /// </summary>
        /// <param name="cached">The actual functor to be cached for.</param>
        /// <param name="cacheDictionary">The dictionary responsible for the storage.</param>
        private WeakReferenceCache(Functor<T, R> cached, IDictionary<T, WeakReference<R>> cacheDictionary)
        {
            this.cached = cached;
            this.cacheDictionary = cacheDictionary;
        }
        #endregion

        #region Implementation of IFunction<T,R>

        /// <summary>
        /// Applies a given value recently put in as an argument of the internal function to wrap.
        /// If the value for a given argument is already in the cache will just return that value,
        /// otherwise will apply the functor and register the received value directly in the internal
        /// store.
        /// </summary>
        /// <param name="t">The argument for which to run the internal functor.</param>
        /// <returns>The value of the internal functor for the to argument.</returns>
        public R Apply(T t)
        {
            R r;
            // An entry whose target has been collected counts as a miss, and the result is
            // recomputed.
            if (cacheDictionary.TryGetValue(t, out WeakReference<R> wr) && wr.TryGetTarget(out r))
            {
                return r;
            }

            // A null result is stored as well; its weak reference never yields a target, so every
            // call recomputes it.
            R res = cached(t);

            // Overwrites any dead entry for t, so the dictionary grows by at most one entry per
            // distinct argument.
            cacheDictionary[t] = new WeakReference<R>(res);
            return res;
        }

        /// <summary>
        /// Applies an enumeration of values recently put in as an argument of the internal function to wrap.
        /// If the values for a given argument are already in the cache will just return them, otherwise 
        /// will apply the functor and register the received values directly in the internal store.
        /// </summary>
        /// <param name="eN">The enumeration of arguments for which to run the internal functor.</param>
        /// <returns>The enumeration of the values of the internal functor for the to arguments.</returns>
        public IEnumerable<R> Apply(IEnumerable<T> eN)
        {
            // Lazy: nothing is computed or cached until the result is enumerated, and each
            // enumeration applies the functor again.
            return eN.Select(t => Apply(t));
        }
        #endregion

        #region Implementation of IRelation<T, R>

        /// <summary>
        /// Checks, whether a given image value is in relation to a given argument. In the case of a cache
        /// this is irrelevant and not supported.
        /// </summary>
        /// <param name="t1">The argument.</param>
        /// <param name="t2">The image value.</param>
        /// <returns>Never returns; always throws.</returns>
        public Bool3 IsIn(T t1, R t2)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Checks, whether a given pair consisting of an argument and an image is in the relation. In the case of a cache
        /// this is irrelevant and not supported.
        /// </summary>
        /// <param name="v">The pair of argument and image.</param>
        /// <returns>Never returns; always throws.</returns>
        public Bool3 IsIn(Pair<T, R> v)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Checks, whether a number of given values of a list fulfills a given relation. In the case of a cache
        /// this is irrelevant and not supported.
        /// </summary>
        /// <param name="eN">Enumeration of the values that should be checked against the cache relation.</param>
        /// <returns>Never returns; always throws.</returns>
        public IEnumerable<Bool3> IsIn(IEnumerable<Pair<T, R>> eN)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// return an enumeration of the preset of this relation; in the case of a cache this
        /// is not supported.
        /// </summary>
        public IEnumerable<T> PreSet
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// return an enumeration of the postset of this relation; in the case of a cache this
        /// is not supported.
        /// </summary>
        public IEnumerable<R> PostSet
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// returns an enumeration of all images of a given argument; in a cache this is not supported.
        /// </summary>
        /// <param name="t">the argument for which to get all images</param>
        /// <returns>enumeration of all images for <paramref name="t"/></returns>
        public IEnumerable<R> GetRelatedForward(T t)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// returns an enumeration of all arguments of a given image value; in a cache this is not supported.
        /// </summary>
        /// <param name="t">the image for which to get all arguments</param>
        /// <returns>enumeration of all arguments of <paramref name="t"/></returns>
        public IEnumerable<T> GetRelatedBackward(R t)
        {
            throw new NotSupportedException();
        }
        #endregion

        #region Implementation of IDictionary<T,R>
        public void Add(T key, R value)
        {
            throw new NotSupportedException();
        }

        public bool ContainsKey(T key)
        {
            throw new NotSupportedException();
        }

        public ICollection<T> Keys
        {
            get { throw new NotSupportedException(); }
        }

        public bool Remove(T key)
        {
            return cacheDictionary.Remove(key);
        }

        /// <summary>
        /// Unlike the indexer, this only looks into the cache and never runs the functor; a
        /// collected result gives false.
        /// </summary>
        public bool TryGetValue(T key, out R value)
        {
            if (!cacheDictionary.TryGetValue(key, out WeakReference<R> wr))
            {
                value = null;
                return false;
            }
            return wr.TryGetTarget(out value);
        }

        public ICollection<R> Values
        {
            get { throw new NotSupportedException(); }
        }

        public R this[T key]
        {
            // Reading through the indexer computes and caches missing values, so it never throws
            // KeyNotFoundException.
            get { return Apply(key); }
            set { throw new NotSupportedException(); }
        }

        public void Add(KeyValuePair<T, R> item)
        {
            throw new NotSupportedException();
        }

        public void Clear()
        {
            cacheDictionary.Clear();
        }

        public bool Contains(KeyValuePair<T, R> item)
        {
            throw new NotSupportedException();
        }

        public void CopyTo(KeyValuePair<T, R>[] array, int arrayIndex)
        {
            throw new NotSupportedException();
        }

        public int Count
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Reports read-only, yet Remove and Clear still change the cache.
        /// </summary>
        public bool IsReadOnly
        {
            get { return true; }
        }

        public bool Remove(KeyValuePair<T, R> item)
        {
            throw new NotSupportedException();
        }

        public IEnumerator<KeyValuePair<T, R>> GetEnumerator()
        {
            throw new NotSupportedException();
        }

        global::System.Collections.IEnumerator global::System.Collections.IEnumerable.GetEnumerator()
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
