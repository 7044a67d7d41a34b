#region Using directives

using System.Linq;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;

using torneTec.Common.Foundation.BasicDataStructures.Containers;

#endregion

namespace torneTec.Common.Foundation.BasicDataStructures.BackForthManipulator
{
    /// <summary>
    /// Holds the apply step and its revert step for one kind of change. Revert gets the derived
    /// state, the previous state and the change, in that order.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class SimpleBackForthManipulator<T,R> : IBackForthManipulator<T, R>
    {
        // The functor is supposed to get the state as input and the change and to output the current state
        //  t --= judas--> ^t    where ^t= judas(t, judas(^t,^r)) 
        //               ^
        //                \   delta 
        //                 \    /
        //                  \  v
        //                   ^r 
        // ^t, ^r  a category of one change (command) to apply, thus the changed state and the reverse opreation, for instance when starting from the undo!
        Functor<T, R, T> m_ApplyFunctor;

        // This functor is the according functor for the revert!
        Functor<T, T, R, T> m_RevertFunctor;

        /// There is no need to do something!
        T SimpleRevert(T newState, T oldState, R change)
        {
            // The state before the change is kept by the caller, so reverting can simply hand it
            // back; the new state and the change are ignored.
            return oldState;
        }
        #region IBackForthManipulator
        public void SetRevertFunctor(Functor<T, T, R, T> f)
        {
            m_RevertFunctor = f;
        }

        public void SetRevertFunctor(Functor<T, R, T> f)
        {
            // Adapts a revert that only needs the new state and the change; the old state is
            // dropped.
            SetRevertFunctor(new Functor<T, T, R, T>(
                    delegate(T newState, T oldState, R change)
                    {
                        return f(newState, change);
                    }
                ));
        }

        public void SetRevertFunctor()
        {
            SetRevertFunctor(new Functor<T, T, R, T>(SimpleRevert));
        }

        public SimpleBackForthManipulator(Functor<T, R, T> applyFunctor)
        {
            m_ApplyFunctor = applyFunctor;
            // A revert is installed from the start so Revert works even when SetRevertFunctor is
            // never called.
            SetRevertFunctor();
        }

        public T Revert(T derivedState, T prevState, R change)
        {
            return m_RevertFunctor.Invoke(derivedState, prevState, change);
        }
        public T Apply(T t1, R t2)
        {
            return m_ApplyFunctor.Invoke(t1, t2);
        }

        #endregion
    }
}
