namespace torneTec.Common.Foundation.BasicDataStructures.Containers
{
	#region Using directives

    using System;
    using System.Collections.Generic;

  	using torneTec.Common.Foundation.BasicDataStructureInterfaces;
    using torneTec.Common.Foundation.BasicDataStructures.Function;
    using torneTec.Common.Foundation.BasicDataStructures.Misc;
    using torneTec.Common.Foundation.BasicDataStructures.RevertableFunction;
    using torneTec.Common.Foundation.BasicDataStructures.Visitor;
    using torneTec.Common.Foundation.FundamentalTypes;
    
    using ArgumentNullException = System.ArgumentNullException;

	#endregion
    
	/// <summary>
	/// A dictionary is a pair (map, reverseMap) where both maps are "inverse" i.e. playing with both maps at the same time enforces
	/// that they have always such properties. Together with an IFunction (fct) map() becomes an IFunction, and reverseMap() a 
	/// IRevertableFunction; Further map() and reverseMap() operate more efficiently on tuples occuring as map. Finally a Dictionary
	/// holds all its visitor concered capabilities.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
    public class ExtendedDictionaryInjective<T, R> :
        DisposableBase,
		IRevertableFunction<T,R>
	{
		#region Members

		/// <summary>
		/// A dictionary is a pair (map, reverseMap) where both maps are "inverse" i.e. playing with both maps at the same time enforces
		/// that they have always such properties. In this case this property is only enforced for tuples explicitly added by calling
		/// this.Set(). Further map() and reverseMap() operate more efficiently on tuples occuring as map.
		/// </summary>
		private Dictionary<T, R> m_Map = null;

		/// <summary>
		/// Inverse of m_Map. Every pair written through Set() appears in both maps, so a key here
		/// is always a value in m_Map and the reverse.
		/// </summary>
		private Dictionary<R, T> m_ReverseMap = null;

		/// <summary>
		/// If this.map(t) is not specified the specified m_DefaultFct() will be called.
		/// </summary>
		private IFunction<T, R> m_DefaultFct = null;


		/// <summary>
		/// If a value could be found in the associated defaultFct what should be done? Should the value be returned or
		/// be returned an be cached?
		/// </summary>
		private bool m_CacheCalculatedValue = false;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public ExtendedDictionaryInjective()
            : this(null, null)
        {
            // empty
        }


        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="comparer1">Comparer for T values.</param>
        public ExtendedDictionaryInjective(IEqualityComparer<T> comparer1, IEqualityComparer<R> comparer2)
            : base()
        {
            // A null comparer makes Dictionary use EqualityComparer<T>.Default, which is what the
            // parameterless constructor relies on.
            this.m_Map = new Dictionary<T, R>(comparer1);
            this.m_ReverseMap = new Dictionary<R, T>(comparer2);
        }

		#endregion

        /// <summary>
        /// Function can immediately asked from out if a value is not "in".
        /// A save dynamic cast for the default function is done is the read access does not succed.
        /// </summary>
        public IFunction<T, R> DefaultFunction
        {
            get { return m_DefaultFct; }
            set { m_DefaultFct = value; }
        }


        /// <summary>
        /// Specialized IFunction via Functor
        /// </summary>
        /// <param name="defaultFunctor"></param>
        public void SetDefaultFunction(Functor<T, R> defaultFunctor)
        {
            SimpleFunction<T, R> help = new SimpleFunction<T, R>(defaultFunctor);
            DefaultFunction = help;
        }


        /// <summary>
        /// Specialized IRevertableFunction via Functor wrapper
        /// </summary>
        public void SetDefaultFunction(Functor<T, R> defaultFunctor,
          Functor<R, T> reverseDefaultFunctor)
        {
            SimpleRevertableFunction<T, R> help = new SimpleRevertableFunction<T, R>(defaultFunctor, reverseDefaultFunctor);
            DefaultFunction = help;
        }

        /// <summary>
        /// Cache already calcuted results from this property?
        /// </summary>
        public bool CacheCaculatedValue
        {
            get { return m_CacheCalculatedValue; }
            set { m_CacheCalculatedValue = value; }
        }
		
		/// <summary>
		/// Clears internal maps. It becomes smaller afterwards.
		/// </summary>
		public void Clear()
		{
			this.m_Map.Clear();
			this.m_ReverseMap.Clear();
		}


		/// <summary>
		/// Returns a value r of R for the given t of T.
		/// </summary>
		/// <param name="t"></param>
		/// <returns></returns>
		public R item(T t)
		{
			R value;
            

			// Stored pairs take precedence over the default function, so an explicit Set()
			// overrides a computed value for that key.
			if (this.m_Map.TryGetValue(t, out value))
			{
				return value;
			}

            IFunction<T, R> fct = this.DefaultFunction;
            if(fct == null)
            {
                // With no default function an unknown key yields default(R), for example null or
                // 0, which a caller cannot tell apart from a stored default(R).
                return default(R);
            } 
            value = fct.Apply(t);
            if(m_CacheCalculatedValue)
            {
                // Caching goes through Set(), so a computed value that is already paired with
                // another key steals that pairing. If f(1) and f(2) both give 5, caching f(2)
                // removes the pair (1,5).
                this[t] = value;
            }
            return value;
		}

		
		/// <summary>
		/// Returns a value r for the given t
		/// </summary>
		/// <param name="t"></param>
		/// <returns></returns>
		public R this[T t]
		{
			get
			{
				return this.item(t);
			}
			set
			{
                this.Set(t, value);
			}
		}
		
		
		/// <summary>
		/// Returns a t for the given r.
		/// </summary>
		/// <param name="r"></param>
		/// <returns></returns>
		public T Reverse(R r)
		{
			T value;
			// Only stored pairs are found here, plus computed ones if caching was on when they
			// were computed.
			if (this.m_ReverseMap.TryGetValue(r, out value))
			{
				return value;
			}
            
            // The reverse fallback works only when the default function is revertable, for example
            // one set through the two-functor SetDefaultFunction. Otherwise default(T) is
            // returned.
            IRevertableFunction<T, R> reverse = DefaultFunction as IRevertableFunction<T,R>;
            if (reverse != null)
            {
                return reverse.ReverseApply(r);
            }

            return default(T);
		}
		
		
		/// <summary>
		/// Returns all keys.
		/// </summary>
		public IEnumerable<T> Keys
		{
			get
			{
				return this.m_Map.Keys;
			}
		}
		
		
		/// <summary>
		/// Returns all values.
		/// </summary>
		public IEnumerable<R> Values
		{
			get
			{
                // Values are read from the reverse map's keys. Each distinct value appears once.
                return this.m_ReverseMap.Keys;
			}
		}
		
		
		/// <summary>
		/// Indicates if t is a key in the map.
		/// </summary>
		/// <param name="t"></param>
		/// <returns></returns>
		public bool ContainsKey(T t)
		{
            return this.m_Map.ContainsKey(t);
		}
		
		
		/// <summary>
		/// Indicates if r is a value in the map.
		/// </summary>
		/// <param name="r"></param>
		/// <returns></returns>
		public bool ContainsValue(R r)
		{
            return this.m_ReverseMap.ContainsKey(r);
		}
		
		
		/// <summary>
		/// Sets values t and r into the dictionary.
		/// All internal nodes affected by the setting are deleted.
		/// </summary>
		/// <param name="t"></param>
		/// <param name="r"></param>
		/// <returns></returns>
		public bool Set(T t, R r)
		{
			// Remove existing mappings
			R oldValue;
			// The old value of t is released first so that it does not keep pointing back at t in
			// the reverse map.
			if (this.m_Map.TryGetValue(t, out oldValue))
            {
                this.m_ReverseMap.Remove(oldValue);
            }
            // Writing the forward entry before checking r matters when r was already paired with t
            // itself. The lookup then finds t and removes m_Map[t], so resetting an existing pair
            // (t,r) leaves r in the reverse map only.
            this.m_Map[t] = r;
			
			T oldKey;
            // If r already belonged to another key, that key is dropped so r keeps a single
            // preimage. Set(a,1) followed by Set(b,1) leaves only (b,1).
            if (this.m_ReverseMap.TryGetValue(r, out oldKey))
            {
                this.m_Map.Remove(oldKey);
            }
            this.m_ReverseMap[r] = t;
			
			// Always returns true. Overwriting is never reported as a failure.
			return true;
		}

        /// <summary>
        /// Sets values t and r into the dictionary.
        /// All internal nodes affected by the setting are deleted.
        /// </summary>
        public bool Set(Pair<T, R> p)
        {
            return Set(p.First, p.Second);
        }
		
		/// <summary>
		/// Removes t.
		/// </summary>
		/// <param name="t"></param>
		/// <returns></returns>
		public bool Remove(T t)
		{
			R r;
			if (!this.m_Map.TryGetValue(t, out r))
			{
				return false;
			}

            // Both maps are updated together so the one-to-one pairing stays intact.
            this.m_ReverseMap.Remove(r);
            return this.m_Map.Remove(t);
		}
		
		
		/// <summary>
		/// Removes r.
		/// </summary>
		/// <param name="r"></param>
		/// <returns></returns>
		public bool ReverseRemove(R r)
		{
			T t;
            if (!this.m_ReverseMap.TryGetValue(r, out t))
			{
				return false;
			}
            this.m_Map.Remove(t);
            this.m_ReverseMap.Remove(r);
            return true;
		}
		
		
		/// <summary>
		/// Gets a visitor on the given dictionary keys.
		/// </summary>
		/// <param name="visitor"></param>
		/// <returns></returns>
		public bool ApplyVisitorOnKeys(IVisitor<T> visitor)
		{
            if (visitor == null)
            {
                return true;
            }

            // The visitor stops the walk by returning false, and that false is passed on to the
            // caller. A null visitor counts as a completed walk.
            foreach (T value in this.m_Map.Keys)
            {
                if (!visitor.Visit(value))
                {
                    return false;
                }
            }

            return true;
		}
        
        
		/// <summary>
		/// Gets a visitor on the given dictionary values.
		/// </summary>
		/// <param name="visitor"></param>
		/// <returns></returns>
		public bool ApplyVisitorOnValues(IVisitor<R> visitor)
		{
            if (visitor == null)
            {
                return true;
            }

            // Values are taken from the forward map. They match the reverse map's keys as long as
            // the pairing holds.
            foreach (R value in this.m_Map.Values)
            {
                if (!visitor.Visit(value))
                {
                    return false;
                }
            }

            return true;
		}


        #region IReverseInjMap Members

        /// <summary>
        /// Returns the element p of T such that (p, element) is in the function.
        /// If there is already (0, element) or (1, element) those alternatives are chosen.
        /// Otherwise for multiple choices a possible value of T is returned without guarantees
        /// which one will be taken.
        /// </summary>
        public T ReverseApply(R r)
        {
            return Reverse(r);
        }

        /// <summary>
        /// Enumerable overload.
        /// </summary>
        public IEnumerable<T> ReverseApply(IEnumerable<R> eN)
        {
            foreach (R item in eN)
            {
                yield return ReverseApply(item);
            }
        }

        #endregion

        #region IFunction<T,R> Members

        /// <summary>
        /// Applies the given function with respect to the given argument.
        /// </summary>
        public R Apply(T t)
        {
            return this.item(t);
        }


        /// <summary>
        /// Enumerable allows a special but efficiently implemented operator "over" (o) among functions in the static
        /// context.
        /// </summary>
        /// <param name="eN"></param>
        /// <returns></returns>
        public IEnumerable<R> Apply(IEnumerable<T> eN)
        {
            foreach (T item in eN)
            {
                yield return Apply(item);
            }
        }

        #endregion

        #region IRelation<T,R> Members
	
		/// <summary>
        /// Tests if the given pair is in the relation.
        /// </summary>
        public Bool3 IsIn(T t, R r)
        {
            // Apply may fall back to the default function and may cache the result, so IsIn can
            // add entries. Apply is also evaluated twice when the result is not null.
            if (Apply(t) == null)
            {
                return new Bool3(r == null);
            }
            return new Bool3(Apply(t).Equals(r));
        }

        /// <summary>
        /// Returns true if the relation contains a pair (x,y) with  x.Equals(t) is true.
        /// </summary>
        public Bool3 IsIn(Pair<T, R> v)
        {
            return IsIn(v.First, v.Second);
        }

        /// <summary>
        /// Special enumerable version of IsIn(). In addition you will receive the found "y"(s) for "t".
        /// </summary>
        public IEnumerable<Bool3> IsIn(IEnumerable<Pair<T, R>> eN)
        {
            foreach (Pair<T, R> item in eN)
            {
                yield return IsIn(item);
            }
        }


		/// <summary>
        /// Returns the "forward" domain of the relation.
        /// </summary>
        public IEnumerable<T> PreSet
        {
            get { return Keys; }
        }

        /// <summary>
        /// Returns the "backward" domain of the relation.
        /// </summary>
        public IEnumerable<R> PostSet
        {
            get { return Values; }
        }


        /// <summary>
        /// Enumerates all items t in the relation with (item, t) in the relation.
        /// </summary>
        public IEnumerable<R> GetRelatedForward(T t)
        {
            // Always yields exactly one element, which is default(R) when nothing matches.
            yield return Apply(t);
        }

        /// <summary>
        /// Enumerates all items t in the relation with (t, item) in the relation.
        /// </summary>
        public IEnumerable<T> GetRelatedBackward(R r)
        {
            yield return ReverseApply(r);
        }

        #endregion

        /// <summary>
        /// Override disposable helper.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            // Fields are nulled after base disposal, so any later call on this instance throws
            // NullReferenceException.
            m_DefaultFct = null; // Enables GC to remove functions
            m_Map = null; 		 
            m_ReverseMap = null; 
        }
	}
}
