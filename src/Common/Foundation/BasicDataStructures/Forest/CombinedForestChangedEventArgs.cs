/*
 * Merges several forest change events into one. Top nodes count as changed if any input says so or
 * any input is null, which stands for "everything changed". ChildrenChanged and MetaDataChanged
 * are built as CombinedChangedFunction over each input's function, with null passed on for null
 * inputs. ChildrenAppended is always null, so appended-children detail is lost when events are
 * merged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Function;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.Common.Foundation.BasicDataStructures.Misc;

namespace torneTec.Common.Foundation.BasicDataStructures.Forest
{
    [ComVisible(false)]
    public sealed class CombinedForestChangedEventArgs<T>
        : ForestChangedEventArgs<T>
    {
        /// <summary>
        /// The sequence is stored as given and enumerated again on every TopNodesChanged read.
        /// </summary>
        private readonly IEnumerable<ForestChangedEventArgs<T>> forestChangedEventArgses;

        public CombinedForestChangedEventArgs(IEnumerable<ForestChangedEventArgs<T>> forestChangedEventArgses)
        {
            this.forestChangedEventArgses = forestChangedEventArgses;
            ChildrenChanged
                = new CombinedChangedFunction<T>(this.forestChangedEventArgses.Select(x => x == null ? null : x.ChildrenChanged));
            MetaDataChanged
                = new CombinedChangedFunction<T>(this.forestChangedEventArgses.Select(x => x == null ? null : x.MetaDataChanged));
        }

        public CombinedForestChangedEventArgs(params ForestChangedEventArgs<T>[] forestChangedEventArgses)
            : this((IEnumerable<ForestChangedEventArgs<T>>)forestChangedEventArgses)
        { }

        #region Implementation of ForestChangedEventArgs

        /// <summary>
        /// Indicates whether the top nodes have changed/or are new
        /// </summary>
        public override bool TopNodesChanged
        {
            get
            {
                // Example: inputs (null, args reporting false) give true because of the null
                // entry; an empty input gives false.
                return forestChangedEventArgses.Any(t => t == null || t.TopNodesChanged);
            }
        }

        /// <summary>
        /// Indicates which children have changed/or are new
        /// The list(youngest) at each position indicates the children that were appended at the end
        /// </summary>
        public override IFunction<T, Pair<int, IEnumerable<T>>> ChildrenAppended
        {
            // Returning null tells listeners no appended-children information is available for the
            // merged event.
            get { return null; }
        }

        /// <summary>
        /// Indicates which children have changed/or are new
        /// </summary>
        public override IFunction<T, Boolean> ChildrenChanged
        {
            get;
        }

        public override IFunction<T, bool> MetaDataChanged
        {
            get;
        }
        #endregion
    }
}
