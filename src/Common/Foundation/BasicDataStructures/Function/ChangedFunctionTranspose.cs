/*
 * Lifts a boolean function on TTransposed to one on T: a T value maps to true when any TTransposed
 * it relates to forward does. Backward lookups take the inner function's pre-image and map it back
 * through the relation. If either collaborator is null, Apply returns true and GetRelatedBackward
 * returns null.
 */
namespace torneTec.Common.Foundation.BasicDataStructures.Function
{
    using torneTec.Common.Foundation.BasicDataStructureInterfaces;

    using System.Runtime.InteropServices;

    [ComVisible(false)]
    public sealed class ChangedFunctionTranspose<T, TTransposed> : FunctionBase<T, bool>
    {
        private readonly IFunction<TTransposed, bool> function;
        private readonly IRelation<T, TTransposed> transpose;

        public ChangedFunctionTranspose(IFunction<TTransposed, bool> function,
                                        IRelation<T, TTransposed> transpose)
        {
                this.function = function;
                this.transpose = transpose;
        }

        public override bool Apply(T t)
        {
            if (function == null || transpose == null)
            {
                return true;
            }
            var related = transpose.GetRelatedForward(t);

            // Stops at the first related value that maps to true; an empty related set yields
            // false.
            foreach (TTransposed r in related)
            {
                if (function.Apply(r))
                {
                    return true;
                }
            }
            return false;
        }

        public override System.Collections.Generic.IEnumerable<T> GetRelatedBackward(bool t)
        {
            if (function == null || transpose == null)
            {
                return null;
            }
            var relatedBackwardTransposed = function.GetRelatedBackward(t);
            if (relatedBackwardTransposed == null)
            {
                // A null pre-image is passed on as null instead of being enumerated.
                return null;
            }

            return GetRelatedBackward(relatedBackwardTransposed);
        }

        /// <summary>
        /// Evaluated lazily; a T reached from several TTransposed values is yielded once per value.
        /// </summary>
        private System.Collections.Generic.IEnumerable<T> GetRelatedBackward(System.Collections.Generic.IEnumerable<TTransposed> relatedBackwardTransposed)
        {
            foreach (var bt in relatedBackwardTransposed)
            {
                foreach (var b in transpose.GetRelatedBackward(bt))
                {
                    yield return b;
                }
            }
        }

    } // end of class ChangedFunctionTranspose
} // end of namespace torneTec.Common.Foundation.BasicDataStructures.Function
