/*
 * Adapts a ForestChangedEventArgs to the LevelledForestChangedEventArgs shape, so that a change
 * reported by a plain forest can be raised as a levelled-forest change. The wrapped arguments are
 * passed in once and are only read after that. TopNodesChanged, ChildrenChanged and
 * MetaDataChanged forward to them, while LevelledChildrenChanged and ChildrenAppended always
 * return null. A null wrapped argument is accepted: top nodes then count as changed and no
 * per-node function is given.
 */
using System;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;

using torneTec.Common.Foundation.FundamentalTypes;



namespace torneTec.Common.Foundation.BasicDataStructures.LevelledForest

{



    [Serializable]

    [System.Runtime.InteropServices.ComVisible(false)]

    public class ForestLevelledForestChangedEventArgs<T> : LevelledForestChangedEventArgs<T>

    {

        /// <summary>
        /// This is the source of every forwarded value and may be null; each property that reads it
        /// checks for null first.
        /// </summary>
        private ForestChangedEventArgs<T> m_ForestChangeEventArgs;





        /// <summary>

        /// The constructor.

        /// </summary>

        /// <param name="eA">Event argument of ForestChanged event.</param>

        public ForestLevelledForestChangedEventArgs (ForestChangedEventArgs<T> eA)

        {

            m_ForestChangeEventArgs = eA;

        }





        #region Properties

        #region IReadOnlyProperty Implementation



        /// <summary>

        /// There is no special access for LevelledProperties in Forest.

        /// </summary>

        public override IFunction<Pair<int, T>, bool> LevelledChildrenChanged 

        {

            get

            {

                // This is null whatever the wrapped arguments hold, so no level-and-node change
                // test is ever supplied.
                return null;

            }

        }



        /// <summary>

        /// Needs to be called once to initilaize index.

        /// </summary>

        public override bool TopNodesChanged 

        {

            get

            {

                if (m_ForestChangeEventArgs == null)

                {

                    // When there are no wrapped arguments, the change is reported against the top
                    // nodes, which is the widest change this type can report.
                    return true;

                }

                else

                {

                    return m_ForestChangeEventArgs.TopNodesChanged;

                }

            }

        }



        public override IFunction<T, Pair<int, System.Collections.Generic.IEnumerable<T>>> ChildrenAppended

        {

            get

            {

                // This is always null, so appended children are never reported, whatever the
                // wrapped arguments hold.
                return null;

            }

        }

        

        /// <summary>

        /// Initialize childs index, all levels

        /// </summary>

        public override IFunction<T, bool> ChildrenChanged

        {

            get

            {

                if (m_ForestChangeEventArgs == null)

                {

                    // Null here means that no per-node test is available; MetaDataChanged follows
                    // the same null rule.
                    return null;

                }

                else

                {

                    return m_ForestChangeEventArgs.ChildrenChanged;

                }

            }

        }

        

        public override IFunction<T, bool> MetaDataChanged

        {

            get

            {

                if (m_ForestChangeEventArgs == null)

                {

                    return null;

                }

                else

                {

                    return m_ForestChangeEventArgs.MetaDataChanged;

                }

            }

        }

        #endregion Properties

        #endregion Properties

    }

}
