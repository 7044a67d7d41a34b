/*
 * Turns a levelled forest, whose Children call needs a level as well as a value, into a plain
 * forest by encoding each level and value pair into one R node. Top nodes are encoded with level
 * 0. Children decodes a node back to its level and value, asks for children at that level, and
 * encodes them with the next level. DefaultEncode and DefaultDecode serve the case where R is
 * Pair<int, T>. Changes to the levelled forest are forwarded only while this forest's event has a
 * listener.
 */
using System.Collections;
using System.Collections.Generic;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructures.Forest {
	/// <typeparam name="T">Value type of levelled forest</typeparam>
	/// <typeparam name="R">Resulting forest type</typeparam>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class LevelledForestForest<T, R> : BasicForest<R>
	{
        private ILevelledForest<T> levelledForest;
        private Functor<int, T, R> encodeFunctor;
        private FunctorO<T, R, int> decodeFunctor;

        public static Pair<int, T> DefaultEncode(int level, T v)
        {
            return new Pair<int, T>(level, v);
        }

        /// <summary>
        /// The inverse of DefaultEncode: it writes the value to v and returns the level, matching
        /// how decodeFunctor is called in Children.
        /// </summary>
        public static int DefaultDecode(out T v, Pair<int, T> p)
        {
            v = p.Second;
            return p.First;
        }

        public LevelledForestForest(ILevelledForest<T> levelledForest, Functor<int, T, R> encodeFunctor, FunctorO<T, R, int> decodeFunctor)
		{
            this.levelledForest = levelledForest;
            this.encodeFunctor = encodeFunctor;
            this.decodeFunctor = decodeFunctor;
            // Each change from the levelled forest is re-raised here with null args.
            ChangedWrapper.ConnectFunctor = b => {
                levelledForest.Changed += LevelledForestEventHandler;
            };
            ChangedWrapper.UnConnectFunctor = b => {
                levelledForest.Changed -= LevelledForestEventHandler;
            };
		}

        void LevelledForestEventHandler(ILevelledForest<T> sender, LevelledForestChangedEventArgs<T> e)
        {
            RaiseEvent(null);
        }

        public override IEnumerable<R> TopNodes
        {
            get
            {
                foreach (var c in levelledForest.TopNodes)
                {
                    // The enumeration is lazy, so every pass reads the levelled forest's current
                    // top nodes again.
                    yield return encodeFunctor(0, c);
                }
            }
            set
            {
                base.TopNodes = value;
            }
        }

        #region Overridden methods
        public override IEnumerable<R> Children(R r)
        {
            // Example: a node encoded as (2, v) asks for v's children at level 2 and yields each
            // of them encoded with level 3.
            int l = decodeFunctor(out T t, r);
            var e = levelledForest.Children(l, t);
            int next = l + 1;
            foreach (var c in e)
            {
                yield return encodeFunctor(next, c);
            }
        }
        /// <summary>
        /// Make garbage collection possible
        /// </summary>
        public override void Dispose()
        {
            levelledForest = null;
            encodeFunctor = null;
            decodeFunctor = null;
            ChangedWrapper.Dispose();
        }

        #endregion


    }
}
