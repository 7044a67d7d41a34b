/*
 * The standard wrapper, pairing a source forest with one of its nodes. The public constructor
 * builds the forest-level wrapper, whose node is default, and WrapEnumerable makes child wrappers
 * for the same forest. Every wrapper increments the forest's reference count when created and
 * decrements it in Dispose.
 */
using System.Collections.Generic;
using System.Linq;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.BasicDataStructures.Forest
{
    [ComVisible(false)]
    public sealed class DefaultWrapper<TSource>
        : BaseWrapper<TSource, DefaultWrapper<TSource>>
    {
        private readonly TSource current;
        private readonly IForest<TSource> forest;

        private DefaultWrapper(IForest<TSource> forest, TSource current)
        {
            this.forest = forest;
            this.current = current;
            DisposableBase.IncrementRefCounter(forest);
        }

        public DefaultWrapper(IForest<TSource> forest)
            :this(forest,default(TSource))
        { }

        public override IForest<TSource> ParentForest
        {
            get
            {
                return forest;
            }
        }

        public override TSource Unwrap
        {
            get
            {
                return current;
            }
        }

        protected override IEnumerable<DefaultWrapper<TSource>> WrapEnumerable(IEnumerable<TSource> elements)
        {
            // Select is lazy, so each enumeration creates fresh wrappers, and each one takes its
            // own forest reference.
            return elements.Select(e => new DefaultWrapper<TSource>(ParentForest, e));
        }

        public override string ToString()
        {
            return string.Format("{0}, {1}", ParentForest, Unwrap);
        }

        public override void Dispose()
        {
            // Balances the increment made in the private constructor.
            DisposableBase.DecrementRefCounter(ParentForest);
            base.Dispose();
        }
    }
}
