namespace torneTec.Common.Foundation.BasicDataStructures.Containers
{
	#region Using directives

    using System;
    using System.Collections.Generic;

    using torneTec.Common.Foundation.BasicDataStructureInterfaces;

    #endregion
    
	/// <summary>
	/// The purpose of this class is to extend an existing set with functionality from an other set.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class ExtensionSet<T, R> : SetBase<T>
	{
		#region Members

		/// <summary>
		/// This is the set (per default the empty set) which will be extended by baseSet.
		/// </summary>
		private Set<T> extensionSet;


		/// <summary>
		/// Currently no copy of the readSetcorresponding item is done in this class, all modification go into the encapsuled
		/// readSet directly!
		/// This readSet will be added into m_ExtensionSet for all read-only access.
		/// </summary>
		private IReadSet<R> baseReadSet;


		/// <summary>
		/// Holds the ChangeSet interface of the m_BaseReadSet.
		/// </summary>
		private IChangeSet<R> baseChangeSet;

		/// <summary>
		/// For internal conversion.
		/// </summary>
		private FunctorO<R, T, bool> toConversion;

		/// <summary>
		/// For internal conversion.
		/// </summary>
		private FunctorO<T, R, bool> fromConversion;


		/// <summary>
		/// Transaction status flag.
		/// </summary>
		private bool inTransaction;
		#endregion


		#region Methods

		#region private

		/// <summary>
		/// Reacts on change-events of the encapsulated ChangeSet.
		/// </summary>
		private static void EventHandler(IReadSet<R> bRS, ReadSetChangedEventArgs<R> eA, ExtensionSet<T, R> eS)
		{
			// Events from the base set are swallowed during a transaction, so EndTransaction
			// raises exactly one change event at the end.
			if (eS.inTransaction)
			{
				// During an ongoing transaction the unified ChangeSet should not emit a
				// change event as long as the ChangeSet itself is not modified. In context to the
				// Smart* DataStructures an atomic behaviour of transactions is required, which means
				// that at most one event is allowed per Transaction and this event should come at
				// the end. This event will be raised by method EndTransaction(). At this time
				// the transaction flag becomes reseted.
				return;
			}
            // The base set's event arguments are not passed on. Listeners receive null and must
            // re-read the set.
            eS.RaiseEvent(null);
		}

		#endregion


		#region public

        #region ctor
        /// <summary>
        /// Constructs the extension set with default extension type.
        /// </summary>
        /// <param name="extensionSet">
        /// The set to extend. When an extensionSet is no longer shared by other ExtensionSets 
        /// it holds its basic functionality.
        /// </param>
        /// <param name="baseReadSet"></param>
        /// <param name="baseChangeSet"></param>
        /// <param name="toConversion">
        /// FunctorO&lt;systemTyp, baseTyp, bool&gt; to store an instance of systemTyp into baseTyp. The function should
        /// return true whenever the type may be store in baseTyp, otherwise elements of type systemTyp are stored in the extension set.
        /// </param>
        /// <param name="fromConversion">
        /// Functiono&lt;baseType, systemTyp, bool&gt; which is the inverse function of toConversion. It is used by the 
        /// enumerater, which will convert each object from the baseReadSet into an object suitable for the extension set.
        /// </param>
        public ExtensionSet(Set<T> extensionSet, IReadSet<R> baseReadSet, IChangeSet<R> baseChangeSet,
            FunctorO<R, T, bool> toConversion, FunctorO<T, R, bool> fromConversion)
        {
            // A null extensionSet is replaced by a new empty set. A set that is passed in is used
            // directly, so it may be shared with other instances.
            if (null != extensionSet)
            {
                this.extensionSet = extensionSet;
            }
            else
            {
                this.extensionSet = new Set<T>();
            }
            this.baseReadSet = baseReadSet;
            this.baseChangeSet = baseChangeSet;
            this.toConversion = toConversion;
            this.fromConversion = fromConversion;

            // create our event handler
            VoidFunctor<IReadSet<R>, ReadSetChangedEventArgs<R>> eventHandler =
                EventHandlerHelper.Create<IReadSet<R>, ReadSetChangedEventArgs<R>, ExtensionSet<T, R>>(EventHandler, this);

            // use the generated event of our encapsuled readSet for our own
            // changed event
            this.ChangedWrapper.SetConnectFunctors(
                delegate(object sender)
                {
                    // The base subscription is made only while this set's own Changed event has
                    // subscribers, and it is removed again with them.
                    baseReadSet.Changed += eventHandler;
                },
                delegate(object sender)
                {
                    baseReadSet.Changed -= eventHandler;
                });
        }
        #endregion
		#region ITransaction.. wrapper calls

		public override ITransactionInstance BeginReadTransaction()
		{
			return ((ITransaction)this.baseChangeSet).BeginReadTransaction();
		}
        
        public override bool BeginReadTransaction(TimeSpan tS, out ITransactionInstance tI)
		{
            return ((ITransaction)this.baseChangeSet).BeginReadTransaction(tS, out tI);
		}
        
		public override void BeginTransaction(bool undoRequested)
		{
			this.inTransaction = true;
			// The undo request is not forwarded. The base transaction always starts without undo.
			this.baseChangeSet.BeginTransaction(false);
		}
        
		public override ITransactionInstance BeginWriteTransaction()
		{
			return ((ITransaction)this.baseChangeSet).BeginWriteTransaction();
		}
        
        public override bool BeginWriteTransaction(TimeSpan tS, out ITransactionInstance tI)
		{
            return ((ITransaction)this.baseChangeSet).BeginWriteTransaction(tS, out tI);
		}
		
		public override IUndo EndTransaction()
		{
			try
			{
				// If the base EndTransaction throws, no change event is raised, but the finally
				// block still clears the transaction flag.
				this.baseChangeSet.EndTransaction();

				// delayed Changedevent-realesetest
                RaiseEvent(null);
				
				// transaction not supported
				return null;
			}
			finally
			{
				this.inTransaction = false;
			}
		}
		
		public override void EndReadTransaction(ITransactionInstance tI)
		{
			this.baseChangeSet.EndReadTransaction(tI);
		}
		
		public override void EndWriteTransaction(ITransactionInstance tI)
		{
			this.baseChangeSet.EndWriteTransaction(tI);
		}
		
		#endregion ITransaction.. wrapper calls


        #region SetBase methods

        #region Member Methods
        /// <summary>
        /// Routing depends only on toConversion. Items that convert go to the base set and all
        /// others go to the extension set, so each item lives in exactly one of them.
        /// </summary>
        public override void ForceAdd(T t)
        {
            R r;
            if (this.toConversion(out r, t))
            {
                baseChangeSet.Add(r);
            }
            else 
            {
                extensionSet.ForceAdd(t);
            }
        }


        public override void ClearHelper()
        {
            this.baseChangeSet.Clear();
            this.extensionSet.Clear();
        }

        /// <summary>
        /// Adds the item according to the Set-behaviour.
        /// </summary>
        /// <param name="t"></param>
        public override bool AddHelper(T t)
        {
            // try to store the given element in the encapsulated baseReadSet, too
            R r;
            // The same routing as IsIn and RemoveHelper must be used here, or an added item could
            // not be found or removed afterwards.
            if (this.toConversion(out r, t))
            {
                this.baseChangeSet.Add(r);
            }
            else
            {
                this.extensionSet.Add(t);
            }
            // Always reports success, even if the item was already present.
            return true;
        }


        /// <summary>
        /// Removes the item according to the Set-behaviour. The internal sets must be consistent. Hence
        /// if an item exists in one of those sets it should not exist in the other one.
        /// </summary>
        /// <param name="t"></param>
        public override bool RemoveHelper(T t)
        {
            // remove assigned element from baseSet (if assigned) of from extensionSet

            R r;
            // Removal goes only to the set that toConversion picks for the item. An item placed
            // elsewhere by other means is not removed.
            if (this.toConversion(out r, t))
            {
                this.baseChangeSet.Remove(r);
            }
            else
            {
                this.extensionSet.Remove(t);
            }
            return true;
        }

        #endregion

        #region Properties

        /// <summary>
        /// read-only count matebase
        /// </summary>
        public override long Count
        {
            get
            {
                // The sum is correct only if no item is counted in both sets, which the routing in
                // AddHelper keeps true.
                return this.baseReadSet.Count + this.extensionSet.Count;
            }
        }

        #endregion
 
        #region IReadSet<T> Members

        public override bool IsIn(T t)
        {
            R r;
            if (this.toConversion(out r, t))
            {
                return this.baseReadSet.IsIn(r);
            }
            return this.extensionSet.IsIn(t);
        }

        #endregion
        #endregion


        #region IEnumerable<T> Members

        /// <summary>
        /// Returns unique based on Set Equality comparer for primitive items.
        /// </summary>
        /// <returns></returns>
        public override IEnumerator<T> GetEnumerator()
        {
            // Extension items come first, then the base items. Base items that fromConversion
            // rejects are skipped, so the number of items enumerated can be lower than Count.
            foreach (T t in this.extensionSet)
            {
                yield return t;
            }

            foreach (R r in this.baseReadSet)
            {
                T t;
                // fromConversion should invert toConversion. Otherwise enumerated items may not
                // pass IsIn.
                if (this.fromConversion(out t, r))
                {
                    yield return t;
                }
            }
        }

        #endregion

        #endregion
		#endregion
	}
}
