using System.Collections.Generic;

namespace torneTec.Common.Foundation.BasicDataStructures.Containers
{
    /// <summary>
    /// Keeps a stack of interpreter contexts, each of which hands out
    /// increasing order numbers.
    /// </summary>
	[global::System.Runtime.InteropServices.ComVisible(false)]
    public class PropertyManagerBase
    {
        #region Private members

        /// <summary>
        /// Each context starts handing out order numbers at 1.
        /// </summary>
        private class InterpreterContext
        {
            public double OrderNumber = 1;
        }

        private Stack<InterpreterContext> m_InterpreterContextStack;

        #endregion Private members

        #region Constructor

        public PropertyManagerBase()
        {
            this.m_InterpreterContextStack = new Stack<InterpreterContext>();
            // A base context is pushed right away, so Peek works before any
            // PushInterpreterContext.
            this.m_InterpreterContextStack.Push(new InterpreterContext());
        }

        #endregion Constructor

        #region Methods

        /// <summary>
        /// Push (internal) interpreter context onto stack. The interpreter context contains
        /// the order numbers for the applied properties that have been attached to the pattern.
        /// </summary>
        public void PushInterpreterContext()
        {
            this.m_InterpreterContextStack.Push(new InterpreterContext());
        }

        /// <summary>
        /// Pop interpreter context from stack.
        /// </summary>
        public void PopInterperterContext()
        {
            // Popping the last context leaves the stack empty, after which Peek-based calls throw.
            this.m_InterpreterContextStack.Pop();
        }

        /// <summary>
        /// Set next order number in (internal) interpreter context stack
        /// </summary>
        public void SetInterpreterContextOrderNumber(double orderNumber)
        {
            // Only the top context changes; an outer context keeps its own number until this one
            // is popped.
            this.m_InterpreterContextStack.Peek().OrderNumber = orderNumber;
        }

        /// <summary>
        /// Get next order number in order interpreting. The order number is automatically
        /// increased by 1.
        /// </summary>
        public double GetNextInterpreterContextOrderNumber()
        {
            InterpreterContext aCurrentInterpreterContext = this.m_InterpreterContextStack.Peek();
            // The current number is returned and the stored one moves on; starting at 1, calls
            // give 1, 2, 3.
            double nAutoOrderNumber = aCurrentInterpreterContext.OrderNumber;
            aCurrentInterpreterContext.OrderNumber += 1;
            return nAutoOrderNumber;
        }

        #endregion Methods
    }
}
