/*
 * Wraps one node of a source forest so that wrappers can serve as nodes of another forest. A
 * wrapper whose Unwrap equals the default value stands for the source forest itself.
 */
using System.Collections.Generic;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.BasicDataStructures.Forest
{
    [ComVisible(false)]
    public abstract class BaseWrapper<TSource, TResult>
        : DisposableBase where TResult : BaseWrapper<TSource, TResult>
    {
        public abstract TSource Unwrap { get; }
        public abstract IForest<TSource> ParentForest { get; }

        public IEnumerable<TResult> Elements
        {
            get
            {
                // A default Unwrap marks a wrapper of the whole forest, so its elements are the
                // forest's top nodes; otherwise they are the children of the wrapped node.
                return WrapEnumerable(
                    Equals(Unwrap, default(TSource)) 
                        ? ParentForest.TopNodes 
                        : ParentForest.Children(Unwrap));
            }
        }
        protected abstract IEnumerable<TResult> WrapEnumerable(IEnumerable<TSource> elements);
    }
}
