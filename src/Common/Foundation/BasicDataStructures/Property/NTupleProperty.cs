using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
      
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructures.Property
{
    /// <summary>
    /// Aggregate a list<T, M> list of IProperties<T, M> into one property of <T, NTuple<M>>
    /// </summary>
    [ComVisible(false)]
    public class NTupleProperty<T, M, R> : SimpleProperty<T, R>
    {
        #region Local Variables
        private List<IProperty<T, M>> m_Properties;
        #endregion
        #region Init Properties

        /// <summary>
        /// Adds a single property. This is a convenience method: a single property P can be changed into
        /// an NTuple-Property by
        /// 
        /// P = new NTupleProperty<T, M>();
        /// 
        /// P.AddProperty(...);
        /// </summary>
        /// <param name="p">The property to add.</param>
        public void AddProperty(IProperty<T, M> p)
        {
            if (p == null)
                return;
            AddProperties(new IProperty<T, M>[] { p });
        }

        /// <summary>
        /// Appends the given properties (null entries are skipped); while connected they are
        /// subscribed at once.
        /// </summary>
        public void AddProperties(IEnumerable<IProperty<T, M>> eN)
        {
            if (eN == null)
                return;
            foreach (var p in eN)
            {
                if (p == null)
                    continue;
                m_Properties.Add(p);
                if (ChangedWrapper.HasEventHandlers)
                    p.Changed += PropertyEventHandler;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NTupleProperty&lt;T,M,R&gt;"/> class.
        /// </summary>
        public NTupleProperty()
            :
            this(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NTupleProperty&lt;T,M,R&gt;"/> class.
        /// </summary>
        /// <param name="eN">The e N.</param>
        public NTupleProperty(IEnumerable<IProperty<T, M>> eN)
        {
            m_Properties = new List<IProperty<T, M>>();
            AddProperties(eN);

            SetGetterFunction(Apply);
            SetSetterFunction(SetValue);
            SetSettableFunction(IsSettable);
            // Handlers are attached to the child properties only through ChangedWrapper's connect
            // and unconnect functors. Any change in a child raises a change on the whole tuple.
            ChangedWrapper.ConnectFunctor = delegate(object o)
                                                {
                                                    foreach (var property in m_Properties)
                                                    {
                                                        property.Changed +=
                                                            PropertyEventHandler;
                                                    }
                                                };
            ChangedWrapper.UnConnectFunctor = delegate(object o)
                                                  {
                                                      foreach (var property in m_Properties)
                                                      {
                                                          property.Changed -=
                                                              PropertyEventHandler;
                                                      }
                                                  };

        }

        #region Public methods and Private helper methods
        /// <summary>
        /// Applies the specified node and returns the result in a NTuple
        /// </summary>
        /// <param name="t">The node.</param>
        private R Apply(T t)
        {
            NTuple<M> n = new NTuple<M>();
            foreach (var p in m_Properties)
            {
                // A missing property or getter still adds a default entry, so tuple positions stay
                // aligned with m_Properties.
                if (p == null)
                {
                    n.Add(default(M));
                    continue;
                }
                IFunction<T, M> func = p.GetterFunction;
                if (func == null)
                {
                    n.Add(default(M));
                    continue;
                }
                n.Add(func.Apply(t));
            }
            // The cast goes through object, so an R that is not compatible with NTuple<M> throws
            // an InvalidCastException at run time.
            return (R)(object)n;
        }
        /// <summary>
        /// sets a NTuple within the NTupleProperty
        /// </summary>
        /// <param name="p">The node and the NTuple to set.</param>
        private bool SetValue(Pair<T, R> p)
        {
            NTuple<M> nt = p.Second as NTuple<M>;
            if (nt == null)
                return false;
            // The tuple must have exactly one value per property. Otherwise nothing is set.
            if (m_Properties.Count != nt.Count)
                return false;

            // All setters are collected before any is called. If one property has no setter,
            // nothing is written at all.
            List<IFunction<Pair<T,M>,bool>> funcs = new List<IFunction<Pair<T,M>,bool>>();
            foreach (var v in m_Properties)
            {
                if (v.SetterFunction == null)
                    return false;
                funcs.Add(v.SetterFunction);
            }

            var valueEnumerator = nt.ValueList.GetEnumerator();
            var ret = true;
            var t = p.First;
            foreach (var func in funcs)
            {
                valueEnumerator.MoveNext();
                // The setters keep running after one fails, so the other values are still written.
                // The result is true only if every setter succeeded.
                ret &= func.Apply(new Pair<T, M>(t, valueEnumerator.Current));
            }

            return ret;
        }
        /// <summary>
        /// Determines whether [is settable] [the specified t].
        /// </summary>
        /// <param name="t">The t.</param>
        /// <returns>
        ///   <c>true</c> if [is settable] [the specified t]; otherwise, <c>false</c>.
        /// </returns>
        private Bool3 IsSettable(T t)
        {
            Bool3 bOk = new Bool3(true);
            foreach (var p in m_Properties)
            {
                // A property without a settable function counts as settable only if it has a
                // setter.
                IFunction<T, Bool3> sF = p.SettableFunction;
                if (sF != null)
                {
                    // The results are combined with the Bool3 AND, and the loop stops at the first
                    // definite false. An unknown result carries through to the end.
                    bOk &= sF.Apply(t);
                    if (bOk.IsFalse)
                        return bOk;
                    continue;
                }
                if (p.SetterFunction == null)
                    return Bool3.False;
            }
            return bOk;
        }
        /// <summary>
        /// A change of a property changes the total value.
        /// </summary>
        /// <param name="prop">The prop.</param>
        /// <param name="eA">The PropertyChangedEventArgs.</param>
        private void PropertyEventHandler(object prop, PropertyChangedEventArgs<T, M> eA)
        {
            RaiseEvent(null);
        }
        #endregion
        #endregion
    }
}
