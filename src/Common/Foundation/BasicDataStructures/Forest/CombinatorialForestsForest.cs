/*
 * Joins several source forests into one forest of wrappers. Each wrapper added through
 * AddWrappedForest becomes a top node, and children come from the wrapper's Elements: a
 * forest-level wrapper leads into its forest's top nodes, and deeper wrappers lead into their
 * node's children. TranslateProperty turns a property of source nodes into a property of wrappers.
 * Added wrappers are reference-counted, and Dispose releases them.
 */
using System.Collections.Generic;
using System.Linq;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Function;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.BasicDataStructures.Property;
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.BasicDataStructures.Forest
{
    [ComVisible(false)]
    public partial class CombinatorialForestsForest<TSource, TWrapper>
        : BasicForest<TWrapper> where TWrapper : BaseWrapper<TSource, TWrapper>
    {
        #region member
        private readonly IList<TWrapper> topNodes;
        #endregion member

        #region construction, destruction
        /// <summary>
        /// default ctor
        /// </summary>
        public CombinatorialForestsForest()
        {
            topNodes = new List<TWrapper>();
            // Connecting and disconnecting change events goes through ChangedWrapper to
            // ConnectToEvents and UnConnectFromEvents.
            this.ChangedWrapper.ConnectFunctor = ConnectToEvents;
            this.ChangedWrapper.UnConnectFunctor = UnConnectFromEvents;
        }
        #endregion construction, destruction

        #region public interface

        /// <summary>
        /// Wrappers are appended in call order with no duplicate check, so adding one twice lists
        /// it twice and increments its count twice; each increment is matched by Dispose.
        /// </summary>
        public void AddWrappedForest(TWrapper wrappedForest)
        {
            topNodes.Add(wrappedForest);
            DisposableBase.IncrementRefCounter(wrappedForest);
        }

        public IProperty<TWrapper, TResult> TranslateProperty<TResult>(IProperty<TSource, TResult> property)
        {
            return new SimpleProperty<TWrapper, TResult>
                {
                    GetterFunction
                        = new SimpleFunction<TWrapper, TResult>(wrapped => property.GetterFunction.Apply(wrapped.Unwrap))
                };
        }

        /// <summary>
        /// A wrapper whose Unwrap is default and that is one of this forest's top nodes stands for
        /// a whole forest, so it gets topNodePropertyValue of that forest; every other wrapper gets
        /// the source property of its unwrapped node.
        /// </summary>
        public IProperty<TWrapper, TResult> TranslateProperty<TResult>(IProperty<TSource, TResult> property, Functor<IForest<TSource>, TResult> topNodePropertyValue)
        {
            return new SimpleProperty<TWrapper, TResult>
                {
                    GetterFunction
                        = new SimpleFunction<TWrapper, TResult>(wrapped =>
                            {
                                var unwrapped = wrapped.Unwrap;
                                return Equals(unwrapped, default(TSource)) && IsTopNode(wrapped) 
                                    ? topNodePropertyValue(wrapped.ParentForest) 
                                    : property.GetterFunction.Apply(unwrapped);
                            })
                };
        }

        /// <summary>
        /// Only wrappers added through AddWrappedForest can match, because TopNodes is exactly that
        /// list.
        /// </summary>
        public bool IsTopNode(TWrapper wrapper)
        {
            return TopNodes.Any(topNode => wrapper == topNode);
        }
        #endregion public interface

        #region implementation

        public override void Dispose()
        {
            if (topNodes != null)
            {
                // Releases the references taken in AddWrappedForest before the list is emptied.
                DisposableBase.DecrementRefCounterList(topNodes);
                topNodes.Clear();
            }
            base.Dispose();
        }
        #endregion implementation

        #region Forest implementation

        ///<summary>
        ///TopNodes
        ///</summary>
        public override IEnumerable<TWrapper> TopNodes
        {
            get
            {
                return topNodes;
            }
        }

        public override IEnumerable<TWrapper> Children(TWrapper wrappedNode)
        {
            return wrappedNode.Elements;
        }

        /// <summary>
        /// Any stops at the first element, so only the first child is produced.
        /// </summary>
        public override bool IsLeaf(TWrapper wrappedNode)
        {
            return !wrappedNode.Elements.Any();
        }
        #endregion Forest implementation
    }
}
