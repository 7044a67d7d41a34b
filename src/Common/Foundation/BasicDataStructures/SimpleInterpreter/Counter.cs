/*
 * A counter that moves Current by one step and reports whether the new value is still inside Min
 * and Max; the bounds only decide the return value and never stop or clamp the change.
 */
using torneTec.Common.Foundation.BasicDataStructureInterfaces;



namespace torneTec.Common.Foundation.BasicDataStructures.SimpleInterpreter
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class Counter
    {
        #region Constructors

        /// <summary>
        /// Only Current is set; Min and Max stay 0 until assigned, so with start 5 the first
        /// Increment makes Current 6 and returns false.
        /// </summary>
        public Counter(int start)
        {
            Current = start;
        }
        #endregion


        #region Properties

        public int Min
        {
            get { return m_Min; }
            set { m_Min = value; }
        }

        public int Max
        {
            get { return m_Max; }
            set { m_Max = value; }
        }
        public int Current
        {
            get { return m_Current; }
            set { m_Current = value; }
        }

        #endregion


        #region Methods

        public bool Decrement()
        {
            Current = Current - 1;
            return Current >= Min;
        }


        public bool Increment()
        {
            Current = Current + 1;
            return Current <= Max;
        }

        #endregion

        #region Fields

        private int m_Min;

        private int m_Max;

        private int m_Current;
        #endregion
    }
}
